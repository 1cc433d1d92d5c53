/*
 * Types a three-element DLMS structure as an emergency profile: a long-unsigned profile id, an
 * activation date-time held as an octet string, and a double-long-unsigned duration. The
 * validating constructor checks the type of each slot and keeps the source objects. The activation
 * date-time is stored in raw form and converted on each access.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeEmergencyProfile : DlmsTypeStructure
    {
        public DlmsTypeEmergencyProfile() 
        {
            values = new DlmsType[3];
        }

        public DlmsTypeEmergencyProfile(DlmsTypeStructure source):this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeValueDefinition)}: Source is null.");

            if (source.Count != 3)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, 
                    $"{nameof(DlmsTypeValueDefinition)}: Invalid count in items in Source, expecting 3.");
            
            if (source[0] != null && !(source[0] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeValueDefinition)}: Invalid type of ClassId in Source.");

            values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeValueDefinition)}: Invalid type of Version in Source.");

            // Slot 1 stays an octet string; the ActivationDateTime property produces the date-time
            // view.
            values[1] = source[1];

            if (source[2] != null && !(source[2] is DlmsTypeDoubleLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeValueDefinition)}: Invalid type of ClassId in Source.");

            values[2] = source[2];
        }

        public override string ValueAsString
        {
            get
            {
                // Falls back to generic text while the activation time or the duration is missing.
                if (ActivationDateTime == null || EmergencyDuration == null)
                    return base.ToString();

                return "Profile ID: " + this.ProfileId.ToString() 
                    + ", Actiovation time: " + ActivationDateTime.ToString() + ", Duration: " + EmergencyDuration.ToString();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLongUnsigned ProfileId { get => (DlmsTypeLongUnsigned)values[0]; set => values[0] = value; }

        /// <summary>
        /// Each read builds a new DlmsTypeDateTime from the stored octet string, so changing the
        /// returned object does not change the structure. Assign the property to store a new value.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeDateTime ActivationDateTime { get => new (((DlmsTypeOctetString)values[1])); 
            // Keeps only the raw bytes of the given date-time, wrapped in a new octet string.
            set => values[1] = new DlmsTypeOctetString(value.ValueAsRawData); }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeDoubleLongUnsigned EmergencyDuration { get => (DlmsTypeDoubleLongUnsigned)values[2]; set => values[2] = value; }
    }
}
