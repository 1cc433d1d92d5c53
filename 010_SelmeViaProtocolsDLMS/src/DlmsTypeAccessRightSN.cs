/*
 * Wraps a three-element DLMS structure that holds a base name and the attribute and method access
 * lists of one short-name object. The converting constructor checks the count and then each slot
 * in order. It stores the base name as the very object it received, while each array is wrapped in
 * a typed list object. The properties map to slots 0, 1 and 2 of the inherited values array and
 * cast on read.
 */
using System;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type AccessRightSN (IC 7), DMTF2 - access_right_sn.
	/// </summary>
	public class DlmsTypeAccessRightSN : DlmsTypeStructure
	{
		#region Constructors

		public DlmsTypeAccessRightSN()
		{
			this.values = new DlmsType[3];
		}

		public DlmsTypeAccessRightSN(DlmsTypeStructure source)
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAccessRightSN: Source is null.");
			// A count other than 3 fails before any slot is examined. The slots are then checked
			// one by one, so a bad slot 2 is reported only after slots 0 and 1 have been accepted.
			if (source.Count != 3)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAccessRightSN: Invalid count in items in Source, expecting 3.");
			this.values = new DlmsType[3];
			if (source[0] != null && !(source[0] is DlmsTypeLong))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAccessRightSN: Invalid type of BaseName in Source.");
			this.values[0] = source[0];
			if (source[1] != null && !(source[1] is DlmsTypeArray))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAccessRightSN: Invalid type of AttributeAccess in Source.");
			this.values[1] = new DlmsTypeAttributeAccessList((DlmsTypeArray)source[1]);
			if (source[2] != null && !(source[2] is DlmsTypeArray))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAccessRightSN: Invalid type of AttributeAccess in Source.");
			this.values[2] = new DlmsTypeMethodAccessList((DlmsTypeArray)source[2]);
		}

		#endregion

		#region Properties
	
		[XmlIgnore]
		public DlmsTypeLong BaseName
		{
			get { return (DlmsTypeLong)this.values[0]; }
			set { this.values[0] = value; }
		}

		[XmlIgnore]
		public DlmsTypeAttributeAccessList AttributeAccess
		{
			get { return (DlmsTypeAttributeAccessList)this.values[1]; }
			set { this.values[1] = value; }
		}

		[XmlIgnore]
		public DlmsTypeMethodAccessList MethodAccess
		{
			get { return (DlmsTypeMethodAccessList)this.values[2]; }
			set { this.values[2] = value; }
		}

		#endregion
	}
}
