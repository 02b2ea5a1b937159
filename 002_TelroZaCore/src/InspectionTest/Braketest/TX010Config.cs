/*
 * Decodes a stand's configuration block into aConfig, a flat array with one ushort per setting,
 * where the block packs settings as single bits, 2-bit fields, nibbles, bytes and 16-bit words.
 * After decoding, Digest derives the unit IDs and keep-alive timeout, and the array can be saved
 * to or loaded from storage through IStorageService. ReadEdit goes the other way: it packs the
 * first 195 matrix entries into byte arrays that PopulateDataArray writes out as a 124-byte block.
 */
namespace TelroZa.Core.InspectionTest.Braketest
{
    using CommonServiceLocator;
    using TelroZa.Core.Communication;
    using TelroZa.Core.Services.Interfaces;
    using System;
    using System.Threading.Tasks;

    public class TX010Config : BraketestConfig
    {
        private const string configFilename = "X010Config.cfg";

        /// <summary>
        /// 0x7C is 124 bytes, the sum of the packed arrays below: 8 + 8 + 16 + 40 + 50 + 2.
        /// </summary>
        protected override int getByteSize()
        {
            return 0x7c;
        }

        /// <summary>
        /// 0xC3 is 195 entries: 64 bits, 32 two-bit fields, 32 nibbles, 40 bytes, 25 words and 2
        /// trailing bytes.
        /// </summary>
        public ushort[] aConfig = new ushort[0xc3];
        public byte[] xBit = new byte[8];
        public byte[] xTwoBit = new byte[8];
        public byte[] xHalfByte = new byte[0x10];
        public byte[] xByte = new byte[40];
        public byte[] xWord = new byte[50];
        public byte[] xByte2 = new byte[2];

        public TX010Config()
        {
            this.BrakeSystemID = BrakeSystemIdentifier.X010;
            // Starts the storage load without awaiting it, so Loaded can still be false when the
            // constructor returns.
            this.Load();
        }

        public override void Save()
        {
            ServiceLocator.Current.GetInstance<IStorageService>().SaveInt16ArrayAsync(configFilename, this.aConfig);
        }

        public override async Task Load()
        {
            // Digest runs only when storage reports a successful load; otherwise the unit IDs keep
            // their previous values.
            if (await ServiceLocator.Current.GetInstance<IStorageService>().LoadInt16ArrayAsync(configFilename, this.aConfig))
            {
                this.Digest();
            }
        }

        public override void Load(byte[] data, ConnectionProtocol protocol)
        {
            int index;
            int destinationIndex = 0;
            if ((protocol != ConnectionProtocol.LAN) && (protocol != ConnectionProtocol.UDP))
            {
                // Reverses the first 0x86 (134) bytes of the caller's array in place, then reads
                // words backwards from offset 120. Bit words sit at 120 to 114, two-bit words at
                // 112 to 106, nibble words at 104 to 90, byte words at 88 to 50 and plain words at
                // 48 to 0.
                Array.Reverse<byte>(data, 0, 0x86);
                int startIndex = 120;
                for (index = 0; index < 4; index++)
                {
                    for (int k = 0; k < 0x10; k++)
                    {
                        // Each word yields 16 entries, one per bit from the lowest upward, in the
                        // platform's byte order.
                        this.aConfig[destinationIndex++] = (ushort)((BitConverter.ToUInt16(data, startIndex - (index * 2)) >> k) & 1);
                    }
                }
                for (index = 0; index < 4; index++)
                {
                    for (int m = 0; m < 8; m++)
                    {
                        this.aConfig[destinationIndex++] = (ushort)((BitConverter.ToUInt16(data, (startIndex - 8) - (index * 2)) >> (m * 2)) & 3);
                    }
                }
                for (index = 0; index < 8; index++)
                {
                    for (int n = 0; n < 4; n++)
                    {
                        this.aConfig[destinationIndex++] = (ushort)((BitConverter.ToUInt16(data, (startIndex - 0x10) - (index * 2)) >> (n * 4)) & 15);
                    }
                }
                for (index = 0; index < 20; index++)
                {
                    for (int byteIndex = 0; byteIndex < 2; byteIndex++)
                    {
                        this.aConfig[destinationIndex++] = (ushort)((BitConverter.ToUInt16(data, (startIndex - 0x20) - (index * 2)) >> (byteIndex * 8)) & 0xff);
                    }
                }
                for (index = 0; index < 0x19; index++)
                {
                    this.aConfig[destinationIndex++] = BitConverter.ToUInt16(data, (startIndex - 0x48) - (index * 2));
                }
            }
            else
            {
                // LAN and UDP data is read forward from offset 12: bits at 12 to 18, two-bit
                // fields at 20 to 26, nibbles at 28 to 42, bytes at 44 to 82 and words at 84 to
                // 132. This fills 193 entries.
                int startIndex = 12;
                for (index = 0; index < 4; index++)
                {
                    for (int i = 0; i < 0x10; i++)
                    {
                        this.aConfig[destinationIndex++] = (ushort)((BitConverter.ToUInt16(data, startIndex + (index * 2)) >> i) & 1);
                    }
                }
                for (index = 0; index < 4; index++)
                {
                    for (int twoBitIndex = 0; twoBitIndex < 8; twoBitIndex++)
                    {
                        this.aConfig[destinationIndex++] = (ushort)((BitConverter.ToUInt16(data, startIndex + 8 + (index * 2)) >> (twoBitIndex * 2)) & 3);
                    }
                }
                for (index = 0; index < 8; index++)
                {
                    for (int nibbleIndex = 0; nibbleIndex < 4; nibbleIndex++)
                    {
                        this.aConfig[destinationIndex++] = (ushort)((BitConverter.ToUInt16(data, startIndex + 0x10 + (index * 2)) >> (nibbleIndex * 4)) & 15);
                    }
                }
                for (index = 0; index < 20; index++)
                {
                    for (int byteIndex = 0; byteIndex < 2; byteIndex++)
                    {
                        this.aConfig[destinationIndex++] = (ushort)((BitConverter.ToUInt16(data, startIndex + 0x20 + (index * 2)) >> (byteIndex * 8)) & 0xff);
                    }
                }
                for (index = 0; index < 0x19; index++)
                {
                    this.aConfig[destinationIndex++] = BitConverter.ToUInt16(data, startIndex + 0x48 + (index * 2));
                }
                // Only LAN data carries one more word, at offset 134, which is split into
                // aConfig[193] and aConfig[194]; other protocols leave those two entries as they
                // were.
                if (protocol == ConnectionProtocol.LAN)
                {
                    index = 0x19;
                    for (int byteIndex = 0; byteIndex < 2; byteIndex++)
                    {
                        this.aConfig[destinationIndex++] = (ushort)((BitConverter.ToUInt16(data, startIndex + 0x48 + (index * 2)) >> (byteIndex * 8)) & 0xff);
                    }
                }
            }
            this.Digest();
            // The save is done once: the flag is cleared after this load.
            if (this.SaveOnLoad)
            {
                this.Save();
                this.SaveOnLoad = false;
            }
        }

        private void Digest()
        {
            // Weight unit IDs 2 and 3 trade places through XOR 1, so 2 becomes 3 and 3 becomes 2;
            // other IDs pass through.
            int unitId = Convert.ToUInt16(this.aConfig[0x44]);
            if ((unitId == 2) || (unitId == 3))
            {
                unitId ^= 1;
            }
            this.WeightUnit.UnitID = (ushort)unitId;
            this.BrakeforceUnit.UnitID = Convert.ToUInt16(this.aConfig[0x40]);
            this.DecelerationUnit.UnitID = Convert.ToUInt16(this.aConfig[0x17]);
            this.OvalityUnit.UnitID = Convert.ToUInt16(this.aConfig[0x45]);
            // The pedal-force unit follows the brake-force unit, with IDs 1 and 3 swapped through
            // XOR 2, so brake-force unit 1 gives pedal-force unit 3.
            unitId = BrakeforceUnit.UnitID;
            if ((unitId == 1) || (unitId == 3))
            {
                unitId ^= 2;
            }
            this.PedalForceUnit.UnitID = (ushort)unitId;

            this.KeepAliveTimeOut = Convert.ToUInt16(this.aConfig[0x6f]);
            this.Loaded = true;
        }

        public override int GetValueAtAdr(int adr)
        {
            // Addresses at or past 195 read as 0.
            if (adr >= this.aConfig.Length)
            {
                return 0;
            }
            return this.aConfig[adr];
        }

        public override BraketestConfig ReadEdit(BraketestConfigMatrix matrix)
        {
            // A fresh configuration receives the packed bytes, and its constructor also starts a
            // storage load.
            var config = new TX010Config();
            byte packed = 0;
            int bitIndex = 0;
            for (int i = 0; i < 0x40; i++)
            {
                bitIndex = i % 8;
                // Eight matrix entries fill one byte, lowest bit first; the byte is stored when
                // bit 7 is placed. Entries are shifted without masking, so each must already be 0
                // or 1.
                packed = (byte)(packed | ((byte)(matrix.All[i] << bitIndex)));
                if (bitIndex == 7)
                {
                    config.xBit[i / 8] = packed;
                    packed = 0;
                }
            }
            // Swaps each pair of bytes, so xBit[0] and xBit[1] trade places, and so on.
            this.SwitchEndian(config.xBit);
            int pairIndex = 0;
            for (int j = 0x40; j < 0x60; j++)
            {
                pairIndex = j % 4;
                // Four 2-bit entries fill each byte, starting at the low bits; entries 0x40 to
                // 0x43 make xTwoBit[0].
                packed = (byte)(packed | ((byte)(matrix.All[j] << (pairIndex * 2))));
                if (pairIndex == 3)
                {
                    config.xTwoBit[(j - 0x40) / 4] = packed;
                    packed = 0;
                }
            }
            this.SwitchEndian(config.xTwoBit);
            int nibbleIndex = 0;
            for (int k = 0x60; k < 0x80; k++)
            {
                nibbleIndex = k % 2;
                // Two entries per byte, with the even index in the low nibble.
                packed = (byte)(packed | ((byte)(matrix.All[k] << (nibbleIndex * 4))));
                if (nibbleIndex == 1)
                {
                    config.xHalfByte[(k - 0x60) / 2] = packed;
                    packed = 0;
                }
            }
            this.SwitchEndian(config.xHalfByte);
            for (int m = 0x80; m < 0xa8; m++)
            {
                config.xByte[m - 0x80] = (byte)matrix.All[m];
            }
            this.SwitchEndian(config.xByte);
            for (int n = 0xa8; n < 0xc1; n++)
            {
                ushort wordIndex;
                wordIndex = (ushort)((n - 0xa8) * 2);
                // Each word is written low byte first; the pair swap that follows puts the high
                // byte first, so 0x1234 ends as 0x12, 0x34.
                config.xWord[wordIndex] = (byte)(matrix.All[n] & 0xff);
                config.xWord[wordIndex + 1] = (byte)(matrix.All[n] >> 8);
            }
            this.SwitchEndian(config.xWord);
            // Written directly in swapped order, since xByte2 gets no SwitchEndian pass.
            config.xByte2[1] = (byte)matrix.All[0xc1];
            config.xByte2[0] = (byte)matrix.All[0xc2];
            return config;
        }

        /// <summary>
        /// A trailing odd byte would be left in place; all arrays it is used on have even length.
        /// </summary>
        private void SwitchEndian(byte[] data)
        {
            byte temp;
            for (int i = 0; (i + 1) < data.Length; i += 2)
            {
                temp = data[i];
                data[i] = data[i + 1];
                data[i + 1] = temp;
            }
        }

        /// <summary>
        /// Writes the six arrays back to back, 124 bytes in all, so data must have room from
        /// destIndex through destIndex + 123.
        /// </summary>
        public override void PopulateDataArray(byte[] data, int destIndex)
        {
            Array.Copy(this.xBit, 0, data, destIndex, this.xBit.Length);
            destIndex += this.xBit.Length;
            Array.Copy(this.xTwoBit, 0, data, destIndex, this.xTwoBit.Length);
            destIndex += this.xTwoBit.Length;
            Array.Copy(this.xHalfByte, 0, data, destIndex, this.xHalfByte.Length);
            destIndex += this.xHalfByte.Length;
            Array.Copy(this.xByte, 0, data, destIndex, this.xByte.Length);
            destIndex += this.xByte.Length;
            Array.Copy(this.xWord, 0, data, destIndex, this.xWord.Length);
            destIndex += this.xWord.Length;
            Array.Copy(this.xByte2, 0, data, destIndex, this.xByte2.Length);
            destIndex += this.xByte2.Length;
        }
    }
}
