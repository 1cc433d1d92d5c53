/*
 * Wraps a generic seven-element DLMS structure as a typed view with one named property per slot.
 * Both constructors end in the validating one. It hands the source's element array to the base
 * structure, then checks the count and the runtime type of each slot. Slot 2 must be
 * long-unsigned, every other slot unsigned, and null slots are accepted. The properties read and
 * write the base values array by fixed index, so property order matches element order.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeContextNameStructure : DlmsTypeStructure
    {
        /// <summary>
        /// Builds a structure of seven null slots. It passes validation because every type check
        /// skips null slots, and each property stays null until it is set.
        /// </summary>
        public DlmsTypeContextNameStructure() : this(new DlmsTypeStructure(new DlmsType[7]))
        {
        }

        public DlmsTypeContextNameStructure(DlmsTypeStructure source) : base(source?.ValueAsArray)
        {
            // Any other element count is rejected, so the fixed indexes 0 to 6 used by the
            // properties below are in range for the array given to the base.
            if (source.Count != 7)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeContextNameStructure)}: Invalid count in items in Source, expecting 7.");

            if (source[0] != null && !(source[0] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeContextNameStructure)}: Invalid type in Source.");

            if (source[1] != null && !(source[1] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeContextNameStructure)}: Invalid type in Source.");

            // Slot 2 is the only slot checked against DlmsTypeLongUnsigned, so a structure holding
            // an unsigned value here is rejected.
            if (source[2] != null && !(source[2] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeContextNameStructure)}: Invalid type in Source.");

            if (source[3] != null && !(source[3] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeContextNameStructure)}: Invalid type in Source.");

            if (source[4] != null && !(source[4] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeContextNameStructure)}: Invalid type in Source.");

            if (source[5] != null && !(source[5] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeContextNameStructure)}: Invalid type in Source.");

            if (source[6] != null && !(source[6] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeContextNameStructure)}: Invalid type in Source.");
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned JointIsoCtt { get => (DlmsTypeUnsigned)values[0]; set => values[0] = value; }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned Country { get => (DlmsTypeUnsigned)values[1]; set => values[1] = value; }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLongUnsigned CountryName { get => (DlmsTypeLongUnsigned)values[2]; set => values[2] = value; }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned IdentifiedOrganization
        { get => (DlmsTypeUnsigned)values[3]; set => values[3] = value; }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned DlmsUa { get => (DlmsTypeUnsigned)values[4]; set => values[4] = value; }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned ApplicationContext { get => (DlmsTypeUnsigned)values[5]; set => values[5] = value; }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned ContextId { get => (DlmsTypeUnsigned)values[6]; set => values[6] = value; }
    }
}
