/*
 * Checks that a structure has exactly two items and that each is an octet string or null, and
 * keeps them as a window's start and end. The parameterless constructor builds a window from two
 * empty octet strings.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Two-element structure marking the start and end of a communication window as octet strings
    /// (date-times).
    /// </summary>
    public class DlmsTypeWindowElement : DlmsTypeStructure
    {
        public DlmsTypeWindowElement() :
            this(new DlmsTypeStructure(new DlmsType[] { new DlmsTypeOctetString(), new DlmsTypeOctetString() }))
        {
        }

        /// <summary>
        /// The base receives the source's items before any check runs, so the checks below only
        /// accept or reject; unlike the send destination structure, nothing is converted.
        /// </summary>
        public DlmsTypeWindowElement(DlmsTypeStructure source) : base(source?.ValueAsArray)
        {
            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeWindowElement)}: Invalid count in items in Source, expecting 2.");

            if (source[0] != null && !(source[0] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeWindowElement)}: Invalid type of StartTime in Source.");

            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeWindowElement)}: Invalid type of EndTime in Source.");
        }
    }
}
