/*
 * Converts a generic DLMS array into one whose items are each rebuilt as a
 * DlmsTypeActionSpecification, whose constructor checks the item's five-slot shape.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeActionSpecificationArray : DlmsTypeArray
    {
        public DlmsTypeActionSpecificationArray()
        {
        }

        public DlmsTypeActionSpecificationArray(DlmsTypeArray source)
        {
            if (null == source)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeActionSpecificationArray)}: Source is null.");

            // The new storage has the same length as the source; an empty source gives an empty
            // array and the loop does not run.
            values = new DlmsType[source.Count];

            for(int x = 0; x < source.Count; x++)
            {
                if (null != source[x] && source[x] is not DlmsTypeStructure)
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"DlmsTypeActionSpecificationArray: Invalid type of item in Source.");

                values[x] = new DlmsTypeActionSpecification((DlmsTypeStructure)source[x]);
            }
        }

        /// <summary>
        /// Returns the element already converted by the source constructor, cast to its specific
        /// type.
        /// </summary>
        public DlmsTypeActionSpecification this[int index]
        {
            get
            {
                return (DlmsTypeActionSpecification)this.ValueAsArray[index];
            }
        }
    }
}
