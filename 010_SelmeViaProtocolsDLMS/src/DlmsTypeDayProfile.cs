/*
 * Types a two-element DLMS structure as a day profile: an unsigned day identifier and an array of
 * actions. The validating constructor keeps the identifier as given. It converts the raw array
 * into a DlmsTypeDayProfileActionArray, which in turn converts each element into a
 * DlmsTypeDayProfileAction, so one call checks a whole nested schedule.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeDayProfile : DlmsTypeStructure
    {
        public DlmsTypeDayProfile()
        {
            values = new DlmsType[2];
        }

        public DlmsTypeDayProfile(DlmsTypeStructure source):this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeDayProfile)}: Source is null.");

            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeDayProfile)}: Invalid count in items in Source, expecting 2.");

            if (source[0] != null && !(source[0] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeDayProfile)}: Invalid type of start_time in Source.");

            values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeArray))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeDayProfile)}: Invalid type of script_logical_name in Source.");

            // The schedule is rebuilt, not kept as given. A null slot 1 passes the type check
            // above but is then rejected by the action-array constructor with a DlmsException.
            values[1] = new DlmsTypeDayProfileActionArray((DlmsTypeArray)source[1]);
        }

        public override string ValueAsString
        {
            get
            {
                // Falls back to the generic structure text while either part is missing.
                if (DayId == null || DaySchedule == null)
                    return base.ValueAsString;

                return "Day ID: " + DayId.ValueAsString + ", Schedule: " + DaySchedule.ValueAsString;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned DayId { get => (DlmsTypeUnsigned)values[0]; set => values[0] = value; }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeDayProfileActionArray DaySchedule { get => (DlmsTypeDayProfileActionArray)values[1]; set => values[1] = value; }
    }
}
