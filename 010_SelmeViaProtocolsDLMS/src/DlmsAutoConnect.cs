/*
 * Holds the attributes of an auto-connect DLMS object, class ID 29, as typed properties for
 * attribute IDs 2 to 6. It maps each ID to a name, a value and a short-name address.
 * SetAttributeValue clears a property on either a C# null or a DlmsTypeNull, and otherwise accepts
 * the exact wrapper or converts an enum or array. GetAttributeVariableName and GetAttributeId are
 * inverse mappings, with address equal to BaseName plus 8 × (ID − 1), and both need BaseName to be
 * set.
 */
using System;
using System.Collections.Generic;

namespace SelmeVia.Protocols.DLMS
{
	public class DlmsAutoConnect : DlmsObject
	{
		public const ushort CLASS_ID = 29;

		public const sbyte MODE_ATTR_ID = 2;
		public const sbyte REPETITIONS_ATTR_ID = 3;
		public const sbyte REPETITION_DELAY_ATTR_ID = 4;
		public const sbyte CALLING_WINDOWS_ATTR_ID = 5;
		public const sbyte DESTINATION_LIST_ATTR_ID = 6;

		public override ushort ClassId => CLASS_ID;

		public DlmsAutoConnect()
		{ }
		public DlmsAutoConnect(DlmsTypeOctetString logicalName) : base(logicalName)
		{ }
		public DlmsAutoConnect(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : base(baseName, logicalName)
		{ }

		public DlmsTypeAutoConnectMode Mode { get; set; }
		public DlmsTypeUnsigned Repetitions { get; set; }
		public DlmsTypeLongUnsigned RepetitionDelay { get; set; }
		public DlmsTypeWindowElementList CallingWindows { get; set; }
		public DlmsTypeOctetStringArray DestinationList { get; set; }

		public override string DisplayDescription
		{
			get
			{
				return getAttributeDescriptions(new sbyte[] {
					MODE_ATTR_ID,
					REPETITIONS_ATTR_ID,
					REPETITION_DELAY_ATTR_ID
				});
			}
		}

		public override bool ClassVersionSupported(byte version)
		{
			// Versions 0, 1 and 2 are accepted, and the same properties and short-name offsets are
			// used for all three.
			return (version == 0x00) || (version == 0x01) || (version == 0x02);
		}

		public override int LastAttributeId => DESTINATION_LIST_ATTR_ID;

		/// <summary>
		/// The names double as the label in SetAttributeValue's error messages, which call
		/// GetAttributeName.
		/// </summary>
		public override string GetAttributeName(sbyte attributeId)
		{
			switch (attributeId)
			{
				case MODE_ATTR_ID:
					return "mode";
				case REPETITIONS_ATTR_ID:
					return "repetitions";
				case REPETITION_DELAY_ATTR_ID:
					return "repetition_delay";
				case CALLING_WINDOWS_ATTR_ID:
					return "calling_window";
				case DESTINATION_LIST_ATTR_ID:
					return "destination_list";
				default:
					return base.GetAttributeName(attributeId);
			}
		}

		public override DlmsType GetAttributeValue(sbyte id)
		{
			switch (id)
			{
				case MODE_ATTR_ID:
					return Mode;
				case REPETITIONS_ATTR_ID:
					return Repetitions;
				case REPETITION_DELAY_ATTR_ID:
					return RepetitionDelay;
				case CALLING_WINDOWS_ATTR_ID:
					return CallingWindows;
				case DESTINATION_LIST_ATTR_ID:
					return DestinationList;
			}
			return base.GetAttributeValue(id);
		}

		/// <summary>
		/// Unlike DlmsAccount, a decoded DlmsTypeNull also clears the property, so a null-data
		/// response never throws here.
		/// </summary>
		public override void SetAttributeValue(sbyte id, DlmsType value)
		{
			switch (id)
			{
				case MODE_ATTR_ID:
					if ((value == null) || (value is DlmsTypeNull))
						Mode = null;
					else
					{
						// A generic DlmsTypeEnum is rebuilt as DlmsTypeAutoConnectMode from its
						// Value. The typed check runs first, so an existing mode object is stored
						// without conversion.
						if (value is DlmsTypeAutoConnectMode tAutoConnectMode)
							Mode = tAutoConnectMode;
						else if (value is DlmsTypeEnum tEnum)
							Mode = new DlmsTypeAutoConnectMode(tEnum.Value);
						else
							throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, GetAttributeName(MODE_ATTR_ID)));
					}
					break;

				case REPETITIONS_ATTR_ID:
					if ((value == null) || (value is DlmsTypeNull))
						Repetitions = null;
					else
					{
						// Repetitions and repetition delay accept only their exact integer
						// wrappers, DlmsTypeUnsigned and DlmsTypeLongUnsigned, with no conversion
						// between sizes.
						if (value is DlmsTypeUnsigned tUnsigned)
							Repetitions = tUnsigned;
						else
							throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, GetAttributeName(REPETITIONS_ATTR_ID)));
					}

					break;
				case REPETITION_DELAY_ATTR_ID:
					if ((value == null) || (value is DlmsTypeNull))
						RepetitionDelay = null;
					else
					{
						if (value is DlmsTypeLongUnsigned tLongUnsigned)
							RepetitionDelay = tLongUnsigned;
						else
							throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, GetAttributeName(REPETITION_DELAY_ATTR_ID)));
					}
					break;
				case CALLING_WINDOWS_ATTR_ID:
					if ((value == null) || (value is DlmsTypeNull))
						CallingWindows = null;
					else
					{
						// A generic DlmsTypeArray is wrapped into the typed list, as the
						// destination list below also does.
						if (value is DlmsTypeWindowElementList tWindowElementList)
							CallingWindows = tWindowElementList;
						else if (value is DlmsTypeArray tArray)
							CallingWindows = new DlmsTypeWindowElementList(tArray);
						else
							throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, GetAttributeName(CALLING_WINDOWS_ATTR_ID)));
					}
					break;
				case DESTINATION_LIST_ATTR_ID:
					if ((value == null) || (value is DlmsTypeNull))
						DestinationList = null;
					else
					{
						if (value is DlmsTypeOctetStringArray tOctetStringArray)
							DestinationList = tOctetStringArray;
						else if (value is DlmsTypeArray tArray)
							DestinationList = new DlmsTypeOctetStringArray(tArray);
						else
							throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, GetAttributeName(DESTINATION_LIST_ATTR_ID)));
					}

					break;

				default:
					base.SetAttributeValue(id, value);
					return;
			}
		}
		/// <summary>
		/// The BaseName check runs before the switch, so with no BaseName even IDs left to the base
		/// class throw. For example, with BaseName 0x0A00, ID 4 gives 0x0A00 + 0x18 = 0x0A18. The
		/// UInt16 cast keeps the low 16 bits, so a BaseName of 0xFFF8 with ID 2 wraps to 0x0000.
		/// </summary>
		public override DlmsTypeLong GetAttributeVariableName(sbyte id)
		{
			if (BaseName == null)
				throw new DlmsException("DlmsAutoConnect.GetAttributeVariableName: BaseName is null.");

			switch (id)
			{
				case 2: return new DlmsTypeLong((UInt16) (BaseName.Value + 0x0008)); // Mode
				case 3: return new DlmsTypeLong((UInt16) (BaseName.Value + 0x0010)); // Repetitions
				case 4: return new DlmsTypeLong((UInt16) (BaseName.Value + 0x0018)); // Repetition Delay
				case 5: return new DlmsTypeLong((UInt16) (BaseName.Value + 0x0020)); // Calling Window
				case 6: return new DlmsTypeLong((UInt16) (BaseName.Value + 0x0028)); // Destination List
			}

			return base.GetAttributeVariableName(id);
		}
		/// <summary>
		/// Reverses GetAttributeVariableName by subtracting BaseName and matching the offset. For
		/// example, with shortName 0x0A28 and BaseName 0x0A00 the offset is 0x28, which gives ID 6.
		/// A short name below BaseName wraps to a large offset that matches no case. That offset,
		/// like any unmatched one, is left to DlmsObject.
		/// </summary>
		public override sbyte GetAttributeId(UInt16 shortName)
		{
			if (BaseName == null)
				throw new DlmsException("DlmsAutoConnect.GetAttributeId: BaseName is null.");

			var attrType = new DlmsTypeLong((UInt16)(shortName - BaseName.Value));

			switch (attrType.Value)
			{
				case 0x0008: return MODE_ATTR_ID;
				case 0x0010: return REPETITIONS_ATTR_ID;
				case 0x0018: return REPETITION_DELAY_ATTR_ID;
				case 0x0020: return CALLING_WINDOWS_ATTR_ID;
				case 0x0028: return DESTINATION_LIST_ATTR_ID;
			}

			return base.GetAttributeId(shortName);
		}
	}
}
