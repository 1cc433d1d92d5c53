/*
 * Represents one entry of a logical-name object list: class id, version, logical name and access
 * rights, in slots 0 to 3. Decoded structures are checked item by item, and the access-rights item
 * is rebuilt as a DlmsTypeAccessRightLN. CreateObject uses the class id to pick the matching
 * DlmsObject type and instantiates it by reflection, passing the logical name.
 */
using SelmeVia.Protocols.DLMS;
using System;
using System.Security.Cryptography;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeObjectListElementLN : DlmsTypeStructure
    {
        public DlmsTypeObjectListElementLN()
        {
            values = new DlmsType[4];
        }

        /// <summary>
        /// Stores the parts unchecked, so nulls are allowed.
        /// </summary>
        public DlmsTypeObjectListElementLN(DlmsTypeLongUnsigned classId, DlmsTypeUnsigned version, DlmsTypeOctetString logicalName, DlmsTypeAccessRightLN accessRights)
        {
            this.values = new DlmsType[4];

            this.values[0] = classId;
            this.values[1] = version;
            this.values[2] = logicalName;
            this.values[3] = accessRights;
        }

        /// <summary>
        /// Needs exactly four items, each type-checked before it is stored. Items 0 to 2 are kept
        /// by reference. Item 3 is wrapped as DlmsTypeAccessRightLN and reaches that constructor
        /// even when it is null.
        /// </summary>
        public DlmsTypeObjectListElementLN(DlmsTypeStructure source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementLN: Source is null.");
            if (source.Count != 4)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementLN: Invalid count in items in Source, expecting 4.");

            values = new DlmsType[4];

            if (source[0] != null && !(source[0] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementLN: Invalid type of ClassId in Source.");
            values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementLN: Invalid type of Version in Source.");
            values[1] = source[1];

            if (source[2] != null && !(source[2] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementLN: Invalid type of LogicalName in Source.");
            values[2] = source[2];

            if (source[3] != null && !(source[3] is DlmsTypeStructure))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListElementLN: Invalid type of AccessRights in Source.");
            values[3] = new DlmsTypeAccessRightLN((DlmsTypeStructure)source[3]);
        }

        /// <summary>
        /// Uses the logical name's own text as the label, falling back to the base text when no
        /// name is set.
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
        public DlmsTypeUnsigned Version
        {
            get
            {
                return (DlmsTypeUnsigned)values[1];
            }
            set
            {
                values[1] = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString LogicalName
        {
            get
            {
                return (DlmsTypeOctetString)values[2];
            }
            set
            {
                values[2] = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeAccessRightLN AccessRights
        {
            get
            {
                return (DlmsTypeAccessRightLN)values[3];
            }
            set
            {
                values[3] = value;
            }
        }

        /// <summary>
        /// Looks up the runtime type for ClassId through DlmsObject.GetClassType, then the public
        /// constructor that takes a single DlmsTypeOctetString. ClassId must be set, since its
        /// Value is read directly. A type without that constructor throws DlmsException naming the
        /// type.
        /// </summary>
        public DlmsObject CreateObject()
        {
            Type objectType = DlmsObject.GetClassType(this.ClassId.Value);

            System.Reflection.ConstructorInfo c = objectType.GetConstructor(new Type[] { typeof(DlmsTypeOctetString) });
            if (c == null)
            {
                throw new DlmsException(string.Format(
                        "DlmsTypeObjectListElementLN.CreateObject: Type {0} does not have constructor with parameter DlmsTypeOctetString.",
                        objectType.Name));
            }

            // The new object receives this entry's LogicalName instance itself. An exception
            // thrown inside the constructor arrives wrapped in TargetInvocationException, as
            // ConstructorInfo.Invoke does.
            return (DlmsObject)c.Invoke(new object[] { this.LogicalName });
        }
    }
}
