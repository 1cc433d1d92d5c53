/*
 * Describes a proprietary attribute, identified by a negative sbyte id, with a name and a value.
 * The setter rejects ids of zero or above, so the three-argument constructor throws for them,
 * while the parameterless one leaves the id at 0. Equality and hashing use only the id, so two
 * attributes with id -1 are equal whatever their names or values.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsProprietaryAttribute
    {
        sbyte attributeId;

        public sbyte AttributeId
        {
            get
            {
                return attributeId;
            }
            set
            {
                if (value >= 0)
                    throw new DlmsException("Proprietary DLMS object attribute has non-negative ID");

                attributeId = value;
            }
        }

        public string AttributeName
        {
            get;
            set;
        }

        public DlmsType Value
        {
            get;
            set;
        }


        public DlmsProprietaryAttribute()
        {

        }

        public DlmsProprietaryAttribute(sbyte attributeId, string name, DlmsType value)
        {
            AttributeId = attributeId;
            AttributeName = name;
            Value = value;
        }

        public override bool Equals(object obj)
        {
            DlmsProprietaryAttribute attr = obj as DlmsProprietaryAttribute;
            if (attr == null)
                return false;

            return this.AttributeId == attr.AttributeId;
        }

        public override int GetHashCode()
        {
            int s = attributeId.GetHashCode();
            return s;
        }
    }
}
