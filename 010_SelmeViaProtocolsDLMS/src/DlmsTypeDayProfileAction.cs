/*
 * Types a three-element DLMS structure as one scheduled action: a start time, the logical name of
 * a script, and a script selector. The validating constructor accepts the start time either as a
 * DlmsTypeTime or as a raw octet string, which it converts. Later code can therefore rely on
 * StartTime being a DlmsTypeTime.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeDayProfileAction : DlmsTypeStructure
    {
        public DlmsTypeDayProfileAction()
        {
            // The slot array is typed DlmsTypeSimple, so storing an element of another kind in it
            // throws ArrayTypeMismatchException at run time.
            values = new DlmsTypeSimple[3];
        }

        public DlmsTypeDayProfileAction(DlmsTypeStructure source):this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeDayProfileAction)}: Source is null.");

            if (source.Count != 3)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, 
                    $"{nameof(DlmsTypeDayProfileAction)}: Invalid count in items in Source, expecting 3.");

            if (source[0] != null && !(source[0] is DlmsTypeTime ) && !(source[0] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeDayProfileAction)}: Invalid type of start_time in Source.");

            // Octet strings are turned into a DlmsTypeTime here. This is the only converted slot;
            // the other two keep the source objects.
            if (source[0] is DlmsTypeTime)
                values[0] = source[0];
            else
                values[0] = new DlmsTypeTime((DlmsTypeOctetString)source[0]);

            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeDayProfileAction)}: Invalid type of script_logical_name in Source.");

            values[1] = source[1];

            if (source[2] != null && !(source[2] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeDayProfileAction)}: Invalid type of script_selector in Source.");

            values[2] = source[2];
        }

        public override string ValueAsString
        {
            get
            {
                // The formatted text is built only when all three slots are set; otherwise the
                // generic structure text is returned.
                if (StartTime == null || ScriptLogicalName == null || ScriptSelector == null)
                    return base.ValueAsString;

                return "Start: " + StartTime.ToString() + ", Script LN: " + ScriptLogicalName.ValueDotDivided + ", Script selector: " + ScriptSelector.ValueAsString;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeTime StartTime { get => (DlmsTypeTime)values[0]; set => values[0] = value; }
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString ScriptLogicalName { get => (DlmsTypeOctetString)values[1]; set => values[1] = value; }
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLongUnsigned ScriptSelector { get => (DlmsTypeLongUnsigned)values[2]; set => values[2] = value; }
    }
}
