/*
 * Models a disconnect control object (class id 70, version 0 only) with three attributes:
 * output_state (2, boolean), control_state (3, enum) and control_mode (4, enum). The name, value,
 * set and short-name methods switch on the same ids and defer every other id to DlmsObject. Short
 * names are BaseName plus id times four, so BaseName must be set before either short-name method
 * is called. The object exposes remote_disconnect and remote_reconnect as methods, and static
 * helpers turn the mode and state enums into display text.
 */
using SelmeVia.Protocols.DLMS;
using System.Text;

namespace SelmeVia.Protocols.DLMS;

public class DlmsDisconnectControl : DlmsObject
{
	/// <summary>
	/// control mode atribute id
	/// </summary>
	public const sbyte CONTROL_MODE_ATTR_ID = 4;
	/// <summary>
	/// control_state has no named constant; the literal 3 stands for it in every switch below.
	/// </summary>
	public const sbyte OUTPUT_STATE_ATTR_ID = 2;
	public const ushort CLASS_ID = 70;

	public const sbyte METHOD_REMOTE_DISCONNECT = 1;
	public const sbyte METHOD_REMOTE_RECONNECT = 2;

    #region Init
    public DlmsDisconnectControl()
    {
    }

	public DlmsDisconnectControl(DlmsTypeOctetString logicalName)
		: base(logicalName)
	{
	}

	public DlmsDisconnectControl(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
		: base(baseName, logicalName)
	{
	}

    /// <summary>
    /// Sets only the output state; control state and control mode stay null until they are set.
    /// </summary>
    public DlmsDisconnectControl(DlmsTypeOctetString logicalName, DlmsTypeBoolean outputState)
		: base(logicalName)
	{
        OutputState = outputState;
    }
    #endregion
    #region Atributes

    /// <summary>
    /// output state
    /// </summary>
    public DlmsTypeBoolean OutputState { get; set; }

	/// <summary>
	/// Control state
	/// </summary>
	public DlmsTypeEnum ControlState { get; set; }

	/// <summary>
	/// Control mode
	/// </summary>
	public DlmsTypeEnum ControlMode { get; set; }
    #endregion

    public override ushort ClassId => CLASS_ID;


    /// <summary>
    /// The summary text covers the output state alone, not control state or mode.
    /// </summary>
    public override string DisplayDescription
    {
        get
        {
			return getAttributeDescriptions(new sbyte[] { OUTPUT_STATE_ATTR_ID });
        }
    }

    public override bool ClassVersionSupported(byte version)
    {
        return version == 0;
    }

    public override int LastAttributeId => 4;

    #region Implementation of abstract methods
	public override string GetAttributeName(sbyte attributeId)
	{
		switch (attributeId)
		{
			case OUTPUT_STATE_ATTR_ID: return "output_state";
			case 3: return "control_state";
			case CONTROL_MODE_ATTR_ID: return "control_mode";
			default: return base.GetAttributeName(attributeId);
		}
	}

	public override DlmsType GetAttributeValue(sbyte id)
    {
        switch (id)
        {
            case OUTPUT_STATE_ATTR_ID: return OutputState;
            case 3: return ControlState;
            case CONTROL_MODE_ATTR_ID: return ControlMode;
            default: return base.GetAttributeValue(id);
        }
    }

    /// <summary>
    /// Null clears an attribute, and a value of the wrong DlmsType raises InvalidDataFormat.
    /// output_state only takes DlmsTypeBoolean, and both enum attributes only take DlmsTypeEnum.
    /// </summary>
    public override void SetAttributeValue(sbyte id, DlmsType value)
    {
        switch (id)
        {
            case OUTPUT_STATE_ATTR_ID:
				if(value == null)
					OutputState = null;
				else if(value is DlmsTypeBoolean)
					OutputState = (DlmsTypeBoolean)value;
				else
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for OutputState.",
                        GetType().Name, value.GetType().Name));
				break;
            case 3:
                if (value == null)
                    ControlState = null;
                else if (value is DlmsTypeEnum)
                    ControlState = (DlmsTypeEnum)value;
                else
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ControlState.",
                        GetType().Name, value.GetType().Name));
                break;
            case CONTROL_MODE_ATTR_ID:
                if (value == null)
                    ControlMode = null;
                else if (value is DlmsTypeEnum)
                    ControlMode = (DlmsTypeEnum)value;
                else
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ControlMode.",
                        GetType().Name, value.GetType().Name));
                break;
            default: base.SetAttributeValue(id, value); break;
        }
    }

    /// <summary>
    /// For example, BaseName 512 gives output_state 520, control_state 524 and control_mode 528.
    /// Sums above 65535 wrap because of the ushort cast.
    /// </summary>
    public override DlmsTypeLong GetAttributeVariableName(sbyte id)
    {
        if (BaseName == null)
            throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", GetType().Name));

        switch (id)
        {
            case OUTPUT_STATE_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + OUTPUT_STATE_ATTR_ID * 4));
            case 3: return new DlmsTypeLong((ushort)(BaseName.Value + 3 * 4));
            case CONTROL_MODE_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + CONTROL_MODE_ATTR_ID * 4));
            default: return base.GetAttributeVariableName(id);
        }
    }
	/// <summary>
	/// Reverses the mapping: shortName 524 with BaseName 512 leaves 12, which is control_state (3).
	/// Offsets other than 8, 12 or 16 go to the base class.
	/// </summary>
	public override sbyte GetAttributeId(ushort shortName)
	{
		if (BaseName == null)
			throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

		DlmsTypeLong ln = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
		switch (ln.Value)
		{
			case OUTPUT_STATE_ATTR_ID * 4: return OUTPUT_STATE_ATTR_ID;
			case 3 * 4: return 3;
			case CONTROL_MODE_ATTR_ID * 4: return CONTROL_MODE_ATTR_ID;
			default: return base.GetAttributeId(shortName);
		}
	}

	/// <summary>
	/// Returns a fixed two-entry list without consulting the base class.
	/// </summary>
	public override sbyte[] GetMethodIds()
	{
		return new sbyte[] { METHOD_REMOTE_DISCONNECT, METHOD_REMOTE_RECONNECT };
	}

	public override string GetMethodName(sbyte methodId)
	{
		switch (methodId)
		{
			case METHOD_REMOTE_DISCONNECT: return "remote_disconnect";
			case METHOD_REMOTE_RECONNECT: return "remote_reconnect";
			default: return base.GetMethodName(methodId);
		}
	}
    #endregion

    private static string rsValueNotRead { get { return rm.GetString("ValueNotRead"); } }
    private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsData));

	#region ControlMode
	/// <summary>
	/// Modes 0 to 8 map to "Mode n". A byte outside the enum falls to Enum.ToString, which yields
	/// the number itself, so (ControlModeType)9 gives "9".
	/// </summary>
	public static string GetControlModeDescription(ControlModeType mode)
	{
		switch (mode)
		{
			case ControlModeType.Mode0: return "Mode 0";
			case ControlModeType.Mode1: return "Mode 1";
			case ControlModeType.Mode2: return "Mode 2";
			case ControlModeType.Mode3: return "Mode 3";
			case ControlModeType.Mode4: return "Mode 4";
			case ControlModeType.Mode5: return "Mode 5";
			case ControlModeType.Mode6: return "Mode 6";
			case ControlModeType.Mode7: return "Mode 7";
			case ControlModeType.Mode8: return "Mode 8";
			default: return mode.ToString();
		}
	}

	/// <summary>
	/// States 0 to 2 get readable text. An undefined value such as 5 is returned as "5".
	/// </summary>
	public static string GetControlStateDescription(ControlStateType mode)
	{
		switch (mode)
		{
			case ControlStateType.Disconnected: return "Disconnected";
			case ControlStateType.Connected: return "Connected";
			case ControlStateType.ReadyForReconnection: return "Ready for reconnection";
			default: return mode.ToString();
		}
	}
	/// <summary>
	/// The enum is byte-backed, so a raw byte casts straight to it; it defines nine modes, 0
	/// through 8.
	/// </summary>
	public enum ControlModeType : byte
	{
		Mode0 = 0,
		Mode1 = 1,
		Mode2 = 2,
		Mode3 = 3,
		Mode4 = 4,
		Mode5 = 5,
		Mode6 = 6,
		Mode7 = 7,
		Mode8 = 8
	}

	public enum ControlStateType : byte
	{
		Disconnected = 0,
		Connected = 1,
		ReadyForReconnection = 2
	}

	#endregion
}
