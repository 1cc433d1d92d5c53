/*
 * Wraps a two-item DLMS structure that pairs an attribute id with its access mode, checks the item
 * types of a decoded structure and exposes them as typed properties. The source constructor keeps
 * the integer id as given. It rebuilds the enum item as a DlmsTypeAttributeAccessMode, so its text
 * comes from the access-mode descriptions. Both properties read and write the same two-slot values
 * array.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeAttributeAccessItem : DlmsTypeStructure
    {
        public DlmsTypeAttributeAccessItem()
        {
            values = new DlmsType[2];
        }
        public DlmsTypeAttributeAccessItem(DlmsTypeStructure source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAttributeAccessItem)}: Source is null.");

            // Only a minimum is enforced: a structure with three or more items passes, and the
            // extra items are dropped.
            if (source.Count < 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAttributeAccessItem)}: Invalid count in items in Source, expecting at least 2.");

            values = new DlmsType[2];
            // A null item is accepted and stored as null; only a non-null item of the wrong type
            // throws.
            if (source[0] != null && !(source[0] is DlmsTypeInteger))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAttributeAccessItem)}: Invalid type of AttributeId in Source.");
            values[0] = source[0];
            if (source[1] != null && !(source[1] is DlmsTypeEnum))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAttributeAccessItem)}: Invalid type of AccessMode in Source.");
            // Only the numeric value is carried over into the new access-mode object, so code 3
            // here later reads as the ReadAndWrite text.
            values[1] = source[1] == null ? null : new DlmsTypeAttributeAccessMode((DlmsTypeEnum)source[1]);
        }

        public override string ValueAsString
        {
            get
            {
                // Falls back to the generic structure text while either item is null, since the id
                // - mode form needs both.
                if (AttributeId == null || AccessMode == null)
                    return base.ValueAsString;

                return AttributeId.ValueAsString + " - " + AccessMode.ValueAsString;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeInteger AttributeId
        {
            get { return (DlmsTypeInteger)values[0]; }
            set { values[0] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeAttributeAccessMode AccessMode
        {
            get { return (DlmsTypeAttributeAccessMode)values[1]; }
            set { values[1] = value; }
        }
    }
}
