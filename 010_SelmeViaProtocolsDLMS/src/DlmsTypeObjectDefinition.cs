/*
 * Wraps a four-item DLMS structure that names one attribute of one object: class id, logical name,
 * a signed attribute index and a data index, held in slots 0 to 3 of the inherited values array.
 * An instance can be built from typed parts, from raw numbers, from an existing DlmsObject, or by
 * checking a decoded generic structure. Every one of these paths ends in setValues, which
 * allocates a fresh array. The typed properties read and write those slots by casting. Equals and
 * GetHashCode compare the four values rather than references.
 */
using SelmeVia.Protocols.DLMS;
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeObjectDefinition : DlmsTypeStructure
    {
        public DlmsTypeObjectDefinition()
        { }

        /// <summary>
        /// Stores the given parts as they are, with no checks, so any of them may be null.
        /// </summary>
        public DlmsTypeObjectDefinition(DlmsTypeLongUnsigned classId, DlmsTypeOctetString logicalName, DlmsTypeInteger attributteIndex, DlmsTypeLongUnsigned dataIndex)
        {
            setValues(classId, logicalName, attributteIndex, dataIndex);
        }

        /// <summary>
        /// Wraps the raw numbers in their DLMS types and takes the logical name as given.
        /// </summary>
        public DlmsTypeObjectDefinition(UInt16 classId, DlmsTypeOctetString logicalName, SByte attributteIndex, UInt16 dataIndex)
            : this(new DlmsTypeLongUnsigned(classId), logicalName, new DlmsTypeInteger(attributteIndex), new DlmsTypeLongUnsigned(dataIndex))
        {
        }

        /// <summary>
        /// Takes the class id and logical name from an existing object, so dlmsObject must not be
        /// null, because its members are read before the body runs.
        /// </summary>
        public DlmsTypeObjectDefinition(DlmsObject dlmsObject, SByte attributeIndex, UInt16 dataIndex)
            : this(dlmsObject.ClassId, dlmsObject.LogicalName, attributeIndex, dataIndex)
        {
        }

        /// <summary>
        /// Converts a decoded generic structure. Items beyond the fourth are ignored and a null
        /// item is kept as null. An item of the wrong type throws DlmsException with
        /// InvalidDataFormat before anything is stored.
        /// </summary>
        public DlmsTypeObjectDefinition(DlmsTypeStructure source)
            : this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectDefinition: Source is null.");
            if (source.Count < 4)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectDefinition: Invalid count in items in Source, expecting at least 4.");

            if (source[0] != null && !(source[0] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectDefinition: Invalid type of ClassId in Source.");

            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectDefinition: Invalid type of Version in Source.");

            if (source[2] != null && !(source[2] is DlmsTypeInteger))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectDefinition: Invalid type of Version in Source.");

            if (source[3] != null && !(source[3] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectDefinition: Invalid type of Version in Source.");

            // Each cast succeeds because the checks above let through only null or the expected
            // type.
            this.setValues((DlmsTypeLongUnsigned)source[0],
                           (DlmsTypeOctetString)source[1],
                           (DlmsTypeInteger)source[2],
                           (DlmsTypeLongUnsigned)source[3]);
        }

        /// <summary>
        /// Replaces the whole values array rather than filling an existing one, so it works even
        /// when no array was allocated yet.
        /// </summary>
        private void setValues(DlmsTypeLongUnsigned classId, DlmsTypeOctetString logicalName, DlmsTypeInteger attributteIndex, DlmsTypeLongUnsigned dataIndex)
        {
            values = new DlmsType[4];
            this.values[0] = classId;
            this.values[1] = logicalName;
            this.values[2] = attributteIndex;
            this.values[3] = dataIndex;
        }

        /// <summary>
        /// Gives a readable form only when all four parts are set and otherwise falls back to the
        /// base structure text. The class name comes from DlmsObject.GetClassName for the numeric
        /// class id, the logical name follows in parentheses in OBIS notation, and the attribute
        /// and data indexes come last as labelled pairs.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                if (this.ClassId == null ||
                   this.LogicalName == null ||
                   this.AttributteIndex == null ||
                   this.DataIndex == null)
                    return base.ValueAsString;
                else
                    return DlmsObject.GetClassName(this.ClassId.Value) + "(" + this.LogicalName.ValueObis + "), " +
                           "Attribute index" + ": " + this.AttributteIndex.ToString() + ", " +
                           "Data index" + ": " + this.DataIndex.ToString();
            }
        }

        /// <summary>
        /// Slot 0. The getter casts, so it yields null for an empty slot and throws
        /// InvalidCastException if the slot holds another type.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLongUnsigned ClassId
        {
            get
            {
                return (DlmsTypeLongUnsigned)values[0];
            }
            set
            {
                this.values[0] = value;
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
                this.values[1] = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeInteger AttributteIndex
        {
            get
            {
                return (DlmsTypeInteger)values[2];
            }
            set
            {
                this.values[2] = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLongUnsigned DataIndex
        {
            get
            {
                return (DlmsTypeLongUnsigned)values[3];
            }
            set
            {
                this.values[3] = value;
            }
        }

        /// <summary>
        /// Value equality over all four parts, with the logical name compared by its dot-divided
        /// text rather than by reference. Both sides need all four parts set, since each part's
        /// Value is read without a null check.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DlmsTypeObjectDefinition objToCompare = obj as DlmsTypeObjectDefinition;

            if (objToCompare == null)
            {
                return false;
            }

            return this.ClassId.Value == objToCompare.ClassId.Value &&
                   this.LogicalName.ValueDotDivided == objToCompare.LogicalName.ValueDotDivided &&
                   this.AttributteIndex.Value == objToCompare.AttributteIndex.Value &&
                   this.DataIndex.Value == objToCompare.DataIndex.Value;
        }

        /// <summary>
        /// XORs the hashes of exactly the values that Equals compares, so definitions that compare
        /// equal also hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ClassId.Value.GetHashCode() ^
                this.LogicalName.ValueDotDivided.GetHashCode() ^
                this.AttributteIndex.Value.GetHashCode() ^
                this.DataIndex.Value.GetHashCode();
        }
    }
}
