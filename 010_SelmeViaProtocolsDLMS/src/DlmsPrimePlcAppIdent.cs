/*
 * Models a DLMS interface object of class 86 that adds a firmware version string and two 16-bit
 * unsigned identifiers to what DlmsObject provides. Each attribute-keyed override switches on ids
 * 2 to 4 and hands every other id to the base class, so names, reads, writes and short-name
 * addresses all follow one numbering. SetAttributeValue checks and, where needed, converts decoded
 * values before storing them in the properties that GetAttributeValue returns. Short-name
 * addressing needs BaseName to be set first, because both short-name methods throw when it is
 * null.
 */
using System.Resources;
using System.Runtime;
using System.Text;
using System.Threading.Tasks.Sources;

using System.Runtime.CompilerServices;


namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Description of DlmsPrimePlcAppIdent.
	/// </summary>
	public class DlmsPrimePlcAppIdent: DlmsObject
		{
		/// <summary>
		/// Interface class number reported through ClassId.
		/// </summary>
		public const ushort CLASS_ID= 86;
		#region Members
		/// <summary>
		/// Backing field for attribute 2. It stays null until it is assigned through the property
		/// or through SetAttributeValue.
		/// </summary>
		private DlmsTypeVisibleString _FirmwareVersion;
		/// <summary>
		/// Attributes 3 and 4 are both held as 16-bit unsigned DLMS values.
		/// </summary>
		private DlmsTypeLongUnsigned _VendorId;
		private DlmsTypeLongUnsigned _ProductId;
		#endregion
		#region Constructors
		public DlmsPrimePlcAppIdent(): base()
			{}

		public DlmsPrimePlcAppIdent(DlmsTypeOctetString logicalName): base(logicalName)
			{}

		/// <summary>
		/// Short-name referenced access
		/// </summary>
		public DlmsPrimePlcAppIdent(DlmsTypeLong baseName, DlmsTypeOctetString logicalName): base(baseName, logicalName)
			{}
		#endregion
		#region Properties
		public DlmsTypeVisibleString FirmwareVersion
			{
			get
				{
				return _FirmwareVersion;
				}
			set
				{
				_FirmwareVersion = value;
				}
			}

		public DlmsTypeLongUnsigned VendorId
			{
			get
				{
				return _VendorId;
				}
			set
				{
				_VendorId = value;
				}
			}

		public DlmsTypeLongUnsigned ProductId
			{
			get
				{
				return _ProductId;
				}
			set
				{
				_ProductId = value;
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
		public override bool ClassVersionSupported(byte version)
			{
			return version == 0; // also future versions can be suported when there is nto incompatible change
			}


		/// <summary>
		/// Highest attribute id this class defines. Ids 2 to 4 are handled in this class, and lower
		/// ids fall through to the base class.
		/// </summary>
		public override int LastAttributeId
			{
			get
				{
				return 4;
				}
			}

		/// <summary>
		/// Maps ids 2 to 4 to their attribute names. Any other id, including 1, is resolved by the
		/// base class.
		/// </summary>
		public override string GetAttributeName(sbyte attributeId)
			{
			switch(attributeId)
				{
				case 2:
					return "firmware_version";
				case 3:
					return "vendor_id";
				case 4:
					return "product_id";
				default:
					return base.GetAttributeName(attributeId);
				}
			}


		/// <summary>
		/// Returns the stored instance for ids 2 to 4, which may be null if nothing was set. Other
		/// ids are delegated to the base class.
		/// </summary>
		public override DlmsType GetAttributeValue(sbyte id)
			{
			switch(id)
				{
				case 2:
					return FirmwareVersion;
				case 3:
					return VendorId;
				case 4:
					return ProductId;
				default:
					return base.GetAttributeValue(id);
				}
			}
		/// <summary>
		/// Stores a decoded value into attribute 2, 3 or 4. A null clears the attribute, and a
		/// value of the expected type is stored as the same instance. Any other type throws a
		/// DlmsException of kind InvalidDataFormat that names the received type.
		/// </summary>
		public override void SetAttributeValue(sbyte id, DlmsType value)
			{
			switch(id)
				{
				case 2:
					if (value == null)
						{
						FirmwareVersion = null;
						}
					else if (value is DlmsTypeVisibleString)
						{
						FirmwareVersion = (DlmsTypeVisibleString)value;
						}
					else if (value is DlmsTypeOctetString)
						{
						// An octet string is accepted here by rebuilding it as a visible string
						// from its raw bytes, so FirmwareVersion keeps its own type whichever
						// encoding arrived.
						FirmwareVersion = new DlmsTypeVisibleString((value as DlmsTypeOctetString).ValueAsRawData);
						}
					else
						{
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for FirmwareVersion.", GetType().Name, value.GetType().Name));
						}
					break;
				case 3:
					if (value == null)
						{
						VendorId = null;
						}
					else if (value is DlmsTypeLongUnsigned)
						{
						VendorId = (DlmsTypeLongUnsigned)value;
						}
					else
						{
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for VendorId.", GetType().Name, value.GetType().Name));
						}
					break;
				case 4:
					if (value == null)
						{
						ProductId = null;
						}
					else if (value is DlmsTypeLongUnsigned)
						{
						ProductId = (DlmsTypeLongUnsigned)value;
						}
					else
						{
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ProductId.", GetType().Name, value.GetType().Name));
						}
					break;
				default:
					base.SetAttributeValue(id, value);
					break;
				}
			}

		/// <summary>
		/// Computes the short-name address as BaseName plus 8 for each id step above 1, cut to 16
		/// bits by the ushort cast. For example, with BaseName 400, ids 2, 3 and 4 give 408, 416
		/// and 424.
		/// </summary>
		public override DlmsTypeLong GetAttributeVariableName(sbyte id)
			{
			if (BaseName == null)
				throw new DlmsException(string.Format("DlmsData.GetAttributeVariableName: BaseName is null.", GetType().Name));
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
		/// Reverses GetAttributeVariableName by subtracting BaseName and matching the offset 8, 16
		/// or 24. With BaseName 400, shortName 416 gives offset 16 and so id 3. Any other offset is
		/// passed to the base class.
		/// </summary>
		public override sbyte GetAttributeId(ushort shortName)
			{
			if (BaseName == null)
				throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));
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
		#endregion
		#region Resource Strings
		/// <summary>
		/// Looks up the ValueNotRead text through rm on every access.
		/// </summary>
		static string rsValueNotRead { get { return rm.GetString("ValueNotRead"); } }
		#endregion
		#region ResourceManager
		/// <summary>
		/// One instance is shared by all objects of this class, and it loads resources keyed by the
		/// DlmsData type.
		/// </summary>
		static System.Resources.ResourceManager rm = new CompactResourceManager( typeof(DlmsData) );
		#endregion
}
}
