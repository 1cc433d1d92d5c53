/*
 * Describes the expected shape of DLMS data for parsing: either a simple type tag, or an array or
 * structure with child descriptors. Each constructor accepts only its own set of tags and throws
 * InvalidDataFormat for any other. GetNextTag hands out the expected tags one after another, using
 * a cursor over the children that wraps around to the first.
 */
namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// DlmsTypeDescriptor is used for parsing data. 
    /// </summary>
    public class DlmsTypeDescriptor
    {
        private byte _TypeTag;
        private DlmsTypeDescriptor[] _ComplexTypeDescriptors;
        
        /// <summary>
        /// Moves on every GetNextTag call on a complex descriptor, so what a call returns depends
        /// on how many calls came before it.
        /// </summary>
        private int currentComplexDescriptorIndex;

        /// <summary>
        /// Accepts only the array and structure type ids and stores the child array as given.
        /// GetNextTag needs that array to hold at least one child.
        /// </summary>
        public DlmsTypeDescriptor(byte typeTag, DlmsTypeDescriptor[] complexTypeDescriptors)
        {
            switch (typeTag)
            {
                case DlmsTypeArray.TYPE_ID:
                case DlmsTypeStructure.TYPE_ID:
                    break;
                default:
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidDataFormat,
                        string.Format("DlmsTypeDescriptor: Cannot create a complex type descriptor for type tag {0}.", typeTag));
            }

            _TypeTag = typeTag;
            _ComplexTypeDescriptors = complexTypeDescriptors;
            this.currentComplexDescriptorIndex = 0;
        }

        /// <summary>
        /// Accepts only the listed tags and leaves the child array null.
        /// </summary>
        public DlmsTypeDescriptor(byte typeTag)
        {
            switch (typeTag)
            {
                case 0:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 9:
                case 10:
                case 13:
                case 15:
                case 16:
                case 17:
                case 18:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                case 25:
                case 26:
                case 27:
                case 255:
                    break;
                default:
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidDataFormat,
                        string.Format("DlmsTypeDescriptor: Cannot create a simple type descriptor for type tag {0}.", typeTag));
            }

            _TypeTag = typeTag;
        }

        public byte TypeTag
        {
            get
            {
                return _TypeTag;
            }
        }

        /// <summary>
        /// Null for descriptors built with the simple-type constructor.
        /// </summary>
        public DlmsTypeDescriptor[] ComplexTypeDescriptos
        {
            get
            {
                return _ComplexTypeDescriptors;
            }
        }
        
        public byte GetNextTag()
        {
            switch (TypeTag)
            {
                case DlmsTypeArray.TYPE_ID:
                case DlmsTypeStructure.TYPE_ID:
                    
                    // The child is read before the index advances, so with 3 children calls
                    // return children 0, 1, 2, 0 and so on. Simple types always return their own
                    // tag.
                    byte tag = ComplexTypeDescriptos[currentComplexDescriptorIndex].TypeTag;
                    this.currentComplexDescriptorIndex++;
                    // Wraps to 0 after the last child, so an array descriptor with a single child
                    // template returns that child's tag on every call.
                    if (this.currentComplexDescriptorIndex == ComplexTypeDescriptos.Length)
                        this.currentComplexDescriptorIndex = 0;

                    return tag;
            }

            return TypeTag;
        }
    }
}
