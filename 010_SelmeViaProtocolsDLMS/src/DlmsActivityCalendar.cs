/*
 * Models a COSEM activity calendar object (class 20) as nine typed attribute slots with ids 2 to
 * 10. They form an active set, a passive set and an activation time. Generic callers reach the
 * slots by id through GetAttributeValue and SetAttributeValue, which turn plain arrays and octet
 * strings into the typed wrappers. Short-name addressing maps each id to BaseName plus eight times
 * (id minus one), and GetAttributeId maps back. Ids this class does not know go to DlmsObject, and
 * its one method, activate passive calendar, is listed and named here.
 */
using System;
using System.Linq;

#pragma warning disable CA1416

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Represents IC 20:Activity calendar
    /// </summary>
    public class DlmsActivityCalendar : DlmsObject
    {
        /// <summary>
        /// Attribute ids 2 to 10, in the order the short-name offsets use: id n maps to offset (n -
        /// 1) * 8. These values must stay in step with the cases in GetAttributeVariableName and
        /// GetAttributeId.
        /// </summary>
        public const sbyte CALENDAR_NAME_ACTIVE_ATTR_ID = 2;
        public const sbyte SEASON_PROFILE_ACTIVE_ATTR_ID = 3;
        public const sbyte WEEK_PROFILE_ACTIVE_ATTR_ID = 4;
        public const sbyte DAY_PROFILE_ACTIVE_ATTR_ID = 5;
        public const sbyte CALENDAR_NAME_PASSIVE_ATTR_ID = 6;
        public const sbyte SEASON_PROFILE_PASSIVE_ATTR_ID = 7;
        public const sbyte WEEK_PROFILE_PASSIVE_ATTR_ID = 8;
        public const sbyte DAY_PROFILE_PASSIVE_ATTR_ID = 9;
        /// <summary>
        /// Despite the suffix, this is an attribute id, 10, for the activation time; the action
        /// that performs activation is method id 1 in METHOD_ACTIVATE_PASSIVE.
        /// </summary>
        public const sbyte ACTIVATE_PASSIVE_CALENDAR_ATTR_ID = 10;
        
        /// <summary>
        /// Returned by ClassId and used as the class number of this object.
        /// </summary>
        public const ushort CLASS_ID = 20;

        /// <summary>
        /// Backing fields for attributes 2 to 10. Null stands for no value: SetAttributeValue
        /// stores null when given null, and DisplayDescription skips a null name.
        /// </summary>
        private DlmsTypeOctetString _CalendarNameActive;
        private DlmsTypeSeasonArray _SeasonProfileActive;
        private DlmsTypeWeekProfileArray _WeekProfileTableActive;
        private DlmsTypeDayProfileArray _DayProfileTableActive;
        private DlmsTypeOctetString _CalendarNamePassive;
        private DlmsTypeSeasonArray _SeasonProfilePassive;
        private DlmsTypeWeekProfileArray _WeekProfileTablePassive;
        private DlmsTypeDayProfileArray _DayProfileTablePassive;
        private DlmsTypeDateTime _ActivatePassiveCalendarTime;


        /// <summary>
        /// Create instance of DlmsActivityCalendar.
        /// </summary>
        public DlmsActivityCalendar() : base()
        {
            _CalendarNameActive = null;
        }

       

        /// <summary>
        /// Create instance of DlmsActivityCalendar.
        /// </summary>
        /// <param name="logicalName">LN of activity calendar.</param>
        public DlmsActivityCalendar(DlmsTypeOctetString logicalName)
            : base(logicalName)
        {
            _CalendarNameActive = null;
        }

       
        /// <summary>
        /// Create instance of DlmsActivityCalendar.
        /// </summary>
        /// <param name="baseName">SN name refferenced to IC.</param>
        /// <param name="logicalName">LN of activity calendar.</param>
        public DlmsActivityCalendar(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
            _CalendarNameActive = null;
        }


        /// <summary>
        /// Value of Class Id for IC.
        /// </summary>
        public override ushort ClassId
        {
            get { return CLASS_ID; }
        }

        /// <summary>
        /// Name of active calendar (attribute#2).
        /// </summary>
        public DlmsTypeOctetString CalendarNameActive
        {
            get
            {
                return this._CalendarNameActive;
            }
            // Setters store the given reference as is, with no type check. Conversion of general
            // types into the typed wrappers happens only in SetAttributeValue.
            set
            {
                this._CalendarNameActive = value;
            }
        }

        /// <summary>
        /// Active season profile (attribute#3).
        /// </summary>
        public DlmsTypeSeasonArray SeasonProfileActive
        {
            get
            {
                return this._SeasonProfileActive;
            }
            set
            {
                this._SeasonProfileActive = value;
            }
        }

        /// <summary>
        /// Active week profile table (attribute#4).
        /// </summary>
        public DlmsTypeWeekProfileArray WeekProfileTableActive
        {
            get
            {
                return this._WeekProfileTableActive;
            }
            set
            {
                this._WeekProfileTableActive = value;
            }
        }

        /// <summary>
        /// Active day profile table (attribute#5).
        /// </summary>
        public DlmsTypeDayProfileArray DayProfileTableActive
        {
            get
            {
                return this._DayProfileTableActive;
            }
            set
            {
                this._DayProfileTableActive = value;
            }
        }
        
        /// <summary>
        /// Name of passive calendar.(attribute#6)
        /// </summary>
        public DlmsTypeOctetString CalendarNamePassive
        {
            get
            {
                return this._CalendarNamePassive;
            }
            // Kept apart from the active name, so writing the passive calendar never touches the
            // active one.
            set
            {
                this._CalendarNamePassive = value;
            }
        }

        /// <summary>
        /// Passive season profile. (attribute#7)
        /// </summary>
        public DlmsTypeSeasonArray SeasonProfilePassive
        {
            get
            {
                return this._SeasonProfilePassive;
            }
            set
            {
                this._SeasonProfilePassive = value;
            }
        }

        /// <summary>
        /// Passive week profile table.
        /// </summary>
        public DlmsTypeWeekProfileArray WeekProfileTablePassive
        {
            get
            {
                return this._WeekProfileTablePassive;
            }
            set
            {
                this._WeekProfileTablePassive = value;
            }
        }

        /// <summary>
        /// Passive day profile table. (attribute#9)
        /// </summary>
        public DlmsTypeDayProfileArray DayProfileTablePassive
        {
            get
            {
                return _DayProfileTablePassive;
            }
            set
            {
                _DayProfileTablePassive = value;
            }
        }


        /// <summary>
        /// Time of passive calenar activaaation. (attribute#10)
        /// </summary>
        public DlmsTypeDateTime ActivatePassiveCalendarTime
        {
            get
            {
                return _ActivatePassiveCalendarTime;
            }
            set
            {
                _ActivatePassiveCalendarTime = value;
            }
        }


        /// <summary>
        /// Override display description for ActivityCalenar.
        /// </summary>
        public override string DisplayDescription
        {
            get
            {
                bool empty = true;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // Only the two calendar names appear in the description; profiles and activation
                // time are left out. Each name is read through GetAttributeValue, so a subclass
                // that overrides that method also changes what is shown here.
                DlmsType dt = GetAttributeValue(CALENDAR_NAME_ACTIVE_ATTR_ID);
                if (dt != null)
                {
                    empty = false;
                    // The cast holds as long as id 2 and id 6 yield the DlmsTypeOctetString-typed
                    // properties; the name is wrapped as DlmsTypeVisibleString before formatting.
                    sb.AppendFormat("{0}: {1}", GetAttributeName(CALENDAR_NAME_ACTIVE_ATTR_ID),
                        new DlmsTypeVisibleString((DlmsTypeOctetString)dt));
                    sb.Append(", ");
                }
                dt = GetAttributeValue(CALENDAR_NAME_PASSIVE_ATTR_ID);
                if (dt != null)
                {
                    empty = false;
                    sb.AppendFormat("{0}: {1}", GetAttributeName(CALENDAR_NAME_PASSIVE_ATTR_ID),
                        new DlmsTypeVisibleString((DlmsTypeOctetString)dt));
                    sb.Append(", ");
                }
                // Returns null rather than an empty string when both names are null. Otherwise the
                // trailing ", " separator is cut off, so with both names set the text reads
                // "calendar_name_active: A, calendar_name_passive: B".
                if (empty) return null;
                if (sb.Length > 0) sb.Length -= 2;
                return sb.ToString();
            }
        }

        /// <summary>
        /// Only class version 0 is accepted; every other version returns false.
        /// </summary>
        public override bool ClassVersionSupported(byte version)
        {
            if (version == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Return ID of last attribute.
        /// This id is used to determine count of attributes for invoke.
        /// </summary>
        public override int LastAttributeId
        {
            // Returns 10, the activation time id, which is the highest id this class serves.
            get { return ACTIVATE_PASSIVE_CALENDAR_ATTR_ID; }
        }

        /// <summary>
        /// Return human readable name of attribut by id.
        /// </summary>
        /// <param name="attributeId">Id of attribute.</param>
        /// <returns></returns>
        public override string GetAttributeName(sbyte attributeId)
        {
            // Names for ids 2 to 10; any other id, including 1, is resolved by DlmsObject.
            switch (attributeId)
            {
                case CALENDAR_NAME_ACTIVE_ATTR_ID:
                    return "calendar_name_active";
                case SEASON_PROFILE_ACTIVE_ATTR_ID:
                    return "season_profile_active";
                case WEEK_PROFILE_ACTIVE_ATTR_ID:
                    return "week_profile_table_active";
                case DAY_PROFILE_ACTIVE_ATTR_ID:
                    return "day_profile_table_active";
                case CALENDAR_NAME_PASSIVE_ATTR_ID:
                    return "calendar_name_passive";
                case SEASON_PROFILE_PASSIVE_ATTR_ID:
                    return "season_profile_passive";
                case WEEK_PROFILE_PASSIVE_ATTR_ID:
                    return "week_profile_table_passive";
                case DAY_PROFILE_PASSIVE_ATTR_ID:
                    return "day_profile_table_passive";
                case ACTIVATE_PASSIVE_CALENDAR_ATTR_ID:
                    return "activate_passive_calendar_time";
                default:
                    return base.GetAttributeName(attributeId);
            }
        }

        /// <summary>
        /// Method gets attribute value.
        /// </summary>
        /// <param name="id">Id of attribute. This is index of attribute in IC+1.</param>
        /// <returns>Attribute values.</returns>
        public override DlmsType GetAttributeValue(sbyte id)
        {
            // Returns the current backing value, which can be null when nothing was set. Ids
            // outside 2 to 10 go to the base class.
            switch (id)
            {
                case CALENDAR_NAME_ACTIVE_ATTR_ID:
                    return CalendarNameActive;

                case SEASON_PROFILE_ACTIVE_ATTR_ID:
                    return SeasonProfileActive;

                case WEEK_PROFILE_ACTIVE_ATTR_ID:
                    return WeekProfileTableActive;

                case DAY_PROFILE_ACTIVE_ATTR_ID:
                    return DayProfileTableActive;

                case CALENDAR_NAME_PASSIVE_ATTR_ID:
                    return CalendarNamePassive;

                case SEASON_PROFILE_PASSIVE_ATTR_ID:
                    return SeasonProfilePassive;

                case WEEK_PROFILE_PASSIVE_ATTR_ID:
                    return WeekProfileTablePassive;

                case DAY_PROFILE_PASSIVE_ATTR_ID:
                    return DayProfileTablePassive;

                case ACTIVATE_PASSIVE_CALENDAR_ATTR_ID:
                    return ActivatePassiveCalendarTime;

                default:
                    return base.GetAttributeValue(id);
            }
        }

        /// <summary>
        /// Method sets attribute value.
        /// </summary>
        /// <param name="id">Id of attribute.</param>
        /// <param name="value">Attribute value.</param>
        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            // Every case follows one rule: null clears the slot, and the exact typed wrapper is
            // stored as given. Where a more general shape is accepted, it is converted into the
            // wrapper. Anything else throws DlmsException of kind InvalidDataFormat, naming the
            // rejected type.
            switch (id)
            {
                case CALENDAR_NAME_ACTIVE_ATTR_ID:
                    // Calendar names have no conversion case: only a DlmsTypeOctetString or null
                    // is accepted, and any other type throws.
                    if (value == null)
                        CalendarNameActive = null;
                    else if (value is DlmsTypeOctetString)
                        CalendarNameActive = (DlmsTypeOctetString)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                            String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for CalendarNameActive.", GetType().Name,
                                value.GetType().Name));
                    break;

                case SEASON_PROFILE_ACTIVE_ATTR_ID:
                    // Accepts the typed season array or a plain DlmsTypeArray, which is wrapped
                    // with the DlmsTypeSeasonArray constructor. The typed class is tested first,
                    // so a value that is already typed is stored without being wrapped again.
                    if (value == null)
                        SeasonProfileActive = null;
                    else if (value is DlmsTypeSeasonArray)
                        SeasonProfileActive = (DlmsTypeSeasonArray)value;
                    else if (value is DlmsTypeArray)
                        SeasonProfileActive = new DlmsTypeSeasonArray((DlmsTypeArray)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for SeasonProfileActive.", GetType().Name, value.GetType().Name));
                    break;

                case WEEK_PROFILE_ACTIVE_ATTR_ID:
                    // Same rule as the season profile, using DlmsTypeWeekProfileArray for a plain
                    // array.
                    if (value == null)
                        WeekProfileTableActive = null;
                    else if (value is DlmsTypeWeekProfileArray)
                        WeekProfileTableActive = (DlmsTypeWeekProfileArray)value;
                    else if (value is DlmsTypeArray)
                        WeekProfileTableActive = new DlmsTypeWeekProfileArray((DlmsTypeArray)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for WeekProfileTableActive.", GetType().Name, value.GetType().Name));
                    break;

                case DAY_PROFILE_ACTIVE_ATTR_ID:
                    // Same rule again, wrapping a plain array in DlmsTypeDayProfileArray.
                    if (value == null)
                        DayProfileTableActive = null;
                    else if (value is DlmsTypeDayProfileArray)
                        DayProfileTableActive = (DlmsTypeDayProfileArray)value;
                    else if (value is DlmsTypeArray)
                        DayProfileTableActive = new DlmsTypeDayProfileArray((DlmsTypeArray)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for DayProfileTableActive.", GetType().Name, value.GetType().Name));
                    break;
                    
                // The passive cases mirror the active ones id for id, each writing only its own
                // passive slot.
                case CALENDAR_NAME_PASSIVE_ATTR_ID:
                    if (value == null)
                        CalendarNamePassive = null;
                    else if (value is DlmsTypeOctetString)
                        CalendarNamePassive = (DlmsTypeOctetString)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for CalendarNamePassive.", GetType().Name, value.GetType().Name));
                    break;

                case SEASON_PROFILE_PASSIVE_ATTR_ID:
                    if (value == null)
                        SeasonProfilePassive = null;
                    else if (value is DlmsTypeSeasonArray)
                        SeasonProfilePassive = (DlmsTypeSeasonArray)value;
                    else if (value is DlmsTypeArray)
                        SeasonProfilePassive = new DlmsTypeSeasonArray((DlmsTypeArray)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for SeasonProfilePassive.", GetType().Name, value.GetType().Name));
                    break;

                case WEEK_PROFILE_PASSIVE_ATTR_ID:
                    if (value == null)
                        WeekProfileTablePassive = null;
                    else if (value is DlmsTypeWeekProfileArray)
                        WeekProfileTablePassive = (DlmsTypeWeekProfileArray)value;
                    else if (value is DlmsTypeArray)
                        WeekProfileTablePassive = new DlmsTypeWeekProfileArray((DlmsTypeArray)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for WeekProfileTablePassive.", GetType().Name, value.GetType().Name));
                    break;

                case DAY_PROFILE_PASSIVE_ATTR_ID:
                    if (value == null)
                        DayProfileTablePassive = null;
                    else if (value is DlmsTypeDayProfileArray)
                        DayProfileTablePassive = (DlmsTypeDayProfileArray)value;
                    else if (value is DlmsTypeArray)
                        DayProfileTablePassive = new DlmsTypeDayProfileArray((DlmsTypeArray)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for DayProfileTablePassive.", GetType().Name, value.GetType().Name));
                    break;

                case ACTIVATE_PASSIVE_CALENDAR_ATTR_ID:
                    // The activation time accepts a DlmsTypeDateTime or a raw DlmsTypeOctetString,
                    // which is converted through the DlmsTypeDateTime constructor.
                    if (value == null)
                        ActivatePassiveCalendarTime = null;
                    else if (value is DlmsTypeDateTime)
                        ActivatePassiveCalendarTime = (DlmsTypeDateTime)value;
                    else if (value is DlmsTypeOctetString)
                        ActivatePassiveCalendarTime = new DlmsTypeDateTime((DlmsTypeOctetString)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ActivatePassiveCalendarTime.", GetType().Name, value.GetType().Name));
                    break;

                default:
                    // Ids outside 2 to 10 are passed to DlmsObject with the same id and value.
                    base.SetAttributeValue(id, value);
                    break;
            }

        }

        /// <summary>
        /// Return variable name of attribute by attribute id.
        /// </summary>
        /// <param name="id">Id of attribute (1..n).</param>
        /// <returns>Variable name of obiect attribute.</returns>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // Short-name addressing is relative to BaseName, so the method throws when it is
            // missing rather than returning a name.
            if (BaseName == null)
                throw new DlmsException(String.Format("{0}.GetAttributeVariableName: BaseName is null.", this.GetType().Name));

            //0.1.20.n.0 	variable 	1.20.0.53.0, ... , 1.23.0.53.0..
            //ln = (baseName || 0.1.20.n.0) + (attrId - 1) X 8; BCD coded decimal number, X= 0 … 9
            switch (id)
            {
                // Each attribute sits at BaseName + (id - 1) * 8; for BaseName 64000 and id 4 this
                // gives 64000 + 24 = 64024. The sum is cast to ushort, so it wraps past 65535:
                // BaseName 65530 with id 2 gives 65538, stored as 2.
                case CALENDAR_NAME_ACTIVE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 8));

                case SEASON_PROFILE_ACTIVE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 16));

                case WEEK_PROFILE_ACTIVE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 24));

                case DAY_PROFILE_ACTIVE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 32));

                case CALENDAR_NAME_PASSIVE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 40));

                case SEASON_PROFILE_PASSIVE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 48));

                case WEEK_PROFILE_PASSIVE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 56));

                case DAY_PROFILE_PASSIVE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 64));

                case ACTIVATE_PASSIVE_CALENDAR_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 72));

                default:
                    // Ids outside 2 to 10 are resolved by DlmsObject.
                    return base.GetAttributeVariableName(id);
            }
        }

        /// <summary>
        /// Return attribute id by attribute variable name.
        /// </summary>
        /// <param name="shortName">Variable name of attribute.</param>
        /// <returns>Id of attribute.</returns>
        public override sbyte GetAttributeId(ushort shortName)
        {
            // Same precondition as GetAttributeVariableName, because the offset is measured from
            // BaseName.
            if (BaseName == null)
                throw new DlmsException(String.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

            //0.1.20.n.0 	variable 	1.20.0.53.0, ... , 1.23.0.53.0..
            //ln = (baseName || 0.1.20.n.0) + (attrId - 1) X 8; BCD coded decimal number, X= 0 … 9
            DlmsTypeLong n = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
            // shortName - BaseName is computed as an int and cast to ushort, which undoes the wrap
            // in GetAttributeVariableName. For example, 2 - 65530 = -65528 becomes 8 (id 2), and
            // 64024 - 64000 = 24 gives id 4. A short name below BaseName without a wrap turns into
            // a large value that falls to the default.
            switch (n.Value)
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
                case 64:
                    return 9;
                // 72 = (10 - 1) * 8, the largest offset, which belongs to the activation time.
                case 72:
                    return 10;
                // Offsets that are not one of the listed multiples of eight, such as 0, are
                // resolved by DlmsObject.
                default:
                    return base.GetAttributeId(shortName);

            }

        }

        public override sbyte[] GetMethodIds()
        {
            // Lists a single method id, 1, so callers that enumerate this object's methods see one
            // action.
            return [METHOD_ACTIVATE_PASSIVE];
        }

        /// <summary>
        /// Gets human readable name of method.
        /// </summary>
        /// <param name="methodId">Id of method.</param>
        /// <returns>Test name of method.</returns>
        public override string GetMethodName(sbyte methodId)
        {
            // Id 1 is named here; every other id falls through to DlmsObject.
            switch (methodId)
            {
                case METHOD_ACTIVATE_PASSIVE:
                    return "activate_passive_calendar";
            }
            return base.GetMethodName(methodId);
        }

        /// <summary>
        /// Method id used by GetMethodIds and GetMethodName; being a constant, it can be declared
        /// after those uses.
        /// </summary>
        public const sbyte METHOD_ACTIVATE_PASSIVE = 1;
    }
}
