/*
 * Pairs a power-of-ten scaler with a unit, in slots 0 and 1, and renders them as a multiplier
 * text. Decoding checks that the scaler is an integer and converts the enum item into a
 * DlmsTypeUnit.
 */
using SelmeVia.Protocols.DLMS;
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeScalerUnit : DlmsTypeStructure
    {
        public DlmsTypeScalerUnit()
        {
            values = new DlmsType[2];
        }

        /// <summary>
        /// Stores both parts unchecked.
        /// </summary>
        public DlmsTypeScalerUnit(DlmsTypeInteger scaler, DlmsTypeUnit unit)
        {
            values = new DlmsType[2];

            this.values[0] = scaler;
            this.values[1] = unit;
        }

        /// <summary>
        /// Exactly two items. The unit arrives as a plain enum and is wrapped in DlmsTypeUnit so
        /// that the Unit getter's cast holds.
        /// </summary>
        public DlmsTypeScalerUnit(DlmsTypeStructure source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeScalerUnit: Source is null.");
            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeScalerUnit: Invalid count in items in Source, expecting 2.");

            values = new DlmsType[2];

            if (source[0] != null && !(source[0] is DlmsTypeInteger))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeScalerUnit: Invalid type of Scaler in Source.");
            this.values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeEnum))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeScalerUnit: Invalid type of Unit in Source.");
            this.values[1] = new DlmsTypeUnit((DlmsTypeEnum)source[1]);
        }

        /// <summary>
        /// Builds the text in two parts: a factor from the scaler, then the unit, joined by * when
        /// both are non-empty.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                if (Scaler == null || Unit == null)
                    return base.ValueAsString;
                else
                {
                    String ret;

                    // A scaler of 0 means a factor of 1, so no factor is written and only the unit
                    // remains.
                    if (Scaler.ValueAsDouble == 0)
                        ret = "";
                    else if (Scaler.ValueAsDouble > -10)
                    {
                        ret = Math.Pow(10, (Double)Scaler.ValueAsDouble).ToString("#########0.##########");
                    }
                    else
                        ret = "10e" + Scaler.ValueAsDouble.ToString();

                    // Example: scaler -3 with unit text X gives 0.001*X, and scaler 0 with the
                    // same unit gives X alone.
                    if (Unit.ValueAsString != "")
                    {
                        if (ret != "")
                            ret = ret + "*";
                        ret = ret + Unit.ValueAsString;
                    }

                    return ret;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeInteger Scaler
        {
            get
            {
                return (DlmsTypeInteger)values[0];
            }
            set
            {
                values[0] = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnit Unit
        {
            get
            {
                return (DlmsTypeUnit)values[1];
            }
            set
            {
                values[1] = value;
            }
        }
    }
}
