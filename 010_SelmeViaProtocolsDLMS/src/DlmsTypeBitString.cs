/*
 * Holds a DLMS bit-string as a bool array and converts it to text made of '0' and '1' characters
 * and to packed raw bytes. Encoding and decoding go through createRawData and parseRawData; on
 * little-endian hosts, these put the first flag in the most significant bit of each byte. Raw data
 * always carries whole bytes, so decoding returns a multiple of eight flags: a three-flag value
 * read back from raw data has eight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	public class DlmsTypeBitString : DlmsTypeSimple
	{
		public const byte TYPE_ID = 4;

		protected bool [] values;

		public DlmsTypeBitString()
		{
			this.values = new bool[0];
		}

		public DlmsTypeBitString(ByteBuffer rawData)
		{
			this.values = parseRawData(rawData);
		}

		public DlmsTypeBitString(bool [] values)
		{
			if(values == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeBitString: Values is null.");
			// The caller's array is kept rather than copied, so later changes by the caller show
			// in this value, and the indexer writes into the same array.
			this.values = values;
		}

		public override string TypeName
		{
			get {return "bit-string";}
		}

		[XmlAttribute]  
		public override string ValueAsInvariantString
		{
			get 
			{
				string res = "";
				for (int i=0; i<this.values.Length; i++)
				{
					if (this.values[i])
						res += "1";
					else
						res += "0";
				}
				return res;
			}
			set
			{
				// Any character other than '0' sets the flag, so "1x0" gives true, true, false.
				values = new bool [value.Length];
				for (int i=0; i<value.Length; i++)
					values[i] = value[i] != '0';
			}
		}

		public override string ValueAsString
		{
			get { return ValueAsInvariantString; }
		}

		[XmlIgnore]  
		public override ByteBuffer ValueAsRawData
		{
			get{return createRawData(values);}
			set{values = parseRawData(value);}
		}

		public bool [] ValueAsArray
		{
			get{return this.values;}
		}

		[XmlIgnore]  
		public bool this[int index]
		{
			get{return this.ValueAsArray[index];}
			set{this.ValueAsArray[index] = value;}
		}

		public int Count
		{
			get{return this.values.Length;}
		}

		private static ByteBuffer createRawData(bool [] values)
		{
			if(values == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeBitString.createRawData: Values is null.");
			ByteBuffer buffArray = new ByteBuffer();
			// Rounds up to whole bytes: 9 flags take 2 bytes, and the spare bits are padded with
			// false.
			int buffSize = (int) Math.Ceiling((double)values.Length / 8);
			for(int i=0; i < buffSize; i++)
			{
				BitArray tmpBool = new BitArray(8);
				for (int j=0; j<tmpBool.Length; j++)
				{
					int k = i*8+j;
					// On little-endian hosts, BitArray index 7 is the byte's top bit, so the first
					// flag lands there. Flags {1,0,1} give 0xA0.
					if (BitConverter.IsLittleEndian)
						k = i*8+7-j;
					if (k < values.Length)
						tmpBool[j] = values[k];
					else
						tmpBool[j] = false;
				}
				byte[] tmpByte = new byte[1];
				tmpBool.CopyTo(tmpByte, 0);
				buffArray.Add(tmpByte[0]);
			}
			return buffArray;
		}

		private static bool [] parseRawData(ByteBuffer rawData)
		{
			if(rawData == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeBitString.parseRawData: RawData is null.");
			List<bool> bitList = new List<bool>();
			foreach(byte b in rawData)
			{
				BitArray tmpBool = new BitArray(new byte[]{b});
				// Reads from the top bit down, reversing the order createRawData writes.
				if (BitConverter.IsLittleEndian)
				{
					for (int j=7; j>=0; j--)
						bitList.Add(tmpBool[j]);
				}
				else
				{
					for (int j=0; j<tmpBool.Length; j++)
						bitList.Add(tmpBool[j]);
				}
			}
			return bitList.ToArray();
		}
	}
}
