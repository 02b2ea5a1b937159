/*
 * Decodes a device configuration packet into a run of header fields and five raw arrays, then
 * reads unit IDs and a timeout back out through GetValueAtAdr's flat address space: 0–159 bits,
 * 160–199 nibbles, 200–249 bytes, 250–259 words and 260–269 double words. ReadEdit packs a matrix
 * of such address values into a new config, and PopulateDataArray writes the two header bytes and
 * the five arrays back out in the order Load reads them.
 */
namespace TelroZa.Core.InspectionTest.Braketest {

	public class TX200Config : BraketestConfig {
		public byte Language;
		public byte LVersion;
		public int SRNo;
		public int EPromVer;
		public int Dipswitches;
		public byte Day;
		public byte Month;
		public int Year;
		public int Hour;
		public int Min;
		public int Sec;
		public int StartsCount;
		public int StartsLoggedCount;
		public int TestsCount;
		public int SNetDevice;
		public int RTSorBM25;


		protected override int getByteSize() {
			return 150;  //MAGIC NUMBER
		}
		public System.DateTime Date {
			get {
					try {
					return new System.DateTime(Year, Month, Day, Hour, Min, Sec);
				} catch {
					return System.DateTime.MinValue;
				}
			}
		}

		/// <summary>
		/// Sizes match the address ranges: 20 bytes hold 160 bits, 20 bytes hold 40 nibbles, 20
		/// bytes hold 10 words and 40 bytes hold 10 double words.
		/// </summary>
		public byte[] xBit = new byte[20];
		public byte[] xNibble = new byte[20];
		public byte[] xByte = new byte[50];
		public byte[] xWord = new byte[20];
		public byte[] xDWord = new byte[40];
		public TX200Config() {
			BrakeSystemID = BrakeSystemIdentifier.X200;
		}


        public override void Load(byte[] data, TelroZa.Core.Communication.ConnectionProtocol protocol) {
			int start;
			// The payload starts after a header of 6 bytes for UDP and 5 for any other protocol.
			if (protocol == TelroZa.Core.Communication.ConnectionProtocol.UDP) {
				start = 6;
			} else {
				start = 5;
			}
			byte[] tempData = new byte[279];
			//MAGIC NUMBER
			int iMax = data.Length;
			// Only the first 179 bytes after start are copied, so iMax - start is at most 179;
			// the rest of tempData stays zero.
			if (iMax > start + 179) {
				iMax = start + 179;
			}
			// If data is shorter than start, the length is negative and Array.Copy throws; if it
			// is merely short, the uncopied tail stays zero and later fields read as 0.
			System.Array.Copy(data, start, tempData, 0, iMax - start);
			int pos = 0;
			Language = tempData[pos++];
			LVersion = tempData[pos++];
			pos = CopyBytes(tempData, xBit, pos, 20);
			pos = CopyBytes(tempData, xNibble, pos, 20);
			pos = CopyBytes(tempData, xByte, pos, 50);
			pos = CopyBytes(tempData, xWord, pos, 20);
			pos = CopyBytes(tempData, xDWord, pos, 40);

			// The arrays end at offset 152 (2 + 20 + 20 + 50 + 20 + 40), and the scalar fields
			// then fill offsets 152 to 178, using exactly the 179 copied bytes; BitConverter reads
			// in the platform's byte order.
			SRNo = System.BitConverter.ToInt32(tempData, pos);
			pos += 4;

			EPromVer = System.BitConverter.ToInt16(tempData, pos);
			pos += 2;
			Dipswitches = System.BitConverter.ToInt16(tempData, pos);
			pos += 2;

			Day = tempData[pos++];
			Month = tempData[pos++];
			Year = System.BitConverter.ToInt16(tempData, pos);
			pos += 2;

			Hour = tempData[pos++];
			Min = tempData[pos++];
			Sec = tempData[pos++];

			StartsCount = System.BitConverter.ToInt32(tempData, pos);
			pos += 4;
			StartsLoggedCount = System.BitConverter.ToInt32(tempData, pos);
			pos += 4;
			TestsCount = System.BitConverter.ToInt16(tempData, pos);
			pos += 2;
			SNetDevice = tempData[pos++];
			RTSorBM25 = tempData[pos++];

			// These read the arrays just filled, so they must follow the copies; address 181, for
			// example, is nibble 21, the high nibble of xNibble[10].
			WeightUnit.UnitID = GetValueAtAdr(180);
			BrakeforceUnit.UnitID = GetValueAtAdr(181);
			PressureUnit.UnitID = GetValueAtAdr(182);
			PedalForceUnit.UnitID = GetValueAtAdr(183);
			DecelerationUnit.UnitID = GetValueAtAdr(184);
			OvalityUnit.UnitID = GetValueAtAdr(185);
			KeepAliveTimeOut = GetValueAtAdr(165);
			Loaded = true;
		}


		private int CopyBytes(byte[] aFrom, byte[] aTo, int iStart, int iCount) {
			System.Array.Copy(aFrom, iStart, aTo, 0, iCount);
			return iStart + iCount;
		}

		/// <summary>
		/// Address 13 gives row 1 and column 5, which is bit 5 of xBit[1].
		/// </summary>
		private int GetBit(int adr) {
			int iRow = adr >> 3;
			int iCol = adr - iRow * 8;
			return (xBit[iRow] >> iCol) & 0x1;
		}
		private int GetNibble(int adr) {
			int iRow = adr >> 1;
			int iCol = (adr - iRow * 2) * 4;
			return (xNibble[iRow] >> iCol) & 0xF;
		}
		private int GetWord(int adr) {
			return System.BitConverter.ToInt16(xWord, adr * 2);
		}
		private int GetDWord(int adr) {
			return System.BitConverter.ToInt32(xDWord, adr * 4);
		}

		public override int GetValueAtAdr(int adr) {
			// Address 0, negative addresses and addresses from 270 upward all return 0, so bit 0
			// of xBit[0] is never read here.
			if (adr > 0) {
				if (adr < 160) {
					return GetBit(adr);
				} else if (adr < 200) {
					return GetNibble(adr - 160);
				} else if (adr < 250) {
					return this.xByte[adr - 200];
				} else if (adr < 260) {
					return GetWord(adr - 250);
				} else if (adr < 270) {
					return GetDWord(adr - 260);
				} else {
					return 0;
				}
			}
			return 0;
		}



        public override BraketestConfig ReadEdit(BraketestConfigMatrix matrix) {
			TX200Config tmp = new TX200Config();
			byte B = 0;
			int loop = 0;
			int rest;
			for (int i = 0; i < 160; i++) {
				loop = i % 8;
				// Each bit is ORed in at position 0–7, and the byte is stored and reset after
				// every eighth address, so 160 addresses fill xBit[0..19].
				B = (byte)(B | (matrix.All[i] << loop));
				if (loop == 7) {
					tmp.xBit[i / 8] = B;
					B = 0;
				}
			}
			rest = 0;
			for (int i = 160; i < 200; i++) {
				rest = i % 2;
				// Even addresses go to the low nibble and odd addresses to the high nibble of the
				// same byte.
				B = (byte)(B | (matrix.All[i] << (rest * 4)));
				if (rest == 1) {
					tmp.xNibble[(i - 160) / 2] = B;
					B = 0;
				}
			}
			for (int i = 200; i < 250; i++) {
				tmp.xByte[i - 200] = (byte)matrix.All[i];
			}
			for (int i = 250; i < 260; i++) {
				int ix = (i - 250) * 2;
				// Words are stored low byte first, so 0x1234 at address 251 gives xWord[2] = 0x34
				// and xWord[3] = 0x12.
				tmp.xWord[ix] = (byte)((matrix.All[i]) & 0xFF);
				tmp.xWord[ix + 1] = (byte)(matrix.All[i] >> 8);
			}
			for (int i = 260; i < 270; i++) {
				int ix = (i - 260) * 4;
				tmp.xDWord[ix] = (byte)((matrix.All[i]) & 0xFF);
				tmp.xDWord[ix + 1] = (byte)((matrix.All[i] >> 8) & 0xFF);
				tmp.xDWord[ix + 2] = (byte)((matrix.All[i] >> 16) & 0xFF);
				tmp.xDWord[ix + 3] = (byte)(matrix.All[i] >> 24);
			}

			// Only the five arrays and these two header bytes are set; scalar fields such as SRNo
			// and the date parts keep their defaults.
			tmp.Language = 0x04;
			tmp.LVersion = 0x00;
			return tmp;


		}



		/// <summary>
		/// Writes 2 + 150 = 152 bytes starting at destIndex, so data needs that much room past it.
		/// </summary>
		public override void PopulateDataArray(byte[] data, int destIndex) {
			data[destIndex++] = Language;
			data[destIndex++] = LVersion;
			System.Array.Copy(xBit, 0, data, destIndex, xBit.Length);
			destIndex += xBit.Length;
			System.Array.Copy(xNibble, 0, data, destIndex, xNibble.Length);
			destIndex += xNibble.Length;
			System.Array.Copy(xByte, 0, data, destIndex, xByte.Length);
			destIndex += xByte.Length;
			System.Array.Copy(xWord, 0, data, destIndex, xWord.Length);
			destIndex += xWord.Length;
			System.Array.Copy(xDWord, 0, data, destIndex, xDWord.Length);
			destIndex += xDWord.Length;
		}
	}

}
