/*
 * Models the DLMS SAP-assignment object, class 17, whose single attribute beyond the base ones is
 * a list of assignments. The attribute-keyed overrides recognise only id 2 and pass everything
 * else to DlmsObject, and SetAttributeValue turns a plain decoded array into the typed list.
 * Short-name addressing puts attribute 2 at BaseName plus 8 and needs BaseName to be set. One
 * method, connect_logical_device, is published.
 */
using System.Resources;
using System.Runtime;
using System.Text;
using System.Threading.Tasks.Sources;

using System.Runtime.CompilerServices;


namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Description of DlmsSapAssignment.
	/// </summary>
	public class DlmsSapAssignment: DlmsObject
		{
		/// <summary>
		/// Used as the case label in every attribute switch, so changing it moves all of them
		/// together.
		/// </summary>
		public const sbyte SAP_ASSIGNMENT_LIST_ATTR_ID = 2;
		public const ushort CLASS_ID= 17;
		#region Members
		/// <summary>
		/// Stays null until assigned through the property or SetAttributeValue.
		/// </summary>
		private DlmsTypeAssignmentList _SapAssignmentList;
		#endregion
		#region Constructors
		public DlmsSapAssignment(): base()
			{}

		public DlmsSapAssignment(DlmsTypeOctetString logicalName): base(logicalName)
			{}

		/// <summary>
		/// Short-name referenced access
		/// </summary>
		public DlmsSapAssignment(DlmsTypeLong baseName, DlmsTypeOctetString logicalName): base(baseName, logicalName)
			{}
		#endregion
		#region Properties
		public DlmsTypeAssignmentList SapAssignmentList
			{
			get
				{
				return _SapAssignmentList;
				}
			set
				{
				_SapAssignmentList = value;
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
		/// Summarises by item count, for example "Count: 4" for four assignments. It is null when
		/// the list has not been set.
		/// </summary>
		public override string DisplayDescription
			{
			get
				{
				if (SapAssignmentList == null)
					return null;
				return "Count: " + SapAssignmentList.Count.ToString();
				}
			}
		/// <summary>
		/// Accepts version 0 only.
		/// </summary>
		public override bool ClassVersionSupported(byte version)
			{
			return version == 0; // also future versions can be suported when there is nto incompatible change
			}


		/// <summary>
		/// Attribute 2 is the highest and only id handled in this class.
		/// </summary>
		public override int LastAttributeId
			{
			get
				{
				return 2;
				}
			}

		public override string GetAttributeName(sbyte attributeId)
			{
			switch(attributeId)
				{
				case DlmsSapAssignment.SAP_ASSIGNMENT_LIST_ATTR_ID:
					return "sap_assignment_list";
				default:
					return base.GetAttributeName(attributeId);
				}
			}


		public override DlmsType GetAttributeValue(sbyte id)
			{
			switch(id)
				{
				case DlmsSapAssignment.SAP_ASSIGNMENT_LIST_ATTR_ID:
					return SapAssignmentList;
				default:
					return base.GetAttributeValue(id);
				}
			}
		/// <summary>
		/// A null clears the list, a DlmsTypeAssignmentList is stored as the same instance, and a
		/// plain DlmsTypeArray is converted. Any other type throws a DlmsException of kind
		/// InvalidDataFormat.
		/// </summary>
		public override void SetAttributeValue(sbyte id, DlmsType value)
			{
			switch(id)
				{
				case DlmsSapAssignment.SAP_ASSIGNMENT_LIST_ATTR_ID:
					if (value == null)
						SapAssignmentList = null;
					else if (value is DlmsTypeAssignmentList)
						SapAssignmentList = (DlmsTypeAssignmentList)value;
					else if (value is DlmsTypeArray)
						{
						SapAssignmentList = new DlmsTypeAssignmentList((DlmsTypeArray)value);
						}
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for SapAssignmentList.", GetType().Name, value.GetType().Name));
					break;
				default:
					base.SetAttributeValue(id, value);
					break;
				}
			}

		/// <summary>
		/// Attribute 2 lives at BaseName plus 8, cut to 16 bits. For example, BaseName 600 gives
		/// 608.
		/// </summary>
		public override DlmsTypeLong GetAttributeVariableName(sbyte id)
			{
			if (BaseName == null)
				throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", GetType().Name));
			switch((sbyte)id)
				{
				case DlmsSapAssignment.SAP_ASSIGNMENT_LIST_ATTR_ID:
					return new DlmsTypeLong((ushort)(BaseName.Value + 8));
				default:
					return base.GetAttributeVariableName(id);
				}
			}

		/// <summary>
		/// The offset from BaseName is matched after a cast to short. With BaseName 600, shortName
		/// 608 gives offset 8 and attribute 2, and other offsets go to the base class.
		/// </summary>
		public override sbyte GetAttributeId(ushort shortName)
			{
			if (BaseName == null)
				throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));
			var relativeShortName = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
			switch((short)(relativeShortName.Value))
				{
				case 8:
					return DlmsSapAssignment.SAP_ASSIGNMENT_LIST_ATTR_ID;
				default:
					return base.GetAttributeId(shortName);
				}
			}

		public const sbyte METHOD_CONNECT_LOGICAL_DEVICE = 1;
		/// <summary>
		/// Returns a new one-element array on each call.
		/// </summary>
		public override sbyte[] GetMethodIds()
			{
			return (new sbyte[] {DlmsSapAssignment.METHOD_CONNECT_LOGICAL_DEVICE});
			}

		/// <summary>
		/// Names method 1, and delegates any other id to the base class.
		/// </summary>
		public override string GetMethodName(sbyte methodId)
			{
			switch(methodId)
				{
				case METHOD_CONNECT_LOGICAL_DEVICE:
					return "connect_logical_device";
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
