/*
 * Models the DLMS profile-generic object, class 7, which holds a buffer of captured rows plus
 * attributes describing how they are captured, sorted and counted. Two static helpers build
 * selective-access parameters (an entry range or a value range) for requesting part of the buffer.
 * Attribute handling follows one pattern: ids 2 to 8 are named, read, written and given short-name
 * addresses here, and any other id goes to DlmsObject. SetAttributeValue converts generic decoded
 * containers into the typed lists and structures the properties expose. Two method ids, reset and
 * capture, are published for invocation, and short-name lookups need BaseName to be set.
 */
using System;
using System.Resources;
using System.Runtime;
using System.Text;
using System.Threading.Tasks.Sources;

using System.Runtime.CompilerServices;


namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Description of DlmsProfileGeneric.
	/// </summary>
	public class DlmsProfileGeneric : DlmsObject
		{
		
		#region Static
		/// <summary>
		/// Specify a range of entries for access
		/// </summary>
		/// <param name="fromEntry"></param>
		/// <param name="toEntry"></param>
		/// <param name="fromSelectedValue"> Should be 0 </param>
		/// <param name="toSelectedValue"> Depends on the number of capture objects</param>
		/// <returns></returns>
		public static DlmsSelectiveAccessParams CreateBufferEntrySelector(uint fromEntry, uint toEntry, ushort fromSelectedValue, ushort toSelectedValue)
			{
			// Packs the four bounds in a fixed order: entry numbers as 32-bit unsigned values,
			// then selected-value indexes as 16-bit unsigned values. For example, (1, 10, 0, 0)
			// yields a structure {1, 10, 0, 0}.
			DlmsType[] parameters = {new DlmsTypeDoubleLongUnsigned(fromEntry), new DlmsTypeDoubleLongUnsigned(toEntry), new DlmsTypeLongUnsigned(fromSelectedValue), new DlmsTypeLongUnsigned(toSelectedValue)};
			// Selector 2 marks this as an entry-based range, as opposed to the value-based
			// selector 1 built below.
			return new DlmsSelectiveAccessParams(2, new DlmsTypeStructure(parameters));
			}
		/// <summary>
		/// Specify a range based on a meter value (typically date or time). See DLMS UA 1000-2
		/// </summary>
		/// <param name="restrictingObject">Restricting object - normally Clock</param>
		/// <param name="fromValue">Should be of the same type as the restricting attribute</param>
		/// <param name="toValue">Should be of the same type as the restricting attribute</param>
		/// <param name="selectedValues">Optional: pass {LOGICALNAME, 0 (Attribute ID) 0 (data index)} to get all</param>
		/// <returns></returns>
		public static DlmsSelectiveAccessParams CreateBufferRangeSelector(DlmsTypeObjectDefinition restrictingObject, DlmsType fromValue, DlmsType toValue, DlmsTypeObjectDefinitionList selectedValues)
			{
			// The order restricting object, from, to, selected values is the order the structure
			// is sent in. fromValue and toValue are stored as given, with no type check against
			// the restricting attribute.
			DlmsType[] parameters = {restrictingObject, fromValue, toValue, selectedValues};
			// Selector 1 marks a value-based range.
			return new DlmsSelectiveAccessParams(1, new DlmsTypeStructure(parameters));
			}
		#endregion
		#region Constants
		/// <summary>
		/// Attribute ids usable by callers. Sort method (5) and sort object (6) are only handled
		/// through the numeric cases below.
		/// </summary>
		public const sbyte BUFFER_ATTR_ID = 2;
		public const sbyte CAPTURE_OBJECTS_ATTR_ID = 3;
		public const sbyte CAPTURE_PERIOD_ATTR_ID = 4;
		public const sbyte ENTRIES_IN_USE_ATTR_ID = 7;
		public const sbyte PROFILE_ENTRIES_ATTR_ID = 8;
		/// <summary>
		/// Interface class number reported through ClassId.
		/// </summary>
		public const ushort CLASS_ID = 7;
		#endregion
		#region Members
		/// <summary>
		/// Captured rows for attribute 2. They are null until set, and can come from a structure
		/// list, a complex value or a compact array through SetAttributeValue.
		/// </summary>
		private DlmsTypeStructureList _Buffer;
		private DlmsTypeObjectDefinitionList _CaptureObjects;
		private DlmsTypeDoubleLongUnsigned _CapturePeriod;
		private DlmsTypeEnum _SortMethod;
		private DlmsTypeObjectDefinition _SortObject;
		/// <summary>
		/// Entries in use and profile entries are both kept 32 bits wide, even when the decoded
		/// value arrived as 16 bits.
		/// </summary>
		private DlmsTypeDoubleLongUnsigned _EntriesInUse;
		private DlmsTypeDoubleLongUnsigned _ProfileEntries;
		#endregion
		#region Constructors
		public DlmsProfileGeneric(): base()
			{}

		public DlmsProfileGeneric(DlmsTypeOctetString logicalName): base(logicalName)
			{}

		/// <summary>
		/// Short-name referenced access
		/// </summary>
		public DlmsProfileGeneric(DlmsTypeLong baseName, DlmsTypeOctetString logicalName): base(baseName, logicalName)
			{}
		#endregion
		#region Properties
		public DlmsTypeStructureList Buffer
			{
			get
				{
				return _Buffer;
				}
			set
				{
				_Buffer = value;
				}
			}
		public DlmsTypeObjectDefinitionList CaptureObjects
			{
			get
				{
				return _CaptureObjects;
				}
			set
				{
				_CaptureObjects = value;
				}
			}

		public DlmsTypeDoubleLongUnsigned CapturePeriod
			{
			get
				{
				return _CapturePeriod;
				}
			set
				{
				_CapturePeriod = value;
				}
			}
		public DlmsTypeEnum SortMethod
			{
			get
				{
				return _SortMethod;
				}
			set
				{
				_SortMethod = value;
				}
			}
		public DlmsTypeObjectDefinition SortObject
			{
			get
				{
				return _SortObject;
				}
			set
				{
				_SortObject = value;
				}
			}


		public DlmsTypeDoubleLongUnsigned EntriesInUse
			{
			get
				{
				return _EntriesInUse;
				}
			set
				{
				_EntriesInUse = value;
				}
			}

		public DlmsTypeDoubleLongUnsigned ProfileEntries
			{
			get
				{
				return _ProfileEntries;
				}
			set
				{
				_ProfileEntries = value;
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
		/// Gives a short summary based only on the capture-object count. For example, three capture
		/// objects give "Capture objects: 3". It is null while CaptureObjects has not been set.
		/// </summary>
		public override string DisplayDescription
			{
			get
				{
				if (CaptureObjects == null)
					return null;
				return "Capture objects: " + CaptureObjects.Count;
				}
			}
		/// <summary>
		/// Accepts version 1 only, so versions 0 and 2 both return false.
		/// </summary>
		public override bool ClassVersionSupported(byte version)
			{
			return version == 1; // also future versions can be suported when there is nto incompatible change
			}


		/// <summary>
		/// Highest attribute id this class defines. Ids 2 to 8 are handled here, and anything else
		/// falls through to the base class.
		/// </summary>
		public override int LastAttributeId
			{
			get
				{
				return 8;
				}
			}

		/// <summary>
		/// Maps ids 2 to 8 to their attribute names, and leaves every other id to the base class.
		/// </summary>
		public override string GetAttributeName(sbyte attributeId)
			{
			switch(attributeId)
				{
				case 2:
					return "buffer";
				case 3:
					return "capture_objects";
				case 4:
					return "capture_period";
				case 5:
					return "sort_method";
				case 6:
					return "sort_object";
				case 7:
					return "entries_in_use";
				case 8:
					return "profile_entries";
				default:
					return base.GetAttributeName(attributeId);
				}
			}


		/// <summary>
		/// Returns the stored instance for ids 2 to 8, or null where that attribute was never set.
		/// </summary>
		public override DlmsType GetAttributeValue(sbyte id)
			{
			switch(id)
				{
				case 2:
					return Buffer;
				case 3:
					return CaptureObjects;
				case 4:
					return CapturePeriod;
				case 5:
					return SortMethod;
				case 6:
					return SortObject;
				case 7:
					return EntriesInUse;
				case 8:
					return ProfileEntries;
				default:
					return base.GetAttributeValue(id);
				}
			}
		/// <summary>
		/// Stores decoded values into attributes 2 to 8. For each id, a null clears the attribute,
		/// the exact typed form is stored as the same instance, a listed generic form is converted,
		/// and any other type throws a DlmsException of kind InvalidDataFormat naming the received
		/// type.
		/// </summary>
		public override void SetAttributeValue(sbyte id, DlmsType value)
			{
			switch(id)
				{
				case 2:
					if (value == null)
						Buffer = null;
					else if (value is DlmsTypeStructureList)
						Buffer = (DlmsTypeStructureList)value;
					else if (value is DlmsTypeComplex || value is DlmsTypeCompactArray)
						{
						// A complex value or compact array is wrapped into a structure list. Both
						// are passed to the constructor through a DlmsTypeComplex cast.
						Buffer = new DlmsTypeStructureList((DlmsTypeComplex)value);
						}
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Buffer.", GetType().Name, value.GetType().Name));
					break;
				case 3:
					if (value == null)
						CaptureObjects = null;
					else if (value is DlmsTypeObjectDefinitionList)
						CaptureObjects = (DlmsTypeObjectDefinitionList)value;
					else if (value is DlmsTypeArray)
						{
						// A plain array of capture definitions is converted into the typed
						// object-definition list.
						CaptureObjects = new DlmsTypeObjectDefinitionList((DlmsTypeArray)value);
						}
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for CaptureObjects.", GetType().Name, value.GetType().Name));
					break;
				case 4:
					if (value == null)
						CapturePeriod = null;
					else if (value is DlmsTypeDoubleLongUnsigned)
						CapturePeriod = (DlmsTypeDoubleLongUnsigned)value;
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for CapturePeriod.", GetType().Name, value.GetType().Name));
					break;
				case 5:
					if (value == null)
						SortMethod = null;
					else if (value is DlmsTypeEnum)
						SortMethod = (DlmsTypeEnum)value;
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for SortMethod.", GetType().Name, value.GetType().Name));
					break;
				case 6:
					if (value == null)
						SortObject = null;
					else if (value is DlmsTypeObjectDefinition)
						SortObject = (DlmsTypeObjectDefinition)value;
					else if (value is DlmsTypeStructure)
						{
						// A plain structure is converted into a typed object definition for the
						// sort object.
						SortObject = new DlmsTypeObjectDefinition((DlmsTypeStructure)value);
						}
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for SortObject.", GetType().Name, value.GetType().Name));
					break;
				case 7:
					if (value == null)
						EntriesInUse = null;
					else if (value is DlmsTypeDoubleLongUnsigned)
						EntriesInUse = (DlmsTypeDoubleLongUnsigned)value;
					else if (value is DlmsTypeLongUnsigned)
						{
						// A 16-bit count is widened to 32 bits. For example, a long-unsigned 500
						// becomes a double-long-unsigned 500, so EntriesInUse has one type however
						// the meter encoded it.
						EntriesInUse = new DlmsTypeDoubleLongUnsigned((uint)((DlmsTypeLongUnsigned)value).Value);
						}
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for EntriesInUse.", GetType().Name, value.GetType().Name));
					break;
				case 8:
					if (value == null)
						ProfileEntries = null;
					else if (value is DlmsTypeDoubleLongUnsigned)
						ProfileEntries = (DlmsTypeDoubleLongUnsigned)value;
					else if (value is DlmsTypeLongUnsigned)
						{
						// Same widening as for EntriesInUse, applied to the profile-entries count.
						ProfileEntries = new DlmsTypeDoubleLongUnsigned((uint)((DlmsTypeLongUnsigned)value).Value);
						}
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ProfileEntries.", GetType().Name, value.GetType().Name));
					break;
				default:
					base.SetAttributeValue(id, value);
					break;
				}
			}

		/// <summary>
		/// Computes the short-name address as BaseName plus 8 for each id step above 1, cut to 16
		/// bits by the ushort cast. For example, with BaseName 1000, id 2 gives 1008 and id 8 gives
		/// 1056.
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
				case 5:
					return new DlmsTypeLong((ushort)(BaseName.Value + 32));
				case 6:
					return new DlmsTypeLong((ushort)(BaseName.Value + 40));
				case 7:
					return new DlmsTypeLong((ushort)(BaseName.Value + 48));
				case 8:
					return new DlmsTypeLong((ushort)(BaseName.Value + 56));
				default:
					return base.GetAttributeVariableName(id);
				}
			}

		/// <summary>
		/// Reverses GetAttributeVariableName by subtracting BaseName and matching multiples of 8
		/// from 8 to 56. With BaseName 1000, shortName 1048 gives offset 48 and so id 7. Offsets
		/// that are not listed go to the base class.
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
				case 32:
					return 5;
				case 40:
					return 6;
				case 48:
					return 7;
				case 56:
					return 8;
				default:
					return base.GetAttributeId(shortName);
				}
			}

		/// <summary>
		/// Method ids published by GetMethodIds and named by GetMethodName.
		/// </summary>
		public const sbyte METHOD_RESET = 1;
		public const sbyte METHOD_CAPTURE = 2;
		/// <summary>
		/// Returns a new array on each call, in the order reset then capture.
		/// </summary>
		public override sbyte[] GetMethodIds()
			{
			return (new sbyte[] {DlmsProfileGeneric.METHOD_RESET, DlmsProfileGeneric.METHOD_CAPTURE});
			}

		/// <summary>
		/// Names methods 1 and 2. Any other id, including 0, is resolved by the base class after
		/// the switch.
		/// </summary>
		public override string GetMethodName(sbyte methodId)
			{
			switch(methodId)
				{
				case METHOD_RESET:
					return "reset";
				case METHOD_CAPTURE:
					return "capture";
				}
			return base.GetMethodName(methodId);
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
		/// Shared by all instances, and keyed by the DlmsData type rather than by this class.
		/// </summary>
		static System.Resources.ResourceManager rm = new CompactResourceManager( typeof(DlmsData) );
		#endregion
		}
	}
