/*
 * Holds one season of an activity calendar as a fixed three-slot structure: slot 0 is the season
 * profile name as an octet string, slot 1 is the start as a DlmsTypeDateTime, and slot 2 is the
 * week name as an octet string. The structure constructor checks a decoded structure item by item
 * and copies each accepted item into its slot. It also turns an octet-string start into a
 * DlmsTypeDateTime, so the typed properties can cast their slots directly. ValueAsString reads
 * those properties and falls back to the base text when any slot is null.
 */
namespace SelmeVia.Protocols.DLMS
{
    using System.Xml.Serialization;

    /// <summary>
    /// Season with its name, start and week name, used in activity calendar.
    /// </summary>
    public class DlmsTypeSeason : DlmsTypeStructure
    {
        /// <summary>
        /// Creates instance.
        /// </summary>
        public DlmsTypeSeason()
        {
            // Three slots, matching the count the structure constructor demands; they stay null
            // until set through a property or copied from a source.
            this.values = new DlmsTypeSimple[3];
        }

        /// <summary>
        /// Creates season from structure.
        /// </summary>
        /// <param name="source">Structure with season.</param>
        /// <exception cref="DlmsException">Invalid data format.</exception>
        public DlmsTypeSeason(DlmsTypeStructure source) : this()
        {
            if (source == null)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeSeason: Source is null.");
            }

            // Exactly three items are accepted; a two- or four-item structure is rejected before
            // any slot is filled.
            if (source.Count != 3)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeSeason: Invalid count in items in Source, expecting 3.");
            }

            // Each item check lets a null through, so a slot may stay null; only a non-null item
            // of the wrong type throws.
            if (source[0] != null && !(source[0] is DlmsTypeOctetString))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeSeason: Invalid type of season_profile_name in Source.");
            }

            this.values[0] = source[0];
            if (source[1] != null && !(source[1] is DlmsTypeDateTime) && !(source[1] is DlmsTypeOctetString))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeSeason: Invalid type of season_start in Source.");
            }

            // A start already decoded as DlmsTypeDateTime is kept as is; otherwise the octet
            // string is wrapped in a new DlmsTypeDateTime, which lets the SeasonStart getter cast
            // slot 1 without checking its type.
            if (source[1] is DlmsTypeDateTime)
            {
                this.values[1] = source[1];
            }
            else
            {
                this.values[1] = new DlmsTypeDateTime((DlmsTypeOctetString)source[1]);
            }

            if (source[2] != null && !(source[2] is DlmsTypeOctetString))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeSeason: Invalid type of week_name in Source.");
            }

            this.values[2] = source[2];
        }

        /// <summary>
        /// Gets data in string.
        /// </summary>
        /// <remarks>
        /// Empty string is on invalid data.
        /// </remarks>
        /// <returns>Items in string.</returns>
        public override string ValueAsString
        {
            get
            {
                // All three parts are needed for the labelled form "Name: ..., Start: ..., Week
                // name: ..."; both names are read as ASCII text and the start through its own
                // ToString.
                if (this.SeasonProfileName != null &&
                    this.SeasonStart != null &&
                    this.WeekName != null)
                {
                    return "Name: " + this.SeasonProfileName.ValueAsASCIIString +
                        ", Start: " + this.SeasonStart.ToString() +
                        ", Week name: " + this.WeekName.ValueAsASCIIString;
                }
                else
                {
                    return base.ValueAsString;
                }
            }
        }

        /// <summary>
        /// Gets or sets season profile name.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeOctetString? SeasonProfileName
        {
            get
            {
                return (DlmsTypeOctetString?)this.values[0];
            }

            set
            {
                this.values[0] = value;
            }
        }

        /// <summary>
        /// Gets or sets season start.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeDateTime? SeasonStart
        {
            get
            {
                return (DlmsTypeDateTime?)this.values[1];
            }

            set
            {
                this.values[1] = value;
            }
        }

        /// <summary>
        /// Gets or sets week name.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeOctetString? WeekName
        {
            get
            {
                return (DlmsTypeOctetString?)this.values[2];
            }

            set
            {
                this.values[2] = value;
            }
        }
    }
}
