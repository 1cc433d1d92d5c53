/*
 * Holds a script reference: a logical name and a long-unsigned selector, in slots 0 and 1. Objects
 * are built empty, from parts, or by checking a decoded two-item structure. ValueAsString shows
 * the name in OBIS notation followed by the selector.
 */
using SelmeVia.Protocols.DLMS;
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeScript : DlmsTypeStructure
    {
        public DlmsTypeScript()
        {
            this.values = new DlmsType[2];
        }

        /// <summary>
        /// Chains to the empty constructor so that the two-slot array exists before the parts are
        /// written.
        /// </summary>
        public DlmsTypeScript(DlmsTypeOctetString scriptLogicalName, DlmsTypeLongUnsigned scriptSelector)
            : this()
        {
            this.values[0] = scriptLogicalName;
            this.values[1] = scriptSelector;
        }

        /// <summary>
        /// Exactly two items, each null or of the expected type: octet string first, then long
        /// unsigned. Items are kept by reference.
        /// </summary>
        public DlmsTypeScript(DlmsTypeStructure source)
            : this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeScript: Source is null.");
            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeScript: Invalid count in items in Source, expecting 2.");

            if (source[0] != null && !(source[0] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeScript: Invalid type of ClassId in Source.");
            this.values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeScript: Invalid type of Version in Source.");
            this.values[1] = source[1];
        }

        /// <summary>
        /// Returns null rather than base text when either part is missing. Otherwise it returns the
        /// OBIS text of the name, then " - ", then the selector's text.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                if (LogicalName == null || Selector == null)
                    return null;
                else
                    return LogicalName.ValueObis + " - " + Selector.ValueAsString;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString LogicalName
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

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLongUnsigned Selector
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
    }
}
