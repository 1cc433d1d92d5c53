/*
 * Describes one script action as a five-item DLMS structure: service id enum, long-unsigned class
 * id, octet-string logical name, integer index and a parameter. The default constructor feeds a
 * template of default items through the validating constructor, and each property reads or writes
 * its fixed slot in the inherited values array.
 */
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeActionSpecification : DlmsTypeStructure
    {
        public DlmsTypeActionSpecification()
            : this(new DlmsTypeStructure(new DlmsType[] {
                new DlmsTypeEnum(),
                new DlmsTypeLongUnsigned(),
                new DlmsTypeOctetString(),
                new DlmsTypeInteger(),
                new DlmsTypeOctetString()
                }))
        {
        }

        public DlmsTypeActionSpecification(DlmsTypeStructure? source)
            : base(source?.ValueAsArray)
        {
            // Exactly five items are required, matching the property slots 0 to 4.
            if (5 != source.Count)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"DlmsTypeActionSpecification: Invalid count in items in Source, expecting 5.");

            if (null != source[0] && source[0] is not DlmsTypeEnum)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"DlmsTypeActionSpecification: Invalid type in Source.");

            if (null != source[1] && source[1] is not DlmsTypeLongUnsigned)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"DlmsTypeActionSpecification: Invalid type in Source.");

            if (null != source[2] && source[2] is not DlmsTypeOctetString)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"DlmsTypeActionSpecification: Invalid type in Source.");

            // Slot 4 is never type-checked, so the Parameter property is typed as the base
            // DlmsType and may hold any item; the default template puts an octet string there.
            if (null != source[3] && source[3] is not DlmsTypeInteger)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"DlmsTypeActionSpecification: Invalid type in Source.");
        }

        /// <summary>
        /// Returns a fixed label rather than describing the action's contents.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                return "DLMS script action";
            }
        }


        /// <summary>
        /// XmlIgnore keeps the XML serializer from emitting these typed views, which share storage
        /// with the values slots.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeEnum ServiceId
        {
            get { return (DlmsTypeEnum)values[0]; }
            set { values[0] = value; }
        }

        [XmlIgnore]
        public DlmsTypeLongUnsigned ClassId
        {
            get { return (DlmsTypeLongUnsigned)values[1]; }
            set { values[1] = value; }
        }

        [XmlIgnore]
        public DlmsTypeOctetString LogicalName
        {
            get { return (DlmsTypeOctetString)values[2]; }
            set { values[2] = value; }
        }

        [XmlIgnore]
        public DlmsTypeInteger Index
        {
            get { return (DlmsTypeInteger)values[3]; }
            set { values[3] = value; }
        }

        [XmlIgnore]
        public DlmsType Parameter
        {
            get { return values[4]; }
            set { values[4] = value; }
        }
    }
}
