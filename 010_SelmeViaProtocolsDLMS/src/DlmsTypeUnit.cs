/*
 * Converts between a one-byte unit code and its text symbol, storing only the byte in the
 * inherited enum value. getUnitStr turns a code into a symbol for UnitStr and ValueAsString, and
 * setUnitStr turns a symbol back into a code for the string constructor and the UnitStr setter.
 * The two tables are not mirror images: the reverse table knows fewer symbols and picks one code
 * where several codes share a symbol. Reading UnitStr and writing it back can therefore change the
 * stored byte or throw.
 */
namespace SelmeVia.Protocols.DLMS
{
    using System.Xml.Serialization;

    /// <summary>
    /// DLMS Unit. Unit with value byte and value as symbol.
    /// </summary>
    public class DlmsTypeUnit : DlmsTypeEnum
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeUnit"/> class.
        /// Creates instance.
        /// </summary>
        public DlmsTypeUnit()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeUnit"/> class.
        /// Creates instance from unit as text.
        /// </summary>
        /// <param name="unit">Unit..</param>
        public DlmsTypeUnit(string unit)
        {
            // An unknown symbol makes setUnitStr throw DlmsException, so no instance is created
            // for it.
            this.value = setUnitStr(unit);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeUnit"/> class.
        /// Creates instance from enum.
        /// </summary>
        /// <param name="source">Enum with contais bata.</param>
        public DlmsTypeUnit(DlmsTypeEnum source)
        {
            // Only the byte value is copied from the enum, so any code is accepted here, including
            // codes that have no symbol.
            this.Value = source.Value;
        }

        /// <summary>
        /// Gets or sets unit as string value.
        /// </summary>
        [XmlIgnore]
        public string UnitStr
        {
            get
            {
                return getUnitStr(this.value);
            }

            set
            {
                // Same conversion as the string constructor: an unknown symbol throws before the
                // assignment, and the stored byte is left unchanged.
                this.value = setUnitStr(value);
            }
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
                // The text is the unit symbol alone, with no number; a code without a symbol gives
                // an empty string.
                return this.UnitStr;
            }
        }

        /// <summary>
        /// Converts unit type to string.
        /// </summary>
        /// <param name="id">Unit.</param>
        /// <returns>Unit symbol.</returns>
        private static string getUnitStr(byte id)
        {
            // Several codes share one symbol: 13 and 14 both give "m3", 15 and 16 give "m3/h", and
            // 17 and 18 give "m3/d". Codes not listed, such as 58, fall to the default and give an
            // empty string, the same as 253, 254 and 255.
            switch (id)
            {
                case 1: return "a";
                case 2: return "mo";
                case 3: return "wk";
                case 4: return "d";
                case 5: return "h";
                case 6: return "min";
                case 7: return "s";
                case 8: return "deg";
                case 9: return "C";
                case 10: return "currency";
                case 11: return "m";
                case 12: return "m/s";
                case 13:
                case 14: return "m3";
                case 15:
                case 16: return "m3/h";
                case 17:
                case 18: return "m3/d";
                case 19: return "l";
                case 20: return "kg";
                case 21: return "N";
                case 22: return "Nm";
                case 23: return "Pa";
                case 24: return "bar";
                case 25: return "J";
                case 26: return "J/h";
                case 27: return "W";
                case 28: return "VA";
                case 29: return "var";
                case 30: return "Wh";
                case 31: return "VAh";
                case 32: return "varh";
                case 33: return "A";
                case 34: return "Coulomb";
                case 35: return "V";
                case 36: return "V/m";
                case 37: return "F";
                case 38: return "Ohm";
                case 39: return "Ohm.m";
                case 40: return "Wb";
                case 41: return "T";
                case 42: return "A/m";
                case 43: return "H";
                case 44: return "Hz";
                case 45: return "1/Wh";
                case 46: return "1/varh";
                case 47: return "1/VAh";
                case 48: return "V2h";
                case 49: return "A2h";
                case 50: return "kg/h";
                case 51: return "S";
                case 52: return "K";
                case 53: return "1/V2h";
                case 54: return "1/A2h";
                case 55: return "1/m3";
                case 56: return "%";
                case 57: return "Ah";
                case 60: return "Wh/m3";
                case 61: return "J/m3";
                case 62: return "Mol";
                case 63: return "g/m3";
                case 64: return "Pas";
                case 65: return "J/kg";
                case 70: return "dBm";
                case 253: return "";
                case 254: return "";
                case 255: return "";
                default: return "";
            }
        }

        /// <summary>
        /// Converts string to unit id.
        /// </summary>
        /// <param name="unit">Unit string.</param>
        /// <returns>Id.</returns>
        private static byte setUnitStr(string unit)
        {
            // Matching is exact and case-sensitive, and only the symbols listed here are accepted.
            // Symbols that getUnitStr can produce but that are absent here, such as "m", "N" or
            // "m3/d", throw DlmsException. For example, code 14 reads as "m3", and writing "m3"
            // back stores 13.
            switch (unit)
            {
                case "a": return 1;
                case "mo": return 2;
                case "wk": return 3;
                case "d": return 4;
                case "h": return 5;
                case "min": return 6;
                case "s": return 7;
                case "deg": return 8;
                case "C": return 9;
                case "m3": return 13;
                case "m3/h": return 15;
                case "l": return 19;
                case "kg": return 20;
                case "Pa": return 23;
                case "bar": return 24;
                case "J": return 25;
                case "J/h": return 26;
                case "W": return 27;
                case "VA": return 28;
                case "var": return 29;
                case "Wh": return 30;
                case "VAh": return 31;
                case "varh": return 32;
                case "A": return 33;
                case "V": return 35;
                case "Hz": return 44;
                case "kg/h": return 50;
                case "K": return 52;
                // An empty symbol maps to 255, so a code with no symbol, for example 100, reads as
                // "" and is stored as 255 when written back.
                case "": return 255;
                default: throw new DlmsException(
                    DlmsExceptionKind.None,
                    string.Format("DlmsTypeUnit.setUnitStr: Unit {0} is unknown.", unit));
            }
        }
    }
}
