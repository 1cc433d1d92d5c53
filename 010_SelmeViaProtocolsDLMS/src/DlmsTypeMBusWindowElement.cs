/*
 * Types a two-element DLMS structure as a window with a start and an end time, both kept as raw
 * octet strings. The validating constructor passes the source's element array to the base, then
 * checks the count and the element types. GetStartTime and GetEndTime decode the stored bytes into
 * DlmsTypeDateTime values on request.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeMBusWindowElement : DlmsTypeStructure
    {
        /// <summary>
        /// The default instance holds two empty octet strings instead of nulls and passes the
        /// checks of the validating constructor it calls.
        /// </summary>
        public DlmsTypeMBusWindowElement() :
            this(new DlmsTypeStructure(new DlmsType[] { new DlmsTypeOctetString(), new DlmsTypeOctetString() }))
        {
        }

        public DlmsTypeMBusWindowElement(DlmsTypeStructure source) : base(source?.ValueAsArray)
        {
            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeMBusWindowElement)}: Invalid count in items in Source, expecting 2.");

            if (source[0] != null && !(source[0] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeMBusWindowElement)}: Invalid type of StartTime in Source.");

            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeMBusWindowElement)}: Invalid type of EndTime in Source.");
        }

        public override string ValueAsString
        {
            get
            {
                // Generic text is returned while either time is missing.
                if (StartTime == null || EndTime == null)
                    return base.ValueAsString;

                return "Start Time: " + StartTime?.ToString() + ", End Time: " + EndTime?.ToString();
            }
        }

        /// <summary>
        /// Gets the start time.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString StartTime { get => (DlmsTypeOctetString)values[0]; set => values[0] = value; }

        /// <summary>
        /// Gets the end time.
        /// </summary>
        /// <value>
        /// The end time.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString EndTime { get => (DlmsTypeOctetString)values[1]; set => values[1] = value; }

        /// <summary>
        /// Gets the start time.
        /// </summary>
        public DlmsTypeDateTime GetStartTime()
        {
             // Returns null without decoding when the slot or its raw bytes are missing. Otherwise
             // each call builds a new DlmsTypeDateTime, so edits to it do not reach the stored
             // octet string.
             if (StartTime == null || StartTime.ValueAsRawData == null)
                 return null;
             
             return new DlmsTypeDateTime(StartTime.ValueAsRawData);
        }

        /// <summary>
        /// Gets the end time.
        /// </summary>
        public DlmsTypeDateTime GetEndTime()
        {
            if (EndTime == null || EndTime.ValueAsRawData == null)
                return null;

            return new DlmsTypeDateTime(EndTime.ValueAsRawData);
        }
    }
}
