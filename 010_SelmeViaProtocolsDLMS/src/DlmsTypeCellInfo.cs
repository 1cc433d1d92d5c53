/*
 * Parses a DLMS cell-information structure in either a four-item or a seven-item form into one
 * seven-slot layout. The constructor reads cell id, location id, signal quality and ber from both
 * forms, and mcc, mnc and channel number only from the seven-item form. Cell id is always held as
 * a double-long-unsigned, so the shorter form's long-unsigned id is widened on the way in.
 * ValueAsString prints only cell id, location id and signal quality.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeCellInfo : DlmsTypeStructure
    {
        public DlmsTypeCellInfo()
        {
            // Seven slots are allocated even for the four-item form, so the indices behind the
            // typed properties never change.
            values = new DlmsTypeSimple[7];
        }
        public DlmsTypeCellInfo(DlmsTypeStructure source)
            : this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCellInfo)}: Source is null.");

            // Only these two counts are accepted; five or six items throw.
            if (source.Count != 4 && source.Count != 7)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCellInfo)}: Invalid count in items in Source, expecting 4 or 7.");

            // is5News is true for the seven-item form and decides both the cell id type and
            // whether items 4 to 6 are read.
            bool is5News = source.Count == 7;

            if (is5News)
            {
                if (source[0] != null && !(source[0] is DlmsTypeDoubleLongUnsigned))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCellInfo)}: Invalid type of cell_ID in Source.");
                CellId = source[0] as DlmsTypeDoubleLongUnsigned;
            }
            else
            {
                if (source[0] != null && !(source[0] is DlmsTypeLongUnsigned))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCellInfo)}: Invalid type of cell_ID in Source.");
                // The 16-bit id is widened to a uint, so a four-item cell id of 1234 is stored as
                // a DlmsTypeDoubleLongUnsigned of 1234.
                CellId = new DlmsTypeDoubleLongUnsigned((uint)(source[0] as DlmsTypeLongUnsigned).Value);
            }

            // Items 1 to 3 have the same types in both forms; each may be null, which leaves its
            // property null.
            if (source[1] != null && !(source[1] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCellInfo)}: Invalid type of location_ID in Source.");
            LocationId = source[1] as DlmsTypeLongUnsigned;

            if (source[2] != null && !(source[2] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCellInfo)}: Invalid type of signal_quality in Source.");
            SignalQuality = source[2] as DlmsTypeUnsigned;

            if (source[3] != null && !(source[3] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCellInfo)}: Invalid type of ber in Source.");
            Ber = source[3] as DlmsTypeUnsigned;

            // In the four-item form Mcc, Mnc and ChannelNumber stay null.
            if (is5News)
            {
                if (source[4] != null && !(source[4] is DlmsTypeLongUnsigned))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCellInfo)}: Invalid type of mcc in Source.");
                Mcc = source[4] as DlmsTypeLongUnsigned;

                if (source[5] != null && !(source[5] is DlmsTypeLongUnsigned))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCellInfo)}: Invalid type of mnc in Source.");
                Mnc = source[5] as DlmsTypeLongUnsigned;

                if (source[6] != null && !(source[6] is DlmsTypeDoubleLongUnsigned))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCellInfo)}: Invalid type of channel_number in Source.");
                ChannelNumber = source[6] as DlmsTypeDoubleLongUnsigned;
            }
        }

        public override string ValueAsString
        {
            get
            {
                // Ber and the three seven-item fields are not part of this text, and a null in any
                // of the first three fields switches to the base structure text.
                if (CellId == null || LocationId == null || SignalQuality == null)
                    return base.ValueAsString;

                // Uses ToString on each field rather than ValueAsString, so the shown values
                // depend on those types' ToString output.
                return "Cell ID: " + CellId.ToString() +
                    ", Loacation ID: " + LocationId.ToString() +
                    ", Signal Quality: " + SignalQuality.ToString();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeDoubleLongUnsigned CellId
        {
            // All these getters cast directly, so a slot holding another type throws
            // InvalidCastException on read.
            get { return (DlmsTypeDoubleLongUnsigned)values[0]; }
            set { values[0] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLongUnsigned LocationId
        {
            get { return (DlmsTypeLongUnsigned)values[1]; }
            set { values[1] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned SignalQuality
        {
            get { return (DlmsTypeUnsigned)values[2]; }
            set { values[2] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned Ber
        {
            get { return (DlmsTypeUnsigned)values[3]; }
            set { values[3] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLongUnsigned Mcc
        {
            get { return (DlmsTypeLongUnsigned)values[4]; }
            set { values[4] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeLongUnsigned Mnc
        {
            get { return (DlmsTypeLongUnsigned)values[5]; }
            set { values[5] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeDoubleLongUnsigned ChannelNumber
        {
            get { return (DlmsTypeDoubleLongUnsigned)values[6]; }
            set { values[6] = value; }
        }
    }
}
