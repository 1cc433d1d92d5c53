/*
 * Models a demand register object (class id 5, version 0 only) on top of DlmsExtendedRegister,
 * mapping attribute ids 2 to 9 to typed properties. GetAttributeName, GetAttributeValue and
 * SetAttributeValue switch on the same id constants and hand any other id to the base class. The
 * scaler_unit, status and capture_time attributes reuse storage inherited from the base.
 * GetAttributeVariableName and GetAttributeId convert between ids and short names as BaseName plus
 * id times four, so BaseName must be set before either is called.
 */
using SelmeVia.Protocols.DLMS;
using System;
using System.Text;

namespace SelmeVia.Protocols.DLMS;

public class DlmsDemandRegister : DlmsExtendedRegister
{
	/// <summary>
	/// Attribute ids handled here run from 2 to 9. start_time_current is 7, between capture_time
	/// (6) and period (8), even though it is declared last. Any other id, including 1, goes to the
	/// base class.
	/// </summary>
	public const sbyte CURRENT_AVG_VALUE_ATTR_ID = 2;
	public const sbyte LAST_AVG_VALUE_ATTR_ID = 3;
	public const sbyte SCALER_UNIT_ATTR_ID = 4;
	public const sbyte STATUS_ATTR_ID = 5;
	public const sbyte CAPTURE_TIME_ATTR_ID = 6;
	public const sbyte PERIOD_ATTR_ID = 8;
	public const sbyte NUMBER_OF_PERIODS_ATTR_ID = 9;
	public const sbyte START_TIME_CURRENT_ATTR_ID = 7;
 
	public const ushort CLASS_ID = 5;
	/// <summary>
	/// Method id for next_period, which GetMethodIds places in the second slot.
	/// </summary>
	public const sbyte METHOD_NEXT_PERIOD = 2;

	public DlmsDemandRegister()
	{
	}

	public DlmsDemandRegister(DlmsTypeOctetString logicalName)
		: base(logicalName)
	{
	}

	public DlmsDemandRegister(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
		: base(baseName, logicalName)
	{
	}

	#region Atributes

	/// <summary>
	/// last average value; integer; signed; unsiged; long 
	/// </summary>
	public DlmsTypeSimple LastAverageValue { get; set; }

	/// <summary>
	/// start time av current average; octet-string; date-time
	/// </summary>
	public DlmsTypeDateTime StartTimeCurrent { get; set; }

	/// <summary>
	/// period; double-long unsigned
	/// </summary>
	public DlmsTypeDoubleLongUnsigned Period {  get; set; }

	/// <summary>
	/// number of periods; long unsigned
	/// </summary>
	public DlmsTypeLongUnsigned NumberOfPeriods { get; set; }




	#endregion

	public override ushort ClassId => CLASS_ID;

    public override bool ClassVersionSupported(byte version)
    {
        return version == 0;
    }

	/// <summary>
	/// Highest attribute id this class exposes; equals NUMBER_OF_PERIODS_ATTR_ID.
	/// </summary>
	public override int LastAttributeId => 9;
	#region Iimplementation of abstract methods


	public override string GetAttributeName(sbyte attributeId)
	{
		switch (attributeId)
		{
			case CURRENT_AVG_VALUE_ATTR_ID: return "current_average_value";
			case LAST_AVG_VALUE_ATTR_ID: return "last_average_value";
			case SCALER_UNIT_ATTR_ID: return "scaler_unit";
			case STATUS_ATTR_ID: return "status";
			case CAPTURE_TIME_ATTR_ID: return "capture_time";
			case START_TIME_CURRENT_ATTR_ID: return "start_time_current";
			case PERIOD_ATTR_ID: return "period";
			case NUMBER_OF_PERIODS_ATTR_ID: return "number_of_periods";
			default: return base.GetAttributeName(attributeId);
		}
	}

	public override DlmsType GetAttributeValue(sbyte id)
    {
        switch (id)
		{
            // The current average is the inherited Value property, not a separate field.
            case CURRENT_AVG_VALUE_ATTR_ID: return Value;
            case LAST_AVG_VALUE_ATTR_ID: return LastAverageValue;
			case SCALER_UNIT_ATTR_ID: return ScalerUnit;
			case STATUS_ATTR_ID: return Status;
			case CAPTURE_TIME_ATTR_ID: return CaptureTime;
			case START_TIME_CURRENT_ATTR_ID: return StartTimeCurrent;
			case PERIOD_ATTR_ID: return Period;
			case NUMBER_OF_PERIODS_ATTR_ID: return NumberOfPeriods;
			default: return base.GetAttributeValue(id);
        }
    }


	/// <summary>
	/// Each local case accepts null to clear the attribute and throws InvalidDataFormat for an
	/// unexpected DlmsType. current_average_value (2) has no case here, so it is set through the
	/// base class with its own id.
	/// </summary>
	public override void SetAttributeValue(sbyte id, DlmsType value)
	{
		switch (id)
		{
			case LAST_AVG_VALUE_ATTR_ID:
				// Any DlmsTypeSimple subtype is accepted, so the stored integer width follows
				// whatever the caller supplies.
				if(value == null)
					LastAverageValue = null;
				else if(value is DlmsTypeSimple)
					LastAverageValue = (DlmsTypeSimple)value;
				else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for LastAverageValue.",
					GetType().Name, value.GetType().Name));
				break;
			// These three ids are forwarded one lower: scaler_unit 4 becomes 3, status 5 becomes 4
			// and capture_time 6 becomes 5. This relies on the base class numbering them one lower
			// than this class does. Changing the offset would write into the wrong inherited
			// attribute.
			case SCALER_UNIT_ATTR_ID:
			case STATUS_ATTR_ID:
			case CAPTURE_TIME_ATTR_ID:
				base.SetAttributeValue((sbyte)(id - 1), value);
				break;
			case START_TIME_CURRENT_ATTR_ID:
				// A raw octet string is wrapped in a new DlmsTypeDateTime, so both wire values and
				// already-typed date-times end up stored as DlmsTypeDateTime.
				if (value == null)
					StartTimeCurrent = null;
				else if (value is DlmsTypeOctetString)
					StartTimeCurrent = new DlmsTypeDateTime((DlmsTypeOctetString)value);
				else if (value is DlmsTypeDateTime)
					StartTimeCurrent = (DlmsTypeDateTime)value;
				else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for StartTimeCurrent.",
					GetType().Name, value.GetType().Name));
				break;
			case PERIOD_ATTR_ID:
				if(value == null)
					Period = null;
				else if(value is DlmsTypeDoubleLongUnsigned)
					Period = (DlmsTypeDoubleLongUnsigned)value;
				else
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Period.",
						GetType().Name, value.GetType().Name));
				break;
			case NUMBER_OF_PERIODS_ATTR_ID:
				if(value == null)
					NumberOfPeriods = null;
				else if(value is DlmsTypeLongUnsigned)
					NumberOfPeriods = (DlmsTypeLongUnsigned)value;
				else
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for NumberOfPeriods.",
						GetType().Name, value.GetType().Name));
				break;
			default: base.SetAttributeValue(id, value); break;
		}
    }

	/// <summary>
	/// The short name is BaseName plus id times four, truncated to 16 bits. For example, BaseName
	/// 256 and period (8) give 256 + 32 = 288.
	/// </summary>
	public override DlmsTypeLong GetAttributeVariableName(sbyte id)
	{
		if (BaseName == null)
			throw new DlmsException(string.Format("DlmsData.GetAttributeVariableName: BaseName is null.", GetType().Name));

		switch (id)
		{
			case CURRENT_AVG_VALUE_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + CURRENT_AVG_VALUE_ATTR_ID * 4));
			case LAST_AVG_VALUE_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + LAST_AVG_VALUE_ATTR_ID * 4));
			case SCALER_UNIT_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + SCALER_UNIT_ATTR_ID * 4));
			case STATUS_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + STATUS_ATTR_ID * 4));
			case CAPTURE_TIME_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + CAPTURE_TIME_ATTR_ID * 4));
			case START_TIME_CURRENT_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + START_TIME_CURRENT_ATTR_ID * 4));
			case PERIOD_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + PERIOD_ATTR_ID * 4));
			case NUMBER_OF_PERIODS_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + NUMBER_OF_PERIODS_ATTR_ID * 4));
			default: return base.GetAttributeVariableName(id);
		}
	}
	/// <summary>
	/// Subtracts BaseName in 16-bit arithmetic and matches the offset against id times four. For
	/// example, shortName 288 with BaseName 256 leaves 32, which is period (8). A shortName below
	/// BaseName wraps to a large offset and falls through to the base class.
	/// </summary>
	public override sbyte GetAttributeId(ushort shortName)
	{
		if (BaseName == null)
			throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

		DlmsTypeLong ln = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
		switch (ln.Value)
		{
			case CURRENT_AVG_VALUE_ATTR_ID * 4: return CURRENT_AVG_VALUE_ATTR_ID;
			case LAST_AVG_VALUE_ATTR_ID * 4: return LAST_AVG_VALUE_ATTR_ID;
			case SCALER_UNIT_ATTR_ID * 4: return SCALER_UNIT_ATTR_ID;
			case STATUS_ATTR_ID * 4: return STATUS_ATTR_ID;
			case CAPTURE_TIME_ATTR_ID * 4: return CAPTURE_TIME_ATTR_ID;
			case START_TIME_CURRENT_ATTR_ID * 4: return START_TIME_CURRENT_ATTR_ID;
			case PERIOD_ATTR_ID * 4: return PERIOD_ATTR_ID;
			case NUMBER_OF_PERIODS_ATTR_ID * 4: return NUMBER_OF_PERIODS_ATTR_ID;
			default: return base.GetAttributeId(shortName);
		}
	}

	/// <summary>
	/// The base list is resized to exactly two entries and next_period is written into the second.
	/// The base's first entry stays at index 0, and any further base entries are dropped.
	/// </summary>
	public override sbyte[] GetMethodIds()
	{
		sbyte[] rc = base.GetMethodIds();

		Array.Resize(ref rc, 2);
		rc[1] = METHOD_NEXT_PERIOD;

		return rc;
	}

	public override string GetMethodName(sbyte methodId)
	{
		switch (methodId)
		{
			case METHOD_NEXT_PERIOD: return "next_period";
			default: return base.GetMethodName(methodId);
		}
	}
	#endregion
	#region Localization
	private static string rsValueNotRead { get { return rm.GetString("ValueNotRead"); } }
    /// <summary>
    /// Looks up resource strings by key through a manager anchored on the DlmsData type.
    /// </summary>
    private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(global::SelmeVia.Protocols.DLMS.DlmsData));
    #endregion
}
