/*
 * Holds the three parts that address a COSEM method (class id, instance id as an octet string, and
 * method id) and writes them in that order into a ByteBuffer. The constructor rejects a null
 * instance id, and no value can change after construction.
 */
namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Class representing method descriptor.
    /// </summary>
    public class CosemMethodDescriptor
    {
        private ushort _ClassId;
        private DlmsTypeOctetString _InstanceId;
        private sbyte _MethodId;

        public CosemMethodDescriptor(
            ushort classId, DlmsTypeOctetString instanceId,
            sbyte methodId)
        {
            if (instanceId == null)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest,"DlmsAttributeDescriptor: InstanceId is null.");

            _ClassId = classId;
            _InstanceId = instanceId;
            _MethodId = methodId;
        }


        public ushort ClassId
        {
            get
            {
                return _ClassId;
            }            
        }

        public DlmsTypeOctetString InstanceId
        {
            get
            {
                return _InstanceId;
            }            
        }

        public sbyte MethodId
        {
            get
            {
                return _MethodId;
            }            
        }

        public ByteBuffer Create()
        {
            ByteBuffer result = new ByteBuffer();
            // The class id is written big-endian, high byte first, so 20 becomes 0x00 then 0x14.
            // The instance id and method id then add their ValueAsRawData bytes.
            result.Add((byte)(ClassId >> 8) );
            result.Add((byte)ClassId);
            result.Add(InstanceId.ValueAsRawData);
            DlmsTypeInteger methodId = new DlmsTypeInteger(MethodId);
            result.Add(methodId.ValueAsRawData);
            return result;
        }

        public int GetSizeInBytes()
        {
            // Counts two class-id bytes, the raw bytes of the instance id, and one byte for the
            // method id.
            return 2 + InstanceId.ValueAsRawData.Count + 1;
        }
    }
}
