/*
 * Holds a two-item structure of class id and logical name: an object reference without attribute
 * or data index. It either starts empty with both slots allocated or is built by checking a
 * decoded generic structure. The typed properties read and write slots 0 and 1.
 */
using SelmeVia.Protocols.DLMS;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeObjectDefinitionShort : DlmsTypeStructure
    {
        /// <summary>
        /// Allocates both slots up front, so the properties and the converting constructor can
        /// write into them directly.
        /// </summary>
        public DlmsTypeObjectDefinitionShort()
        {
            values = new DlmsTypeSimple[2];
        }

        /// <summary>
        /// Requires exactly two items, unlike DlmsTypeObjectDefinition, which accepts four or more.
        /// Null items are copied as null and each item is stored by reference.
        /// </summary>
        public DlmsTypeObjectDefinitionShort(DlmsTypeStructure source)
            : this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeObjectDefinitionShort: Source is null.");

            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeObjectDefinitionShort: Invalid count in items in Source, expecting 2.");

            if (source[0] != null && !(source[0] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeObjectDefinitionShort: Invalid type of class_id in Source.");
            values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeObjectDefinitionShort: Invalid type of logical_name in Source.");
            values[1] = source[1];
        }

        /// <summary>
        /// Shows the class id value and the logical name's ToString text only when both are set,
        /// and otherwise uses the base structure text.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                if (ClassId == null || LogicalName == null)
                    return base.ValueAsString;
                else
                    return "Class ID: " + ClassId.ValueAsString + ", " +
                           "Logical Name: " + LogicalName.ToString();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLongUnsigned ClassId
        {
            get
            {
                return (DlmsTypeLongUnsigned)values[0];
            }
            set
            {
                values[0] = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString LogicalName
        {
            get
            {
                return (DlmsTypeOctetString)values[1];
            }
            set
            {
                values[1] = value;
            }
        }
    }
}
