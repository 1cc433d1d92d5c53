/*
 * Represents a SAP number paired with a logical device name in slots 0 and 1 of a two-element
 * structure. The name may be an octet string, a visible string or a UTF-8 string; each has its own
 * typed constructor and passes the converting constructor's type check. The converting constructor
 * stores both elements as received. ValueAsString shows an octet-string name through its ASCII
 * view and any other name through ToString.
 */
using System;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type Assignment (IC 1), DMTF2 - assignment.
	/// </summary>
	public class DlmsTypeAssignment : DlmsTypeStructure
	{
		#region Constructors

		public DlmsTypeAssignment()
		{
			this.values = new DlmsType[2];
		}

		public DlmsTypeAssignment(DlmsTypeLongUnsigned sap, DlmsTypeOctetString logicalDeviceName) :
			this()
		{
			this.values[0] = sap;
			this.values[1] = logicalDeviceName;
		}

		public DlmsTypeAssignment(DlmsTypeLongUnsigned sap, DlmsTypeVisibleString logicalDeviceName) :
			this()
		{
			this.values[0] = sap;
			this.values[1] = logicalDeviceName;
		}

		public DlmsTypeAssignment(DlmsTypeLongUnsigned sap, DlmsTypeUTF8String logicalDeviceName) :
			this()
		{
			this.values[0] = sap;
			this.values[1] = logicalDeviceName;
		}

		public DlmsTypeAssignment(DlmsTypeStructure source)
			: this()
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAssignment: Source is null.");
			if (source.Count != 2)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAssignment: Invalid count in items in Source, expecting 2.");
			if (source[0] != null && !(source[0] is DlmsTypeLongUnsigned))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAssignment: Invalid type of SAP in Source.");
			this.values[0] = source[0];
			// Each of the three string-like types is accepted without conversion between them, so
			// the LogicalDeviceName getter returns whichever type came in.
			if (source[1] != null && !(source[1] is DlmsTypeOctetString || source[1] is DlmsTypeVisibleString || source[1] is DlmsTypeUTF8String))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAssignment: Invalid type of Version in Source.");
			this.values[1] = source[1];
		}

		#endregion

		#region Properties

		public override string ValueAsString
		{
			get
			{
				// If either slot is null, the labelled text is not built and the base structure
				// text is returned instead.
				if (Sap == null || LogicalDeviceName == null)
					return base.ValueAsString;
				string value = "SAP: " + Sap.ToString() + ", Logical device name: ";
				if (LogicalDeviceName is DlmsTypeOctetString)
					value += ((DlmsTypeOctetString)LogicalDeviceName).ValueAsASCIIString;
				else
					value += LogicalDeviceName.ToString();
				return value;
			}
		}

		[XmlIgnore]
		public DlmsTypeLongUnsigned Sap
		{
			get { return (DlmsTypeLongUnsigned)this.values[0]; }
			set { this.values[0] = value; }
		}

		[XmlIgnore]
		public DlmsTypeSimple LogicalDeviceName
		{
			get { return (DlmsTypeSimple)this.values[1]; }
			set { this.values[1] = value; }
		}

		#endregion
	}
}
