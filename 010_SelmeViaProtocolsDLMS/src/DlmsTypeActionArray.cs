/*
 * Converts a generic DLMS array into one whose every item is wrapped as a DlmsTypeAction, and
 * indexes it with that type.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeActionArray : DlmsTypeArray
    {
        public DlmsTypeActionArray()
        {
        }

        public DlmsTypeActionArray(DlmsTypeArray source)
        {
            if (null == source)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeActionArray)}: Source is null.");

            values = new DlmsType[source.Count];

            for(int x = 0; x < source.Count; x++)
            {
                // Null items pass this check and are cast to a null structure before wrapping; any
                // other non-structure item aborts the whole conversion.
                if (null != source[x] && source[x] is not DlmsTypeStructure)
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeActionArray)}: Invalid type of item in Source.");

                values[x] = new DlmsTypeAction((DlmsTypeStructure)source[x]);
            }
        }

        /// <summary>
        /// The cast relies on the items having been stored as DlmsTypeAction, as the source
        /// constructor does.
        /// </summary>
        public DlmsTypeAction this[int index]
        {
            get
            {
                return (DlmsTypeAction)this.ValueAsArray[index];
            }
        }
    }
}
