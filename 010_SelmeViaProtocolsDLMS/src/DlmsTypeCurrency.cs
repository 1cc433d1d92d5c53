using System;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Implementation of the COSEM Currency Attribute Type defined in IEC / DLMS DLMS UA 1000-1:2012 Ed.3 AL 8
	/// </summary>
	public class DlmsTypeCurrency : DlmsTypeStructure
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        public DlmsTypeCurrency()
            : this(new DlmsTypeStructure( new DlmsType[3] { new DlmsTypeUTF8String(), new DlmsTypeInteger(), new DlmsTypeEnum() } ) )
        {
        }

        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="source">DlmsTypeStructure containing 3 DlmsTypes.</param>
        public DlmsTypeCurrency(DlmsTypeStructure source)
            : base(source?.ValueAsArray)
        {
            // A null source fails here, because the base call received null through the
            // null-conditional operator.
            if (source.Count != 3)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsCurrency: Invalid count in items in Source, expecting " + "3" + ".");
            // Item 0 is only required to be some DlmsTypeSimple, so any simple type can carry the
            // name, not just the UTF-8 string used by the default constructor.
            if (source[0] != null && !(source[0] is DlmsTypeSimple))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsCurrency: Invalid type in Source.");
            // Item 1 is the base-10 scale; for example a scale of -2 with a stored value of 1234
            // gives 12.34 currency units.
            if (source[1] != null && !(source[1] is DlmsTypeInteger))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsCurrency: Invalid type in Source.");
            if (source[2] != null && !(source[2] is DlmsTypeEnum))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsCurrency: Invalid type in Source.");
        }

        /// <summary>
        /// The currencyName member of this struct, representing and printable presentation of the unit. E.a. "SEK" or "EUR"
        /// </summary>
        [XmlIgnore]
        public DlmsTypeSimple CurrencyName
        {
            get
            {
                return (DlmsTypeSimple)this.values[0];
            }
            set
            {
                this.values[0] = (DlmsType)value;
            }
        }

        /// <summary>
        /// The currencyScale member of this struct, representing a base10 exponent to the currency value. Expressed as in IEC 62056-62: INTEGER
        /// </summary>
        [XmlIgnore]
        public DlmsTypeInteger CurrencyScale
        {
            get
            {
                return (DlmsTypeInteger)this.values[1];
            }
            set
            {
                this.values[1] = (DlmsType)value;
            }
        }

        /// <summary>
        /// The currencyUnit member of this struct, representing an integer enumeration of the currency unit as per IEC 62056-62: ENUM
        /// </summary>
        [XmlIgnore]
        public DlmsTypeEnum CurrencyUnit
        {
            get
            {
                return (DlmsTypeEnum)this.values[2];
            }
            set
            {
                this.values[2] = (DlmsType)value;
            }
        }

        /// <summary>
        /// The enumerable of CurrencyUnit
        /// </summary>
        public enum CurrencyUnits : byte
        {
            /// <summary>
            /// Time unit - Second
            /// </summary>
            Time = 0,
            /// <summary>
            /// Consumption unit - Joule
            /// </summary>
            Consumption = 1,
            /// <summary>
            /// Monetary unit - Currency unit. If the currency string is empty, this usually means a generic currency unit
            /// </summary>
            Monetary = 2
        }

        /// <summary>
        /// Get a human readable string representing the Unit enum defined in IEC 62056-62
        /// </summary>
        /// <param name="unit"></param>
        /// <returns>A human readable string representing the provided </returns>
        public static string GetUnitDescription(CurrencyUnits unit)
        {
            // Returns fixed English text and does not use resources, unlike the enum description
            // types.
            switch (unit)
            {
                case CurrencyUnits.Time:
                    return "Time";
                case CurrencyUnits.Consumption:
                    return "Consumption";
                case CurrencyUnits.Monetary:
                    return "Monetary";
            }
            // Bytes outside 0 to 2 come back from Enum.ToString as their number, for example "7".
            return unit.ToString();
        }
    }
}
