/*
 * Types a two-element DLMS structure as one method access entry: an integer method id and an
 * access mode. The validating constructor accepts the mode either as an enum or as a boolean and
 * converts both into DlmsTypeMethodAccessMode. AccessMode therefore reads one type whichever form
 * the source used.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeMethodAccessItem : DlmsTypeStructure
    {
        public DlmsTypeMethodAccessItem() 
        {
            values = new DlmsType[2];
        }

        public DlmsTypeMethodAccessItem(DlmsTypeStructure source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeMethodAccessItem)}: Source is null.");

            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeMethodAccessItem)}: Invalid count in items in Source, expecting 2.");

            // This constructor does not chain to the default one, so the two-slot array is
            // allocated here, after the null and count checks.
            values = new DlmsType[2];
            if (source[0] != null && !(source[0] is DlmsTypeInteger))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeMethodAccessItem)}: Invalid type of MethodId in Source.");

            values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeEnum) && !(source[1] is DlmsTypeBoolean))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeMethodAccessItem)}: Invalid type of AccessMode in Source.");

            // A boolean becomes mode 1 for true and 0 for false. A null slot stays null, which
            // makes ValueAsString fall back to the generic structure text.
            if(source[1] is DlmsTypeEnum)
                values[1] = new DlmsTypeMethodAccessMode((DlmsTypeEnum)source[1]);
            else if (source[1] is DlmsTypeBoolean)
                values[1] = new DlmsTypeMethodAccessMode((DlmsTypeBoolean)source[1]);
            else
                values[1] = source[1];
        }

        public override string ValueAsString
        {
            get
            {
                if (MethodId == null || AccessMode == null)
                    return base.ValueAsString;

                // Example: method id 1 with an enum mode shows the id text, a dash, and the
                // description from GetAccessModeDescription.
                return MethodId.ValueAsString + " - " + AccessMode.ValueAsString;
            }
        }
       
        /// <summary>
        /// Gets the method identifier.
        /// </summary>
        /// <value>
        /// The method identifier.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeInteger MethodId { get => (DlmsTypeInteger)values[0]; set => values[0] = value; }

        /// <summary>
        /// Gets the access mode.
        /// </summary>
        /// <value>
        /// The access mode.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeMethodAccessMode AccessMode { get => (DlmsTypeMethodAccessMode)values[1]; set => values[1] = value; }
    }
}
