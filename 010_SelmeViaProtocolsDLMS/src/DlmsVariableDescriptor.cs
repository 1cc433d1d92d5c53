/*
 * Holds a 16-bit variable name and encodes it as two bytes, high byte first; for example, 0x1234
 * gives 12 34.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsVariableDescriptor
    {
        private ushort _VariableName;

        public DlmsVariableDescriptor(ushort variableName)
        {
            _VariableName = variableName;
        }

        public ushort VariableName
        {
            get
            {
                return _VariableName;
            }
        }

        public ByteBuffer Create()
        {
            ByteBuffer buff = new ByteBuffer();
            buff.Add((byte)(VariableName >> 8));
            buff.Add((byte)(VariableName));

            return buff;
        }

        public int GetSizeInBytes()
        {
            return 3;
        }
    }
}
