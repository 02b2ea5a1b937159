/*
 * Decodes response frames for one command into ResponseItem values, one or more for each
 * ResponsePropertyDef. For each definition it works out a byte index and a bit position, then cuts
 * bytes from the frame using one of two layouts. Z frames carry a header byte giving item count
 * and item length, followed by a sequence of items. Other frames are read from a payload start
 * that dataStart chooses from the command's family and code. DTC arrays and 32-bit support maps
 * add one indexed item per entry, all other types add a single item with index -1, and
 * getResponseItems0 is a simpler reader that lays definitions end to end from byte 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelroZa.Core.Communication.OBD
{
    public class OBDProtocolElement
    {
        
        /// <summary>
        /// dataStart reads this command's family and code, so it must be set before a non-Z frame
        /// is decoded.
        /// </summary>
        public OBDCommand Command;
        public IList<ResponsePropertyDef> ResponseProperties;
        /// <summary>
        /// Passing no definitions to the constructor leaves an empty array, so this returns false.
        /// </summary>
        public virtual bool HasResponseProperties => this.ResponseProperties.Count > 0;
        public OBDProtocolElement(OBDCommand command, params ResponsePropertyDef[] responsePropertyDefs)
        {
            this.Command = command;
            this.ResponseProperties = responsePropertyDefs;
        }

        /// <summary>
        /// Decodes with the definitions given at construction; the service subclass overrides this
        /// to choose definitions per frame.
        /// </summary>
        public virtual IList<ResponseItem> getResponseItems(byte[] data)
        {
            return this.getResponseItems(data, this.ResponseProperties);
        }
        
        /// <summary>
        /// Builds a mask of bitcount bits whose highest bit is highpos, limited to bits 0 to 7.
        /// Example: highpos 6 with bitcount 3 covers bits 4 to 6 and gives 0x70.
        /// </summary>
        private int BuildByte(int highpos, int bitcount)
        {
            var low = highpos - (bitcount - 1);
            int result = 0;
            for (int i = 0; i < 8; i++)
            {
                if (i >= low && i <= highpos)
                {
                    result += 1 << i;
                }
            }
            return result;
        }

        /// <summary>
        /// Index of the first payload byte in a non-Z frame. Family A starts at 1 and F and M at 2.
        /// For family R, commands 1 and 2 start at 4, commands 3, 4 and 6 to 9 at 3, and all others
        /// at 2.
        /// </summary>
        private int dataStart
        {
            get
            {

                switch (this.Command.FamilyCode)
                {
                    case OBDCommandFamily.A:
                        return 1;
                    case OBDCommandFamily.F:
                    case OBDCommandFamily.M:
                        return 2;
                    case OBDCommandFamily.R:
                        switch (this.Command.CommandCode)
                        {
                            case 1:
                            case 2:
                                return 4;
                            case 3:
                            case 4:
                            case 6:
                            case 7:
                            case 8:
                            case 9:
                                return 3;
                            case 5:
                                return 2;
                            default:
                                return 2;
                        }
                    default:
                        return 2;
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the definitions are null, which happens when a PID has no
        /// definitions.
        /// </summary>
        public IList<ResponseItem> getResponseItems(byte[] data,  IList<ResponsePropertyDef> responsePropertyDefs)
        {
            List<ResponseItem> result = new List<ResponseItem>();
            byte[] resultBytes = new byte[0];
            if (responsePropertyDefs != null)
            {
                int tempresult;
                foreach (var responsePropertyDef in responsePropertyDefs)
                {
                    bool isResponseItemSpecial = false;
                    int byteIndex = 0;
                    int subBitIndex = 0;
                    // A BitNum gives both the byte and the bit within it, with the bit counted
                    // from the most significant end. For example, a value of 14 gives byte 1 and
                    // position 6 from the top. Definitions without a bit use ByteNumber instead.
                    if (responsePropertyDef.BitNum != BitNumber.NA)
                    {
                        byteIndex = (int)responsePropertyDef.BitNum / 8;
                        subBitIndex = (int)responsePropertyDef.BitNum % 8;
                    }
                    else
                    {
                        byteIndex = responsePropertyDef.ByteNumber;
                    }
                    if (data[0] == (byte)OBDCommandFamily.Z)
                    {
                        int offset = 3, itemCount = 0, itemWidth = 0, itemLength = 0;
                        // Z header: the low six bits of byte 2 count the items, and either of its
                        // top two bits set makes each item 10 bytes long instead of 7. The last
                        // itemLength - 3 bytes of each item are its payload.
                        itemCount = data[2] & 0x3F;
                        var moreFollow = data[3];
                        var moreRemain = data[4];
                        itemLength = (data[2] & 0xC0) != 0 ? 10 : 7;
                        itemWidth = itemLength - 3;
                        switch (responsePropertyDef.BaseType)
                        {
                            case BaseDataType.DTCArray:
                                var ss = BitConverter.ToString(data);
                                // Each item holds itemLength / 2 two-byte codes (3 for 7-byte
                                // items, 5 for 10-byte items), and each code becomes 5 ASCII
                                // bytes. So 2 items of length 7 give 6 codes and 30 bytes.
                                var itemwidth = itemLength / 2;
                                resultBytes = new byte[itemwidth * 5 * itemCount];
                                for (int item = 0; item < itemCount; item++)
                                {
                                    
                                    for (int dtcpair = 0; dtcpair < itemLength / 2; dtcpair++)
                                    {
                                        // An item's codes start one byte after the item itself,
                                        // which begins at 3 + item * itemLength.
                                        int itemoffset = offset + dtcpair*2 + 1 + item*itemLength;
                                        // The top two bits of the code's first byte pick the
                                        // category, which is written out as the first character of
                                        // its name.
                                        DTCCategoryCode constant = (DTCCategoryCode) ((data[itemoffset] & 0xC0) >> 6);
                                        int offsetOut = item*itemwidth*5+dtcpair*5;
                                        resultBytes[offsetOut++] = (byte) constant.ToString()[0];
                                        for (int i = 0; i < 2; i++)
                                        {
                                            // For i = 0 this leaves offsetOut at the first hex
                                            // pair, and for i = 1 it moves it 2 further on. The
                                            // output is therefore a letter, two hex digits of the
                                            // first byte's low six bits, then two hex digits of
                                            // the second byte; bytes 0x41 0x33 give category 1's
                                            // letter followed by "0133".
                                            offsetOut += (i*2);
                                            byte b;
                                            if (i == 0)
                                            {
                                                b = (byte) (data[itemoffset + i] & 0x3F);
                                            }
                                            else
                                            {
                                                b = data[itemoffset + i];
                                            }
                                            string text = b.ToString("X").PadLeft(2, '0');
                                            resultBytes[offsetOut] = (byte)text[0];
                                            resultBytes[offsetOut+1] = (byte)text[1];
                                        }
                                    }
                                }
                                // Splits the text into 5-byte codes, each becoming its own item
                                // with a 0-based index.
                                for (int index = 0; (index+1) * 5 <= resultBytes.Length; index++)
                                {
                                    byte[] array = new byte[5];
                                    Array.Copy(resultBytes, index * 5, array, 0, 5);
                                    var ri = new ResponseItem(responsePropertyDef, array, index);
                                    result.Add(ri);
                                }
                                isResponseItemSpecial = true;
                                break;
                            case BaseDataType.AlphanumericArray:
                                // Joins the payloads of all items, so 3 items of length 7 give 12
                                // bytes.
                                resultBytes = new byte[itemCount * itemWidth];
                                for(int i=0; i<itemCount; i++)
                                {
                                    Array.Copy(data, offset + i*itemLength + 3, resultBytes, i*itemWidth, itemWidth);
                                }
                                break;
                            case BaseDataType.DoubleD2:
                            case BaseDataType.DoubleD1:
                            case BaseDataType.Octet:
                                // Here byteIndex picks an item rather than a byte, and only an
                                // item that exists is copied. With length-7 items, item 1's
                                // payload starts at 3 + 7 + 3 = 13.
                                if (byteIndex < itemCount)
                                {
                                    resultBytes = new byte[itemWidth];
                                    offset += (byteIndex*itemLength) + 3;
                                    Array.Copy(data, offset, resultBytes, 0, itemWidth);
                                }
                                break;
                            case BaseDataType.SubByte:
                            case BaseDataType.Bit:
                                resultBytes = new byte[1];
                                // Masks Count bits starting subBitIndex bits from the top and
                                // shifts them down. subBitIndex 0 with Count 1 uses mask 0x80 and
                                // shift 7, giving 0 or 1; subBitIndex 1 with Count 7 uses mask
                                // 0x7F and no shift.
                                tempresult = (byte)this.BuildByte(7 - subBitIndex, responsePropertyDef.Count);
                                tempresult = (data[offset + byteIndex] & tempresult);
                                tempresult >>= 8 - subBitIndex - responsePropertyDef.Count;
                                resultBytes[0] = (byte)tempresult;
                                break;
                            default:
                                break;                                                                                
                        }
                            
                    }
                    else
                    {
                        // Non-Z item lists assume 6-byte items, each a 2-byte lead followed by a
                        // 4-byte payload, and take the item count from byte 2.
                        int offset0 = 3, itemCount0 = 6;
                        byte itemCount1 = data[2];
                        byte itemLength = data[3];
                        int itemWidth1 = itemCount0 - 2;

                        // Emits 32 items numbered 1 to 32, one per bit of the four payload bytes,
                        // most significant bit first. Each item holds the masked bit unshifted, so
                        // a set first bit gives 0x80, not 1. The break leaves the foreach, so
                        // definitions after a Bit32 one are not read.
                        if (responsePropertyDef.BaseType == BaseDataType.Bit32)
                        {
                            for (int i = 0; i < 32; i++)
                            {
                                resultBytes = new byte[1];
                                tempresult = data[this.dataStart + (i / 8)];
                                tempresult = (tempresult & (1 << (7 - (i % 8))));
                                resultBytes[0] = (byte)tempresult;
                                var RI = new ResponseItem(responsePropertyDef, resultBytes, i + 1);
                                result.Add(RI);
                            }
                            isResponseItemSpecial = true;
                            break;
                        }
                        
                        switch (responsePropertyDef.BaseType)
                        {
                            case BaseDataType.Alphanumeric:
                            case BaseDataType.Byte4:
                            case BaseDataType.Byte2:
                            case BaseDataType.Octet:
                                // Copies Count bytes starting at the payload start plus byteIndex.
                                resultBytes = new byte[responsePropertyDef.Count];
                                Array.Copy(data, this.dataStart + byteIndex, resultBytes, 0, responsePropertyDef.Count);
                                break;
                            case BaseDataType.DoubleD2:
                            case BaseDataType.DoubleD1:
                                // byteIndex again selects an item: item n's payload starts at 3 +
                                // n * 6 + 2, so item 1 starts at 11.
                                if (byteIndex < itemCount1)
                                {
                                    resultBytes = new byte[itemWidth1];
                                    offset0 += byteIndex*itemCount0 + 2;
                                    Array.Copy(data, offset0, resultBytes, 0, itemWidth1);
                                }
                                break;
                            case BaseDataType.AlphanumericArray:
                                // Joins the 4-byte payload of every item, so 5 items give 20
                                // bytes.
                                resultBytes = new byte[itemCount1*itemWidth1];
                                for (int i = 0; i < itemCount1; i++)
                                {
                                    Array.Copy(data, offset0 + i*itemCount0 + 2, resultBytes, i*itemWidth1, itemWidth1);
                                }
                                break;
                            case BaseDataType.SubByte:
                            case BaseDataType.Bit:
                                resultBytes = new byte[1];
                                tempresult = (byte)this.BuildByte(7 - subBitIndex, responsePropertyDef.Count);
                                // Same mask and shift as in the Z branch, but applied to the byte
                                // at dataStart + byteIndex.
                                tempresult = (data[this.dataStart + byteIndex] & tempresult);
                                tempresult >>= 8 - subBitIndex - responsePropertyDef.Count;
                                resultBytes[0] = (byte)tempresult;
                                break;
                            default:
                                break;
                        }
                    }

                    // Every other definition yields exactly one item with index -1, carrying
                    // whatever resultBytes holds at this point.
                    if (!isResponseItemSpecial)
                    {
                        var RI = new ResponseItem(responsePropertyDef, resultBytes, -1);
                        result.Add(RI);
                    }
                        
                }
            }
            return result;
        }
        /// <summary>
        /// Reads definitions back to back from byte 2, each taking Count bytes. It stops before any
        /// definition that would reach the last byte: with a 6-byte frame, a 2-byte definition at 2
        /// is read, but the next one at 4 ends the loop.
        /// </summary>
        public IList<ResponseItem> getResponseItems0(byte[] data, IList<ResponsePropertyDef> responsePropertyDefs)
        {
            List<ResponseItem> result = new List<ResponseItem>();
            int datastart = 2;
            bool bitReached = false;
            byte[] resultBytes = new byte[0];
            foreach (var responsePropertyDef in responsePropertyDefs)
            {
                // is bit or not
                if (!bitReached || responsePropertyDef.BaseType != BaseDataType.Bit)
                {
                    if (datastart + responsePropertyDef.Count >= data.Length)
                    {
                        break;
                    }

                    resultBytes = new byte[responsePropertyDef.Count];
                    System.Array.Copy(data, datastart, resultBytes, 0, responsePropertyDef.Count);
                    datastart = datastart + responsePropertyDef.Count;
                    bitReached = responsePropertyDef.BaseType == BaseDataType.Bit;
                }


                ResponseItem RI = new ResponseItem(responsePropertyDef, resultBytes, -1);
                result.Add(RI);
            }

            return result;
        }

    }
}
