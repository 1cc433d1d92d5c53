/*
 * Models a meter clock object of class 8, version 0, with nine attributes and six methods, and
 * maps between attribute ids, names, typed values and short names. Callers read and write
 * attributes by id through GetAttributeValue and SetAttributeValue, and ids 2 to 9 are handled
 * here while any other id is passed to the DlmsObject base. Short-name addressing derives each
 * attribute's name as BaseName plus eight times one less than the id, and GetAttributeId inverts
 * that. Both directions need BaseName to be set first. A static table, built on first use, gives
 * readable text for clock base values.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Alternative name: Real time clock
    /// ClassId: 8 | Version: 0
    /// </summary>
    public class DlmsClock : DlmsObject
    {
        #region constants

        // attribute ids
        public const sbyte TIME_ATTR_ID = 2;
        /// <summary>
        /// Attribute 3 holds the offset from UTC in minutes and is stored only as a DlmsTypeLong.
        /// </summary>
        public const sbyte TIME_ZONE_ATTR_ID = 3;
        /// <summary>
        /// The attributes with ids 4 (status) and 9 (clock base) have no constants, so the switches
        /// below use the literals 4 and 9 for them.
        /// </summary>
        public const sbyte DST_BEGIN_ATTR_ID = 5;
        public const sbyte DST_END_ATTR_ID = 6;
        public const sbyte DST_DEVIATION_ID = 7;
        /// <summary>
        /// Attribute 8 is stored only as a DlmsTypeBoolean, and null clears it.
        /// </summary>
        public const sbyte DST_ENABLED_ATTR_ID = 8;

        // method ids
        public const sbyte METHOD_ADJUST_TO_QUARTER = 1;
        /// <summary>
        /// The method ids run from 1 to 6 without gaps, and GetMethodIds returns them in that
        /// order.
        /// </summary>
        public const sbyte METHOD_ADJUST_TO_MEASURING_PERIOD = 2;
        public const sbyte METHOD_ADJUST_TO_MINUTE = 3;
        public const sbyte METHOD_ADJUST_TO_PRESET_TIME = 4;
        public const sbyte METHOD_PRESET_ADJUSTING_TIME = 5;
        public const sbyte METHOD_SHIFT_TIME = 6;

        // class id
        public const ushort CLASS_ID = 8;

        #endregion

        #region constructors

        /// <summary>
        /// Time and TimeZone start out null here. The other attribute properties also stay null
        /// until SetAttributeValue or a setter fills them.
        /// </summary>
        public DlmsClock()
            : base()
        {
            this.Time = null;
            this.TimeZone = null;
        }

        /// <summary>
        /// Initializes a new instance of the DlmsClock class with specified parameter
        /// </summary>
        /// <param name="logicalName">Logical name of the object</param>
        public DlmsClock(DlmsTypeOctetString logicalName)
            : base(logicalName)
        {
            this.Time = null;
            this.TimeZone = null;
        }

        /// <summary>
        /// Initializes a new instance of the DlmsClock class with specified parameters
        /// </summary>
        /// <param name="baseName">Base name of the object</param>
        /// <param name="logicalName">Logical name of the object (optional)</param>
        public DlmsClock(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
            this.Time = null;
            this.TimeZone = null;
        }

        /// <summary>
        /// Initializes a new instance of the DlmsClock class with specified parameters
        /// </summary>
        /// <param name="logicalName">Logical name of the object</param>
        /// <param name="time">Current local time</param>
        /// <param name="zone">UTC deviation, in minutes</param>
        public DlmsClock(DlmsTypeOctetString logicalName, DlmsTypeDateTime time, DlmsTypeLong zone)
            : base(logicalName)
        {
            // The arguments are stored as the given references, and either one may be null.
            this.Time = time;
            this.TimeZone = zone;
        }

        #endregion

        #region properties 

        /// <summary>
        /// attribute 2
        /// Gets or sets the current local time
        /// </summary>
        public DlmsTypeDateTime Time
        {
            get;
            set;
        }

        /// <summary>
        /// attribute 3
        /// Gets or sets the UTC deviation, given in minutes
        /// </summary>
        public DlmsTypeLong TimeZone
        {
            get;
            set;
        }

        /// <summary>
        /// attribute 4
        /// Gets the status of the clock. See 
        /// Table 27 – Clock status codes
        /// </summary>
        public DlmsTypeUnsigned Status
        {
            get;
            set;
        }

        /// <summary>
        /// attribute 5
        /// Gets or sets the time of the beginning of the daylight savings period
        /// </summary>
        public DlmsTypeDateTime DaylightSavingsBegin
        {
            get;
            set;
        }

        /// <summary>
        /// attribute 6
        /// Gets or sets the time of the end of the daylight savings period
        /// </summary>
        public DlmsTypeDateTime DaylightSavingsEnd
        {
            get;
            set;
        }

        /// <summary>
        /// attribute 7
        /// Gets or sets the daylight savings deviation, in minutes
        /// </summary>
        public DlmsTypeInteger DaylightSavingsDeviation
        {
            get;
            set;
        }

        /// <summary>
        /// attribute 8
        /// Gets or sets whether the daylight savings period is enabled
        /// </summary>
        public DlmsTypeBoolean DaylightSavingsEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// attribute 9
        /// Gets or sets the clock base.
        /// </summary>
        public DlmsTypeEnum ClockBase
        {
            get;
            set;
        }

        #endregion

        #region class overrides

        public override ushort ClassId
        {
            // The class id is fixed at 8, whatever version or constructor was used.
            get { return CLASS_ID; }
        }

        public override string DisplayDescription
        {
            // Only the time attribute goes into the display text, through the base helper
            // getAttributeDescriptions. Time zone and daylight savings values do not appear in it.
            get { return this.getAttributeDescriptions(new sbyte[] { TIME_ATTR_ID }); }
        }

        public override bool ClassVersionSupported(byte version)
        {
            // Any version other than 0 is reported as unsupported.
            return (version == 0); // version 0 is supported
        }

        public override int LastAttributeId
        {
            // This value matches the highest id handled in the switches below, so iterating ids up
            // to it reaches clock_base.
            get { return 9; } // version 0 has 9 attributes
        }

        #endregion

        #region protected methods

        public override string GetAttributeName(sbyte attributeId)
        {
            // Ids 2 to 9 get their protocol attribute names. Any other id, such as 1, falls
            // through to the base class.
            switch (attributeId)
            {
                case TIME_ATTR_ID: return "time";
                case TIME_ZONE_ATTR_ID: return "time_zone";
                case 4: return "status";
                case DST_BEGIN_ATTR_ID: return "daylight_savings_begin";
                case DST_END_ATTR_ID: return "daylight_savings_end";
                case DST_DEVIATION_ID: return "daylight_savings_deviation";
                case DST_ENABLED_ATTR_ID: return "daylight_savings_enabled";
                case 9: return "clock_base";
                default: return base.GetAttributeName(attributeId);
            }
        }

        public override DlmsType GetAttributeValue(sbyte id)
        {
            // Returns the stored property reference as it is. This is null for any attribute that
            // was never set or was cleared.
            switch (id)
            {
                case TIME_ATTR_ID: return this.Time;
                case TIME_ZONE_ATTR_ID: return this.TimeZone;
                case 4: return this.Status;
                case DST_BEGIN_ATTR_ID: return this.DaylightSavingsBegin;
                case DST_END_ATTR_ID: return this.DaylightSavingsEnd;
                case DST_DEVIATION_ID: return this.DaylightSavingsDeviation;
                case DST_ENABLED_ATTR_ID: return this.DaylightSavingsEnabled;
                case 9: return this.ClockBase;
                default: return base.GetAttributeValue(id);
            }
        }

        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            // Every attribute follows the same pattern: a null value clears the property, an
            // accepted type is stored, and any other type throws DlmsException of kind
            // InvalidDataFormat, naming the runtime class and the rejected type.
            switch (id)
            {
                case TIME_ATTR_ID:
                    // Time accepts either a DlmsTypeDateTime, stored as the same reference, or a
                    // raw DlmsTypeOctetString, wrapped in a new DlmsTypeDateTime. So a value
                    // decoded as plain octets can still be assigned here.
                    if (value == null)
                        this.Time = null;
                    else
                        if (value is DlmsTypeDateTime)
                        this.Time = (DlmsTypeDateTime)value;
                    else
                        if (value is DlmsTypeOctetString)
                        this.Time = new DlmsTypeDateTime((DlmsTypeOctetString)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Time.", this.GetType().Name, value.GetType().Name));
                    break;
                case TIME_ZONE_ATTR_ID:
                    // Unlike Time, TimeZone has no conversion path. A DlmsTypeInteger or any other
                    // numeric type is rejected with an exception.
                    if (value == null)
                        this.TimeZone = null;
                    else
                        if (value is DlmsTypeLong)
                        this.TimeZone = (DlmsTypeLong)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for TimeZone.", this.GetType().Name, value.GetType().Name));
                    break;
                case 4:
                    // The status attribute accepts only DlmsTypeUnsigned.
                    if (value == null)
                        this.Status = null;
                    else
                        if (value is DlmsTypeUnsigned)
                        this.Status = (DlmsTypeUnsigned)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Status.", this.GetType().Name, value.GetType().Name));
                    break;
                case DST_BEGIN_ATTR_ID:
                    // The daylight savings begin attribute takes the same two forms as Time, and
                    // octet strings are converted through the DlmsTypeDateTime constructor.
                    if (value == null)
                        this.DaylightSavingsBegin = null;
                    else
                        if (value is DlmsTypeDateTime)
                        this.DaylightSavingsBegin = (DlmsTypeDateTime)value;
                    else
                        if (value is DlmsTypeOctetString)
                        this.DaylightSavingsBegin = new DlmsTypeDateTime((DlmsTypeOctetString)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for DaylightSavingsBegin.", this.GetType().Name, value.GetType().Name));
                    break;
                case DST_END_ATTR_ID:
                    // The daylight savings end attribute follows the same conversion rules as the
                    // begin attribute.
                    if (value == null)
                        this.DaylightSavingsEnd = null;
                    else
                        if (value is DlmsTypeDateTime)
                        this.DaylightSavingsEnd = (DlmsTypeDateTime)value;
                    else
                        if (value is DlmsTypeOctetString)
                        this.DaylightSavingsEnd = new DlmsTypeDateTime((DlmsTypeOctetString)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for DaylightSavingsEnd.", this.GetType().Name, value.GetType().Name));
                    break;
                case DST_DEVIATION_ID:
                    // The deviation must be a DlmsTypeInteger, which differs from TimeZone's
                    // DlmsTypeLong.
                    if (value == null)
                        this.DaylightSavingsDeviation = null;
                    else
                        if (value is DlmsTypeInteger)
                        this.DaylightSavingsDeviation = (DlmsTypeInteger)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for DaylightSavingsDeviation.", this.GetType().Name, value.GetType().Name));
                    break;
                case DST_ENABLED_ATTR_ID:
                    if (value == null)
                        this.DaylightSavingsEnabled = null;
                    else
                        if (value is DlmsTypeBoolean)
                        this.DaylightSavingsEnabled = (DlmsTypeBoolean)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for DaylightSavingsEnabled.", this.GetType().Name, value.GetType().Name));
                    break;
                case 9:
                    // The clock base must be a DlmsTypeEnum. ClockBaseValues gives the readable
                    // meaning of values 0 to 5.
                    if (value == null)
                        this.ClockBase = null;
                    else
                        if (value is DlmsTypeEnum)
                        this.ClockBase = (DlmsTypeEnum)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ClockBase.", this.GetType().Name, value.GetType().Name));
                    break;
                default:
                    // Ids outside 2 to 9, including 1, are handled by
                    // DlmsObject.SetAttributeValue.
                    base.SetAttributeValue(id, value);
                    break;

            }
        }

        /// <summary>
        /// Gets the short name of the specified attribute using its id.
        /// Uses the object's BaseName.
        /// </summary>
        /// <param name="id">The attribute id; must be greater than 0</param>
        /// <returns>Short name for the attribute; 0 if the attribute id is invalid</returns>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // Short names are derived from BaseName, so this throws before any id is checked, even
            // for ids that would reach the base class.
            if (this.BaseName == null)
                throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", this.GetType().Name));
            switch (id)
            {
                // For example, with a BaseName of 0x1000, id 2 gives 0x1008 and id 9 gives 0x1040.
                // The ushort cast keeps only the low 16 bits, so a BaseName of 0xFFF8 with id 2
                // yields 0x0000.
                case 0x02: // time
                    return new DlmsTypeLong((ushort)(this.BaseName.Value + 0x08));
                case 0x03: // timezone
                    return new DlmsTypeLong((ushort)(this.BaseName.Value + 0x10));
                case 0x04: // status
                    return new DlmsTypeLong((ushort)(this.BaseName.Value + 0x18));
                case 0x05: // dst begin
                    return new DlmsTypeLong((ushort)(this.BaseName.Value + 0x20));
                case 0x06: // dst end
                    return new DlmsTypeLong((ushort)(this.BaseName.Value + 0x28));
                case 0x07: // dst deviation
                    return new DlmsTypeLong((ushort)(this.BaseName.Value + 0x30));
                case 0x08: // dst enabled
                    return new DlmsTypeLong((ushort)(this.BaseName.Value + 0x38));
                case 0x09: // clock base
                    return new DlmsTypeLong((ushort)(this.BaseName.Value + 0x40));
                default:
                    // Ids outside 2 to 9 get their short names from the base class.
                    return base.GetAttributeVariableName(id);
            }
        }

        public override sbyte GetAttributeId(ushort shortName)
        {
            // GetAttributeId needs BaseName for the same reason as GetAttributeVariableName. The
            // message text here names DlmsData rather than this class.
            if (this.BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", this.GetType().Name));
            // For example, a shortName of 0x1018 with a BaseName of 0x1000 gives 0x18, which maps
            // to status (id 4). A shortName below BaseName wraps around in the ushort cast to a
            // large offset, which then falls to the default branch.
            DlmsTypeLong id = new DlmsTypeLong((ushort)(shortName - this.BaseName.Value));

            // Only exact offsets 0x08 to 0x40 in steps of eight map here. Any other offset, such
            // as 0x0C, is resolved by the base class from the original shortName.
            switch (id.Value)
            {
                case 0x08:
                    return 0x02; // time
                case 0x10:
                    return 0x03; // timezone
                case 0x18:
                    return 0x04; // status
                case 0x20:
                    return 0x05; // dst begin
                case 0x28:
                    return 0x06; // dst end
                case 0x30:
                    return 0x07; // dst deviation
                case 0x38:
                    return 0x08; // dst enabled
                case 0x40:
                    return 0x09; // clock base
                default:
                    return base.GetAttributeId(shortName);
            }
        }

        #endregion
        #region methods

        public override sbyte[] GetMethodIds()
        {
            // A new array is built on each call, so callers may change the returned array without
            // affecting later results.
            return new sbyte[] { METHOD_ADJUST_TO_QUARTER, METHOD_ADJUST_TO_MEASURING_PERIOD, METHOD_ADJUST_TO_MINUTE, METHOD_ADJUST_TO_PRESET_TIME, METHOD_PRESET_ADJUSTING_TIME, METHOD_SHIFT_TIME };
        }

        public override string GetMethodName(sbyte methodId)
        {
            // Method ids 1 to 6 get their protocol names, and any other id is passed to the base
            // class.
            switch (methodId)
            {
                case METHOD_ADJUST_TO_QUARTER: return "adjust_to_quarter";
                case METHOD_ADJUST_TO_MEASURING_PERIOD: return "adjust_to_measuring_period";
                case METHOD_ADJUST_TO_MINUTE: return "adjust_to_minute";
                case METHOD_ADJUST_TO_PRESET_TIME: return "adjust_to_preset_time";
                case METHOD_PRESET_ADJUSTING_TIME: return "preset_adjusting_time";
                case METHOD_SHIFT_TIME: return "shift_time";
                default: return base.GetMethodName(methodId);
            }
        }

        #endregion

        #region statics

        /// <summary>
        /// Clock Base Values, attribute 9
        /// </summary>
        /// <remarks>
        ///	Clock Base ClockSource
        ///	0        Not defined
        ///	1        Internal quartz crystal
        ///	2        Mains frequency,50 Hz
        ///	3        Mains frequency,60 Hz
        ///	4        GPS global positioning system
        ///	5        Radio controlled clock
        /// </remarks>
        public static Dictionary<byte, string> ClockBaseValues
        {
            get
            {
                // The dictionary is built on the first read and stored in the static field. Every
                // later read returns that same instance, so an entry added or removed by one
                // caller is seen by all.
                if (clockBaseValues == null)
                    clockBaseValues = new Dictionary<byte, string>()
				{
					{(byte)0, "not defined"},
					{(byte)1, "internal crystal"},
					{(byte)2, "mains frequency 50 Hz"},
					{(byte)3, "mains frequency 60 Hz"},
					{(byte)4, "GPS (global positioning system)"},
					{(byte)5, "radio controlled"},
				};
                return clockBaseValues;
            }
        }

        /// <summary>
        /// The resource manager is keyed on the DlmsData type, so lookups such as ValueNotRead come
        /// from that type's resources.
        /// </summary>
        private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsData));
        private static string rsValueNotRead { get { return rm.GetString("ValueNotRead"); } }
        /// <summary>
        /// This stays null until ClockBaseValues is first read.
        /// </summary>
        private static Dictionary<byte, string> clockBaseValues = null;

        #endregion
    }

}
