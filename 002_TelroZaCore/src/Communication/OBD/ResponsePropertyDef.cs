/*
 * Describes one field in an OBD response: where it starts, its base data type, how many units it
 * spans, and optional texts that ResponseItem uses for display. Every constructor chains into the
 * type-and-name one, which sets a default Count and "true"/"false" on/off texts. Overloads taking
 * a BitNumber also derive the starting byte from it.
 */
using System;
using System.Collections.Generic;

namespace TelroZa.Core.Communication.OBD
{
	public class ResponsePropertyDef
	{

		public int ByteNumber;
		public string Name;
		public string Definition;
		public BitNumber BitNum = BitNumber.NA;
		public BaseDataType BaseType;
		public int StatusCode = -1;
		public OBDCommandFamily Family = OBDCommandFamily.R;
		public int Count = 0;
		public bool Multiple = false;

		public string OnTxt = "";
		public string OffTxt = "";

		public Type PropDatatype;

		public Dictionary<int, string> ValueList;


		public ResponsePropertyDef(BaseDataType basetype, string name)
		{
			this.Name = name;
			this.BaseType = basetype;
			// Count defaults to 4 for Bit32 and Byte4, 2 for Byte2 and 1 otherwise; overloads that
			// take a bit count replace it.
			if ((basetype == BaseDataType.Bit32) || (basetype == BaseDataType.Byte4))
			{
				this.Count = 4;
			}
			else if (basetype == BaseDataType.Byte2)
			{
				this.Count = 2;
			}
			else
			{
				this.Count = 1;
			}

			OnTxt = "true";
			OffTxt = "false";
		}
		public ResponsePropertyDef(BitNumber start, BaseDataType basetype, string name, OBDCommandFamily family, int count = -1) : this(basetype, name)
		{
			this.BitNum = start;
			// Integer division of the bit position, so an underlying value of 19 gives byte 2.
			this.ByteNumber = (int)start / 8;
			this.Family = family;
		}
		public ResponsePropertyDef(BitNumber start, BaseDataType basetype, string name) : this(basetype, name)
		{
			this.BitNum = start;
			this.ByteNumber = (int)start / 8;
		}
		public ResponsePropertyDef(BitNumber start, BaseDataType basetype, string name, Dictionary<int, string> valueList) : this(start, basetype, name)
		{
			this.ValueList = valueList;
		}

		public ResponsePropertyDef(BitNumber start, BaseDataType basetype, string name, string onDef, string offDef) : this(start, basetype, name)
		{
			this.OnTxt = onDef;
			this.OffTxt = offDef;
		}

		public ResponsePropertyDef(BitNumber start, BaseDataType basetype, string name, int bitCount, int code = -1, string onDef = "", string offDef = "", int datastart = -1) : this(start, basetype, name)
		{
			this.Count = bitCount;
			this.OnTxt = onDef;
			this.OffTxt = offDef;
			// A code of 0 or more builds a one-entry ValueList that maps the code to OnTxt, or to
			// its own digits when OnTxt is empty; for example, code 5 with no onDef maps 5 to "5".
			if (code >= 0)
			{
				this.ValueList = new Dictionary<int, string>();
				if (OnTxt != "")
				{
					this.ValueList.Add(code, OnTxt);
				}
				else
				{
					this.ValueList.Add(code, code.ToString());
				}
			}
		}

		public ResponsePropertyDef(BitNumber start, BaseDataType basetype, string name, byte bitCount, string description) : this(start, basetype, name)
		{
			this.Count = bitCount;
		}

		public ResponsePropertyDef(BitNumber start, BaseDataType basetype, string name, byte bitCount, Dictionary<int, string> valueList, int datastart = -1) : this(start, basetype, name)
		{
			this.Count = bitCount;
			this.ValueList = valueList;
		}

		/// <summary>
		/// Takes a byte offset directly, so BitNum stays NA and Count becomes the given length.
		/// </summary>
		public ResponsePropertyDef(int start, BaseDataType basetype, string name, int length) : this(basetype, name)
		{
			this.ByteNumber = start;
			this.Count = length;
		}

	}
}
