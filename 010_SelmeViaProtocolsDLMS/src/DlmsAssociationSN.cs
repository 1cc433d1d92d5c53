/*
 * Models the DLMS short-name association, class 12, accepting versions 0 to 2, with two
 * attributes: object_list (2) and access_rights_list (3). Both are stored in typed fields and read
 * or written by id through GetAttributeValue and SetAttributeValue, which wraps a generic array
 * into the specific list type. Any other id is delegated to the DlmsObject base.
 * GetAttributeVariableName and GetAttributeId convert between attribute ids and short names
 * relative to BaseName, and both need BaseName to be set.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// This is the short-name association, class 12. It holds the object list and the access rights
    /// list, and both are addressed by base name plus 8 per attribute id after the first.
    /// </summary>
    public class DlmsAssociationSN : DlmsObject
    {
        public const sbyte OBJECT_LIST_ATTR_ID = 2;
        public const sbyte ACCESS_RIGHTS_LIST_ATTR_ID = 3;
        /// <summary>
        /// Identifikátor triedy
        /// </summary>
        public const ushort CLASS_ID = 12;

        /// <summary>
        /// Backing fields for the two attributes. Both stay null until set, and DisplayDescription
        /// checks the object list for null.
        /// </summary>
        private DlmsTypeObjectListSN _ObjectList;
        private DlmsTypeAccessRightListSN _AccessRightsList;

        /// <summary>
        /// Only the object list is cleared explicitly; the access rights list keeps its default of
        /// null. The other constructors do the same.
        /// </summary>
        public DlmsAssociationSN()
        {
            this._ObjectList = null;
        }
        public DlmsAssociationSN(DlmsTypeOctetString logicalName) :
            base(logicalName)
        {
            this._ObjectList = null;
        }
        /// <summary>
        /// Constructor for pure short-name use, where only the base name is known. The short-name
        /// conversions below depend on that base name.
        /// </summary>
        public DlmsAssociationSN(DlmsTypeLong baseName) :
            base(baseName)
        {
            this._ObjectList = null;
        }
        public DlmsAssociationSN(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) :
            base(baseName, logicalName)
        {
            this._ObjectList = null;
        }

        public override ushort ClassId
        {
            get { return CLASS_ID; }
        }

        /// <summary>
        /// Vráti len stručnú informáciu o tomto DLMS objekte (napr. pre ladiace účely).
        /// </summary>
        public override string DisplayDescription
        {
            get
            {
                // Reports the number of entries, for example "Objects: 3", or an empty string
                // while no list is present.
                if (ObjectList == null)
                    return "";
                else
                    return "Objects: " + ObjectList.Count.ToString();
            }
        }

        public DlmsTypeObjectListSN ObjectList
        {
            get { return _ObjectList; }
            set { _ObjectList = value; }
        }
        public DlmsTypeAccessRightListSN AccessRightsList
        {
            get { return _AccessRightsList; }
            set { _AccessRightsList = value; }
        }

        /// <summary>
        /// Versions 0, 1 and 2 are accepted; any other number, including 3, is rejected.
        /// </summary>
        public override bool ClassVersionSupported(byte version)
        {
            switch (version)
            {
                case 2:
                case 1:
                case 0:
                    return true;
                default:
                    return false;
            }
        }

        public override int LastAttributeId
        {
            get
            {
                return ACCESS_RIGHTS_LIST_ATTR_ID;
            }
        }

        public override string GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case OBJECT_LIST_ATTR_ID:
                    return "object_list";
                case ACCESS_RIGHTS_LIST_ATTR_ID:
                    return "access_rights_list";
            }
            return base.GetAttributeName(attributeId);
        }

        public override DlmsType GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case OBJECT_LIST_ATTR_ID:
                    return ObjectList;
                case ACCESS_RIGHTS_LIST_ATTR_ID:
                    return AccessRightsList;
            }
            return base.GetAttributeValue(id);
        }

        /// <summary>
        /// Null clears the attribute, the specific list type is stored as is, and a generic
        /// DlmsTypeArray is wrapped. Any other type throws a DlmsException of kind
        /// InvalidDataFormat.
        /// </summary>
        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            switch (id)
            {
                case OBJECT_LIST_ATTR_ID:
                    if (value == null)
                        ObjectList = null;
                    else if (value is DlmsTypeObjectListSN)
                        ObjectList = (DlmsTypeObjectListSN)value;
                    else if (value is DlmsTypeArray)
                        ObjectList = new DlmsTypeObjectListSN((DlmsTypeArray)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsTypeObjectListSN.SetAttributeValue: Invalid value type ({0}) for ObjectList.", value.GetType().Name));
                    break;
                case ACCESS_RIGHTS_LIST_ATTR_ID:
                    if (value == null)
                        AccessRightsList = null;
                    else if (value is DlmsTypeAccessRightListSN)
                        AccessRightsList = (DlmsTypeAccessRightListSN)value;
                    else if (value is DlmsTypeArray)
                        AccessRightsList = new DlmsTypeAccessRightListSN((DlmsTypeArray)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsTypeObjectListSN.SetAttributeValue: Invalid value type ({0}) for AccessRightsList.", value.GetType().Name));
                    break;
                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // Short-name conversion needs a base address, so a missing BaseName raises an error
            // instead of falling back to a default.
            if (BaseName == null)
                throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", GetType().Name));
            switch (id)
            {
                case OBJECT_LIST_ATTR_ID:
                    // For example, a base name of 0xFA00 gives 0xFA08 for object_list and 0xFA10
                    // for access_rights_list.
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * (OBJECT_LIST_ATTR_ID - 1))));
                case ACCESS_RIGHTS_LIST_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * (ACCESS_RIGHTS_LIST_ATTR_ID - 1))));
            }
            return base.GetAttributeVariableName(id);
        }

        /// <summary>
        /// Reverse of GetAttributeVariableName: the offset from BaseName selects the attribute.
        /// With BaseName 0xFA00, short name 0xFA10 gives offset 16 and therefore attribute 3.
        /// Unmatched offsets go to the base.
        /// </summary>
        public override sbyte GetAttributeId(UInt16 shortName)
        {
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));
            // The difference is cast to UInt16 before it is compared with the multiples of 8
            // below.
            DlmsTypeLong ln = new DlmsTypeLong((UInt16)(shortName - BaseName.Value));

            switch (ln.Value)
            {
                case 8 * (OBJECT_LIST_ATTR_ID - 1):
                    return OBJECT_LIST_ATTR_ID;
                case 8 * (ACCESS_RIGHTS_LIST_ATTR_ID - 1):
                    return ACCESS_RIGHTS_LIST_ATTR_ID;
                case 8 * 3:
                    return 4;
            }

            return base.GetAttributeId(shortName);
        }
    }
}
