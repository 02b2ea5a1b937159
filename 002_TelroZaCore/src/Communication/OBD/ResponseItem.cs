/*
 * Pairs the raw bytes of one OBD response field with its ResponsePropertyDef and decodes them on
 * demand according to the definition's BaseType. ValRaw yields an integer, Val yields display text
 * with scaling and value mappings applied, and Name yields the label with any index filled in.
 * Multi-byte numbers are read most significant byte first.
 */
using System;
using System.Linq;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.Communication.OBD
{
	public class ResponseItem
	{
		private ResponsePropertyDef responsePropertyDef;
		private byte[] Data;
		public string Name
		{
			get
			{
				// Only Bit32 and DTCArray items built with an index get it substituted for "{*}";
				// for example, the name "DTC {*}" with index 3 gives "DTC 3".
				if ((responsePropertyDef.BaseType == BaseDataType.Bit32) || (responsePropertyDef.BaseType == BaseDataType.DTCArray))
				{
					if (Index > -1)
					{
						return responsePropertyDef.Name.Replace("{*}", Index.ToString());
					}
				}
				return responsePropertyDef.Name;
			}
		}
		public int ValRaw
		{
			get
			{
				int intResult;
				switch (responsePropertyDef.BaseType)
				{
					case BaseDataType.Alphanumeric:

					case BaseDataType.AlphanumericArray:

					case BaseDataType.DoubleD2:

					case BaseDataType.DoubleD1:

					case BaseDataType.Byte4:
					case BaseDataType.Byte2:
					case BaseDataType.Octet:
					case BaseDataType.SubByte:
						// Whenever a ValueList is set, the raw value is just the first byte; the
						// list only affects Val.
						if (responsePropertyDef.ValueList == null || responsePropertyDef.ValueList.Count == 0)
						{
							switch (responsePropertyDef.BaseType)
							{
								case BaseDataType.DoubleD2:
								case BaseDataType.DoubleD1:
								case BaseDataType.Byte4:
									// Data needs at least four bytes. Reversing them lets
									// BitConverter on little-endian hardware read big-endian data,
									// so 00 00 01 2C gives 300.
									byte[] dataArray0 = new byte[4];
									Array.Copy(Data, dataArray0, 4);
									Array.Reverse(dataArray0);
									intResult = BitConverter.ToInt32(dataArray0, 0);
									// Scaling for DoubleD1 and DoubleD2 happens only in Val; here
									// all three return the unscaled integer.
									switch (responsePropertyDef.BaseType)
									{
										case BaseDataType.DoubleD1:
											return intResult;

										case BaseDataType.DoubleD2:
											return intResult;

										case BaseDataType.Byte4:
										default:

											return intResult;
									}
								case BaseDataType.Byte2:
									// The short cast makes values of 0x8000 and above negative, so
									// bytes FF FE give -2.
									return (short)((Data[0] << 8) | Data[1]);

								case BaseDataType.SubByte:


								default:
									return Data[0];
							}
						}
						else
						{
							return Data[0];
						}

					case BaseDataType.Bit32:
					case BaseDataType.Bit:
						return Data[0];
					default:
						return 0;
				}
			}
		}
		public string Val
		{
			get
			{
				int intResult;
				switch (responsePropertyDef.BaseType)
				{
					case BaseDataType.Alphanumeric:

					case BaseDataType.AlphanumericArray:


					case BaseDataType.DTCArray:
						return StringLib.ByteArrayToString(Data);

					case BaseDataType.DoubleD2:

					case BaseDataType.DoubleD1:

					case BaseDataType.Byte4:
					case BaseDataType.Byte2:
					case BaseDataType.Octet:
					case BaseDataType.SubByte:
						if (responsePropertyDef.ValueList == null || responsePropertyDef.ValueList.Count == 0)
						{
							switch (responsePropertyDef.BaseType)
							{
								case BaseDataType.DoubleD2:
								case BaseDataType.DoubleD1:
								case BaseDataType.Byte4:
									byte[] dataArray0 = new byte[4];
									Array.Copy(Data, dataArray0, 4);
									Array.Reverse(dataArray0);
									intResult = BitConverter.ToInt32(dataArray0, 0);
									switch (responsePropertyDef.BaseType)
									{
										case BaseDataType.DoubleD1:
											// A raw 50 shows as "5" for DoubleD1 and "0.5" for
											// DoubleD2, using the current culture's decimal
											// separator.
											return (intResult * 0.1).ToString();

										case BaseDataType.DoubleD2:
											return (intResult * 0.01).ToString();

										case BaseDataType.Byte4:
										default:

											return intResult.ToString();
									}
								case BaseDataType.Byte2:
									return ((short)((Data[0] << 8) | Data[1])).ToString();

								case BaseDataType.SubByte:


								default:
									return Data[0].ToString();
							}
						}
						else
						{
							// Mapped codes show their text; an unmapped first byte falls back to
							// its number.
							if (responsePropertyDef.ValueList.ContainsKey(Data[0]))
							{
								return responsePropertyDef.ValueList[Data[0]];
							}
							else
							{
								return Data[0].ToString();
							}
						}

					case BaseDataType.Bit32:
					case BaseDataType.Bit:
						// A byte cannot be negative, so only zero selects OffTxt and any other
						// value selects OnTxt.
						if (Data[0] <= 0)
						{
							return responsePropertyDef.OffTxt;
						}
						else
						{
							return responsePropertyDef.OnTxt;
						}
					default:
						return "n/a";
				}
			}
		}
		/// <summary>
		/// -1 means no index, which leaves Name unchanged.
		/// </summary>
		private int Index = -1;
		public ResponseItem(ResponsePropertyDef responsePropertyDef, byte[] data, int index = -1)
		{
			this.responsePropertyDef = responsePropertyDef;
			this.Data = data;
			this.Index = index;
		}
	}
}
