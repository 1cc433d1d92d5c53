/*
 * Models a register object with a value and an optional scaler_unit attribute (id 3) that rescales
 * numeric values for display. The text for display multiplies the value by ten to the power of the
 * scaler, then adds the unit in brackets. The attribute and method lookups handle id 3 and the
 * reset method here and pass every other id to DlmsData. Short-name addressing puts scaler_unit at
 * BaseName plus 16, and GetAttributeId maps that offset back to id 3.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsRegister : DlmsData
    {
        public const sbyte SCALER_UNIT_ATTR_ID = 3;

        public const ushort CLASS_ID = 3;

        /// <summary>
        /// Stays null until a constructor or attribute 3 sets it; while it is null, values are
        /// shown without scaling and without a unit.
        /// </summary>
        private DlmsTypeScalerUnit _ScalerUnit;

        public DlmsRegister()
            : base()
        {
            this._ScalerUnit = null;
        }

        public DlmsRegister(DlmsTypeOctetString logicalName)
            : base(logicalName)
        {
            this._ScalerUnit = null;
        }

        public DlmsRegister(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
            this._ScalerUnit = null;
        }

        public DlmsRegister(DlmsTypeOctetString logicalName, DlmsType value, DlmsTypeScalerUnit scalerUnit)
            : base(logicalName, value)
        {
            this._ScalerUnit = scalerUnit;
        }

        public override ushort ClassId { get => (ushort)CLASS_ID; }

        public DlmsTypeScalerUnit ScalerUnit
        {
            get => this._ScalerUnit;
            set => this._ScalerUnit = value;
        }

        public override string ValueAsString
        {
            get => GetScaledValueAsString(Value);
        }

        public string GetScaledValueAsString(DlmsType value)
        {
            if (value == null)
                return null;
            else if(!(value.ValueIsNumber && ScalerUnit != null) || ScalerUnit.Scaler == null)
                return value.ValueAsString;
            else
            {
                // For example, value 1234 with scaler -2 gives 1234 * 10^-2 = 12.34; the double
                // result is formatted with ToString under the current culture.
                return (value.ValueAsDouble * Math.Pow(10.0, (double)ScalerUnit.Scaler.ValueAsDouble)).ToString();
            }
        }
        
        public string GetScaledValueWithUnitAsString(DlmsType value)
        {
            string s = GetScaledValueAsString(value);
            // The unit is added only when its text is non-empty, so a register without a unit
            // shows only the scaled number.
            if (ScalerUnit != null && ScalerUnit.Unit != null && !string.IsNullOrEmpty(ScalerUnit.Unit.ValueAsString))
                s = s + " [" + ScalerUnit.Unit.ValueAsString + "]";
            return s;
        }

        public override string DisplayDescription
        {
            get => GetScaledValueWithUnitAsString(Value);
        }

        public override bool ClassVersionSupported(byte version)
        {
            return (version == 0);
        }

        /// <summary>
        /// The highest attribute id is 3, the scaler_unit.
        /// </summary>
        public override int LastAttributeId { get => (int)SCALER_UNIT_ATTR_ID; }

        public override string GetAttributeName(sbyte attributeId)
        {
            switch(attributeId)
            {
                case SCALER_UNIT_ATTR_ID:
                    return "scaler_unit";

                default:
                    return base.GetAttributeName(attributeId);
            }
        }

        public override DlmsType GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case SCALER_UNIT_ATTR_ID:
                    return this.ScalerUnit;

                default:
                    return base.GetAttributeValue(id);
            }
        }

        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            switch (id)
            {
                case SCALER_UNIT_ATTR_ID:
                    // Null clears the scaler; a plain structure, as decoded from the wire, is
                    // wrapped into a DlmsTypeScalerUnit; any other type throws InvalidDataFormat.
                    if (value == null)
                        this.ScalerUnit = null;
                    else if (value is DlmsTypeScalerUnit)
                        this.ScalerUnit = (DlmsTypeScalerUnit)value;
                    else if (value is DlmsTypeStructure)
                        this.ScalerUnit = new DlmsTypeScalerUnit((DlmsTypeStructure)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsRegister.SetAttributeValue: Invalid value type ({0}) for ScalerUnit.", value.GetType().Name));
                    break;

                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            if (this.BaseName == null)
                throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", this.GetType().Name));

            switch (id)
            {
                case SCALER_UNIT_ATTR_ID:
                    // scaler_unit sits 16 past the base name, so BaseName 0x100 gives short name
                    // 0x110.
                    return new DlmsTypeLong((ushort)(BaseName.Value + 16));

                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        public override sbyte GetAttributeId(ushort shortName)
        {
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", this.GetType().Name));
            // The offset is cut to 16 bits and only 16 is handled here; other offsets go to the
            // base class with the original short name.
            DlmsTypeLong n = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
            switch(n.Value)
            {
                case 16:
                    return (sbyte)SCALER_UNIT_ATTR_ID;

                default:
                    return base.GetAttributeId(shortName);
            }
        }

        public override sbyte[] GetMethodIds()
        {
            // reset is the only method this class lists.
            return new sbyte[1]
                {
                    METHOD_RESET
                };
        }

        public override string GetMethodName(sbyte methodId)
        {
            switch (methodId)
            {
                case METHOD_RESET:
                    return "reset";

                default:
                    return base.GetMethodName(methodId);
            }
        }

        public const sbyte METHOD_RESET = 1;
    }
}
