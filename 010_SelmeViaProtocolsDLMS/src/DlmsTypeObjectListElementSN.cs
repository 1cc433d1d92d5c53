/*
 * Represents one entry of a short-name object list: base name, class id, version and logical name,
 * in slots 0 to 3. The order differs from the logical-name entry, where class id comes first.
 * Decoded structures are checked item by item and stored by reference. CreateObject instantiates
 * the DlmsObject type for the class id by reflection, passing the base name and the logical name.
 * DlmsTypeObjectListSN finds entries by their BaseName.
 */
using SelmeVia.Protocols.DLMS;
using System;
using System.Security.Cryptography;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeObjectListElementSN : DlmsTypeStructure
    {
        public DlmsTypeObjectListElementSN()
        {
            values = new DlmsType[4];
        }

        /// <summary>
        /// Parameter order matches slot order, and the values are stored unchecked.
        /// </summary>
        public DlmsTypeObjectListElementSN(DlmsTypeLong baseName, DlmsTypeLongUnsigned classId, DlmsTypeUnsigned version, DlmsTypeOctetString logicalName)
        {
            this.values = new DlmsType[4];

            this.values[0] = baseName;
            this.values[1] = classId;
            this.values[2] = version;
            this.values[3] = logicalName;
        }

        /// <summary>
        /// Needs exactly four items, in the order base name, class id, version, logical name. Each
        /// item is null or of the expected type, or DlmsException names the field that failed.
        /// </summary>
        public DlmsTypeObjectListElementSN(DlmsTypeStructure source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementSN: Source is null.");
            if (source.Count != 4)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementSN: Invalid count in items in Source, expecting 4.");

            values = new DlmsType[4];

            if (source[0] != null && !(source[0] is DlmsTypeLong))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementSN: Invalid type of BaseName in Source.");
            values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementSN: Invalid type of ClassId in Source.");
            values[1] = source[1];

            if (source[2] != null && !(source[2] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementSN: Invalid type of Version in Source.");
            values[2] = source[2];

            if (source[3] != null && !(source[3] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementSN: Invalid type of LogicalName in Source.");
            values[3] = source[3];
        }

        /// <summary>
        /// Labels the entry by its logical name text, or by the base text when no name is set.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                if (this.LogicalName == null)
                    return base.ValueAsString;
                else
                    return this.LogicalName.ValueAsString;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLong BaseName
        {
            get
            {
                return (DlmsTypeLong)values[0];
            }
            set
            {
                values[0] = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLongUnsigned ClassId
        {
            get
            {
                return (DlmsTypeLongUnsigned)values[1];
            }
            set
            {
                values[1] = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned Version
        {
            get
            {
                return (DlmsTypeUnsigned)values[2];
            }
            set
            {
                values[2] = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString LogicalName
        {
            get
            {
                return (DlmsTypeOctetString)values[3];
            }
            set
            {
                values[3] = value;
            }
        }

        /// <summary>
        /// Resolves the runtime type from ClassId and requires a public constructor taking a
        /// DlmsTypeLong and then a DlmsTypeOctetString, in that order. If none exists it throws
        /// DlmsException naming the type. ClassId must be set, as its Value is read directly.
        /// </summary>
        public DlmsObject CreateObject()
        {
            Type objectType = DlmsObject.GetClassType(this.ClassId.Value);

            System.Reflection.ConstructorInfo c = objectType.GetConstructor(new Type[] { typeof(DlmsTypeLong), typeof(DlmsTypeOctetString) });
            if (c == null)
            {
                throw new DlmsException(string.Format(
                        "DlmsTypeObjectListElementSN.CreateObject: Type {0} does not have constructor with parameters DlmsTypeLong, DlmsTypeOctetString.",
                        objectType.Name));
            }

            // Only the base name and logical name reach the new object; Version and ClassId are
            // not passed on. Exceptions from the constructor arrive wrapped in
            // TargetInvocationException.
            return (DlmsObject)c.Invoke(new object[] { this.BaseName, this.LogicalName });
        }
    }
}
