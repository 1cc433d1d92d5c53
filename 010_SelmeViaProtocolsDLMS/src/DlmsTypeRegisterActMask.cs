/*
 * Holds a register activation mask: a mask name and a list of unsigned indexes, in slots 0 and 1.
 * The converting constructor checks the two items and rebuilds the index list as a
 * DlmsTypeUnsignedArray so that IndexList can cast it. ValueAsString combines both parts for
 * display.
 */
using SelmeVia.Protocols.DLMS;
using System;
using System.Collections.Generic;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeRegisterActMask : DlmsTypeStructure
    {
        public DlmsTypeRegisterActMask()
        {
            values = new DlmsType[2];
        }

        /// <summary>
        /// Exactly two items. The name is kept by reference, while the array item is wrapped and
        /// reaches the DlmsTypeUnsignedArray constructor even when it is null.
        /// </summary>
        public DlmsTypeRegisterActMask(DlmsTypeStructure source)
            : this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeRegisterActMask: Source is null.");

            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeRegisterActMask: Invalid count in items in Source, expecting 2.");

            if (source[0] != null && !(source[0] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeRegisterActMask: Invalid type of mask_name in Source.");
            values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeArray))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeRegisterActMask: Invalid type of index_list in Source.");
            values[1] = new DlmsTypeUnsignedArray((DlmsTypeArray)source[1]);
        }

        /// <summary>
        /// Shows the name and the index list only when both are set, and otherwise falls back to
        /// the base object's ToString text.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                if (MaskName == null || IndexList == null)
                    return base.ToString();
                else
                    return "Mask Name: " + MaskName.ValueAsString + ", " +
                           "Index List: " + IndexList.ToString();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString MaskName
        {
            get
            {
                return (DlmsTypeOctetString)values[0];
            }
            set
            {
                values[0] = value;
            }
        }

        /// <summary>
        /// Slot 1. The converting constructor always stores a DlmsTypeUnsignedArray here, so the
        /// cast succeeds for decoded instances.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsignedArray IndexList
        {
            get
            {
                return (DlmsTypeUnsignedArray)values[1];
            }
            set
            {
                values[1] = value;
            }
        }
    }
}
