/*
 * Wraps a two-element DLMS structure as an access-right pair, with the attribute access list in
 * slot 0 and the method access list in slot 1. The converting constructor checks the generic
 * structure's count and element types, then wraps each array element in its typed list. The
 * properties read and write the same slots of the inherited values array, casting on read.
 */
using System;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type AccessRightLN (IC 2), IC 70, attribute 2 - access_right_ln.
	/// </summary>
	public class DlmsTypeAccessRightLN : DlmsTypeStructure
	{
		#region Constructors

		public DlmsTypeAccessRightLN()
		{
			this.values = new DlmsType[2];
		}

		public DlmsTypeAccessRightLN(DlmsTypeStructure source)
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAccessRightLN: Source is null.");
			if (source.Count != 2)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAccessRightLN: Invalid count in items in Source, expecting 2.");
			this.values = new DlmsType[2];
			// A null element passes this check and is handed on as null to the list constructor.
			// Any element that is not an array throws before anything is stored.
			if (source[0] != null && !(source[0] is DlmsTypeArray))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAccessRightLN: Invalid type of AttributeAccess in Source.");
			this.values[0] = new DlmsTypeAttributeAccessList((DlmsTypeArray)source[0]);
			if (source[1] != null && !(source[1] is DlmsTypeArray))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAccessRightLN: Invalid type of MethodAccess in Source.");
			this.values[1] = new DlmsTypeMethodAccessList((DlmsTypeArray)source[1]);
		}

		#endregion

		#region Properties
	
		[XmlIgnore]
		public DlmsTypeAttributeAccessList AttributeAccess
		{
			get { return (DlmsTypeAttributeAccessList)this.values[0]; }
			set { this.values[0] = value; }
		}

		[XmlIgnore]
		public DlmsTypeMethodAccessList MethodAccess
		{
			get { return (DlmsTypeMethodAccessList)this.values[1]; }
			set { this.values[1] = value; }
		}

		#endregion
	}
}
