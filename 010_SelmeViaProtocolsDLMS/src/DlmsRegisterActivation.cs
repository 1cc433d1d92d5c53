/*
 * Models the DLMS register-activation object, class 6, which pairs a list of register references
 * with named masks and records which mask is active. Attributes 2 to 4 are stored in typed
 * properties, and SetAttributeValue converts plain decoded arrays into the typed array classes.
 * Every attribute-keyed override handles ids 2 to 4 itself and delegates the rest to DlmsObject,
 * and the short-name methods derive addresses from BaseName in steps of 8. Three method ids are
 * published for adding registers and adding or deleting masks.
 */
using System.Resources;
using System.Runtime;
using System.Text;
using System.Threading.Tasks.Sources;

using System.Runtime.CompilerServices;


namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Description of DlmsRegisterActivation.
	/// </summary>
	public class DlmsRegisterActivation : DlmsObject
		{
		/// <summary>
		/// Interface class number reported through ClassId. The attribute-id constants below match
		/// the numeric cases in the switch statements.
		/// </summary>
		public const ushort CLASS_ID = 6;
		public const sbyte REGISTER_ASSIGNMENT_ATTR_ID = 2;
		public const sbyte MASK_LIST_ATTR_ID = 3;
		public const sbyte ACTIVE_MASK_ATTR_ID = 4;
		#region Members
		/// <summary>
		/// Attribute 2 holds the assigned register references. It stays null until set, and can be
		/// built from a plain array.
		/// </summary>
		private DlmsTypeObjectDefinitionShortArray _RegisterAssignment;
		/// <summary>
		/// Attribute 3 holds the list of masks, and can also be built from a plain array.
		/// </summary>
		private DlmsTypeRegisterActMaskArray _MaskList;
		/// <summary>
		/// Attribute 4 identifies the active mask as an octet string.
		/// </summary>
		private DlmsTypeOctetString _ActiveMask;
		#endregion
		#region Constructors
		public DlmsRegisterActivation(): base()
			{}

		public DlmsRegisterActivation(DlmsTypeOctetString logicalName): base(logicalName)
			{}

		/// <summary>
		/// Short-name referenced access
		/// </summary>
		public DlmsRegisterActivation(DlmsTypeLong baseName, DlmsTypeOctetString logicalName): base(baseName, logicalName)
			{}
		#endregion
		#region Properties
		public DlmsTypeObjectDefinitionShortArray RegisterAssignment
			{
			get
				{
				return _RegisterAssignment;
				}
			set
				{
				_RegisterAssignment = value;
				}
			}

		public DlmsTypeRegisterActMaskArray MaskList
			{
			get
				{
				return _MaskList;
				}
			set
				{
				_MaskList = value;
				}
			}

		public DlmsTypeOctetString ActiveMask
			{
			get
				{
				return _ActiveMask;
				}
			set
				{
				_ActiveMask = value;
				}
			}
		#endregion
		#region DlmsObject Implementation
		public override ushort ClassId
			{
			get
				{
				return CLASS_ID;
				}
			}
		/// <summary>
		/// Builds the summary from the active mask attribute alone, by passing only id 4 to
		/// getAttributeDescriptions.
		/// </summary>
		public override string DisplayDescription
			{
			get
				{
				return getAttributeDescriptions(new sbyte[]{DlmsRegisterActivation.ACTIVE_MASK_ATTR_ID});
				}
			}
		/// <summary>
		/// Accepts version 0 only, so any other number returns false.
		/// </summary>
		public override bool ClassVersionSupported(byte version)
			{
			return version == 0; // also future versions can be suported when there is nto incompatible change
			}


		/// <summary>
		/// Highest attribute id this class defines. Ids 2 to 4 are handled here.
		/// </summary>
		public override int LastAttributeId
			{
			get
				{
				return 4;
				}
			}

		/// <summary>
		/// Maps ids 2 to 4 to their attribute names, and leaves other ids to the base class.
		/// </summary>
		public override string GetAttributeName(sbyte attributeId)
			{
			switch(attributeId)
				{
				case 2:
					return "register_assignment";
				case 3:
					return "mask_list";
				case 4:
					return "active_mask";
				default:
					return base.GetAttributeName(attributeId);
				}
			}


		/// <summary>
		/// Returns the stored instance for ids 2 to 4, which may be null. Other ids go to the base
		/// class.
		/// </summary>
		public override DlmsType GetAttributeValue(sbyte id)
			{
			switch(id)
				{
				case 2:
					return RegisterAssignment;
				case 3:
					return MaskList;
				case 4:
					return ActiveMask;
				default:
					return base.GetAttributeValue(id);
				}
			}
		/// <summary>
		/// A null clears the attribute, and the exact typed form is stored as the same instance. A
		/// plain DlmsTypeArray is converted for attributes 2 and 3, while attribute 4 accepts only
		/// an octet string. Any other type throws a DlmsException of kind InvalidDataFormat.
		/// </summary>
		public override void SetAttributeValue(sbyte id, DlmsType value)
			{
			switch(id)
				{
				case 2:
					if (value == null)
						RegisterAssignment = null;
					else if (value is DlmsTypeObjectDefinitionShortArray)
						RegisterAssignment = (DlmsTypeObjectDefinitionShortArray)value;
					else if (value is DlmsTypeArray)
						{
						// Wraps a decoded generic array as the typed register-assignment array.
						RegisterAssignment = new DlmsTypeObjectDefinitionShortArray((DlmsTypeArray)value);
						}
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for RegisterAssignment.", GetType().Name, value.GetType().Name));
					break;
				case 3:
					if (value == null)
						MaskList = null;
					else if (value is DlmsTypeRegisterActMaskArray)
						MaskList = (DlmsTypeRegisterActMaskArray)value;
					else if (value is DlmsTypeArray)
						{
						// Wraps a decoded generic array as the typed mask array.
						MaskList = new DlmsTypeRegisterActMaskArray((DlmsTypeArray)value);
						}
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for MaskList.", GetType().Name, value.GetType().Name));
					break;
				case 4:
					if (value == null)
						ActiveMask = null;
					else if (value is DlmsTypeOctetString)
						ActiveMask = (DlmsTypeOctetString)value;
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ActiveMask.", GetType().Name, value.GetType().Name));
					break;
				default:
					base.SetAttributeValue(id, value);
					break;
				}
			}

		/// <summary>
		/// Computes the short-name address as BaseName plus 8, 16 or 24 for ids 2, 3 and 4, cut to
		/// 16 bits by the ushort cast. For example, with BaseName 200, the active mask is at 224.
		/// </summary>
		public override DlmsTypeLong GetAttributeVariableName(sbyte id)
			{
			if (BaseName == null)
				throw new DlmsException(string.Format("DlmsRegisterActivation.GetAttributeVariableName: BaseName is null.", GetType().Name));
			switch(id)
				{
				case 2:
					return new DlmsTypeLong((ushort)(BaseName.Value + 8));
				case 3:
					return new DlmsTypeLong((ushort)(BaseName.Value + 16));
				case 4:
					return new DlmsTypeLong((ushort)(BaseName.Value + 24));
				default:
					return base.GetAttributeVariableName(id);
				}
			}

		/// <summary>
		/// Subtracts BaseName and maps offsets 8, 16 and 24 back to ids 2, 3 and 4. With BaseName
		/// 200, shortName 216 gives id 3, and any other offset goes to the base class.
		/// </summary>
		public override sbyte GetAttributeId(ushort shortName)
			{
			if (BaseName == null)
				throw new DlmsException(string.Format("DlmsRegisterActivation.GetAttributeId: BaseName is null.", GetType().Name));
			var relativeShortName = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
			switch(relativeShortName.Value)
				{
				case 8:
					return 2;
				case 16:
					return 3;
				case 24:
					return 4;
				default:
					return base.GetAttributeId(shortName);
				}
			}

		/// <summary>
		/// Method ids returned together by GetMethodIds and named by GetMethodName.
		/// </summary>
		public const sbyte METHOD_ADD_REGISTER = 1;
		public const sbyte METHOD_ADD_MASK = 2;
		public const sbyte METHOD_DELETE_MASK = 3;
		/// <summary>
		/// Returns a new array on each call, in the order 1, 2, 3.
		/// </summary>
		public override sbyte[] GetMethodIds()
			{
			return (new sbyte[] {DlmsRegisterActivation.METHOD_ADD_REGISTER, DlmsRegisterActivation.METHOD_ADD_MASK, DlmsRegisterActivation.METHOD_DELETE_MASK});
			}

		/// <summary>
		/// Names methods 1 to 3, and delegates any other id to the base class.
		/// </summary>
		public override string GetMethodName(sbyte methodId)
			{
			switch(methodId)
				{
				case METHOD_ADD_REGISTER:
					return "add_register";
				case METHOD_ADD_MASK:
					return "add_mask";
				case METHOD_DELETE_MASK:
					return "delete_mask";
				default:
					return base.GetMethodName(methodId);
				}
			}
		#endregion
		#region Resource Strings
		/// <summary>
		/// Looks up the ValueNotRead text through rm on every access.
		/// </summary>
		static string rsValueNotRead { get { return rm.GetString("ValueNotRead"); } }
		#endregion
		#region ResourceManager
		/// <summary>
		/// Shared by all instances, and keyed by the DlmsData type.
		/// </summary>
		static System.Resources.ResourceManager rm = new CompactResourceManager( typeof(DlmsData) );
		#endregion
	}
}
