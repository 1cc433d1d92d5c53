/*
 * Models a quality-of-service pair. DlmsTypeQuos holds a default and a requested
 * DlmsTypeQuosElement, and each element holds five unsigned values for precedence, delay,
 * reliability, peak throughput and mean throughput. Both types can start empty with their slots
 * allocated, be assembled from parts without checks, or be built from a decoded generic structure.
 * The outer converting constructor hands each of its two items to the element constructor, so a
 * decoded tree is converted in one pass. Typed properties map each field to a fixed slot.
 */
using SelmeVia.Protocols.DLMS;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeQuos : DlmsTypeStructure
    {
        /// <summary>
        /// Allocates both slots so that Default and Requested can be set afterwards.
        /// </summary>
        public DlmsTypeQuos()
        {
            this.values = new DlmsType[2];
        }

        /// <summary>
        /// Stores both elements as given, without checks.
        /// </summary>
        public DlmsTypeQuos(DlmsTypeQuosElement defaultQuos, DlmsTypeQuosElement requestedQuos)
        {
            this.values = new DlmsType[2];
            this.values[0] = defaultQuos;
            this.values[1] = requestedQuos;
        }

        /// <summary>
        /// Needs exactly two items, each a structure that the DlmsTypeQuosElement constructor then
        /// converts and validates. A null item is not kept as null: it reaches that constructor and
        /// throws its Source-is-null exception.
        /// </summary>
        public DlmsTypeQuos(DlmsTypeStructure source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeQuos: Source is null.");
            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeQuos: Invalid count in items in Source, expecting 2.");

            this.values = new DlmsType[2];

            if (source[0] != null && !(source[0] is DlmsTypeStructure))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeQuos: Invalid type of Default in Source.");
            this.values[0] = new DlmsTypeQuosElement((DlmsTypeStructure)source[0]);

            if (source[1] != null && !(source[1] is DlmsTypeStructure))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeQuos: Invalid type of Requested in Source.");
            this.values[1] = new DlmsTypeQuosElement((DlmsTypeStructure)source[1]);
        }

        /// <summary>
        /// Slot 0. After decoding it always holds a DlmsTypeQuosElement, so the cast succeeds. It
        /// reads null only on an instance built empty.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeQuosElement Default
        {
            get
            {
                return (DlmsTypeQuosElement)values[0];
            }
            set
            {
                values[0] = value;
            }
        }

        /// <summary>
        /// Slot 1, filled the same way as Default.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeQuosElement Requested
        {
            get
            {
                return (DlmsTypeQuosElement)values[1];
            }
            set
            {
                values[1] = value;
            }
        }
    }

    /// <summary>
    /// Five unsigned items in a fixed positional order. The slot order must match the item order
    /// that the converting constructor reads from the source structure.
    /// </summary>
    public class DlmsTypeQuosElement : DlmsTypeStructure
    {
        public DlmsTypeQuosElement()
        {
            this.values = new DlmsType[5];
        }

        /// <summary>
        /// Parameter order matches slots 0 to 4, and the values are stored unchecked.
        /// </summary>
        public DlmsTypeQuosElement(
                    DlmsTypeUnsigned precedence,
                    DlmsTypeUnsigned delay,
                    DlmsTypeUnsigned reliability,
                    DlmsTypeUnsigned peak_throughput,
                    DlmsTypeUnsigned mean_throughput)
        {
            this.values = new DlmsType[5];

            this.values[0] = precedence;
            this.values[1] = delay;
            this.values[2] = reliability;
            this.values[3] = peak_throughput;
            this.values[4] = mean_throughput;
        }

        /// <summary>
        /// Requires exactly five items, each null or DlmsTypeUnsigned. A mismatch throws
        /// DlmsException naming the field, and items are kept by reference.
        /// </summary>
        public DlmsTypeQuosElement(DlmsTypeStructure source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeQuosElement: Source is null.");
            if (source.Count != 5)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeQuosElement: Invalid count in items in Source, expecting 5.");

            this.values = new DlmsType[5];

            if (source[0] != null && !(source[0] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeQuosElement: Invalid type of Precedence in Source.");
            this.values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeQuosElement: Invalid type of Delay in Source.");
            this.values[1] = source[1];

            if (source[2] != null && !(source[2] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeQuosElement: Invalid type of Reliability in Source.");
            this.values[2] = source[2];

            if (source[3] != null && !(source[3] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeQuosElement: Invalid type of PeakThroughput in Source.");
            this.values[3] = source[3];

            if (source[4] != null && !(source[4] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeQuosElement: Invalid type of MeanThroughput in Source.");
            this.values[4] = source[4];
        }

        /// <summary>
        /// Slots 0 to 4 map to Precedence, Delay, Reliability, PeakThroughput and MeanThroughput in
        /// that order. Each getter casts and returns null for an empty slot.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned Precedence
        {
            get
            {
                return (DlmsTypeUnsigned)values[0];
            }
            set
            {
                values[0] = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned Delay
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
        public DlmsTypeUnsigned Reliability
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
        public DlmsTypeUnsigned PeakThroughput
        {
            get
            {
                return (DlmsTypeUnsigned)values[3];
            }
            set
            {
                values[3] = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned MeanThroughput
        {
            get
            {
                return (DlmsTypeUnsigned)values[4];
            }
            set
            {
                values[4] = value;
            }
        }
    }
}
