/*
 * Pairs an access-selector byte with its parameter data and encodes them as the selector followed
 * by the data in tagged form. Data must not be null, or the constructor throws InvalidRequest.
 * GetSizeInBytes builds the full encoding on each call and counts its bytes.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsSelectiveAccessDescriptor
    {
        private byte _AccessSelector;
        private DlmsType _Data;

        public DlmsSelectiveAccessDescriptor(byte accessSelector, DlmsType data)
        {
            if (data == null)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsSelectiveAccessDescriptor: data is null.");

            _AccessSelector = accessSelector;
            _Data = data;
        }

        public byte AccessSelector
        {
            get
            {
                return _AccessSelector;
            }
        }

        public DlmsType Data
        {
            get
            {
                return _Data;
            }
        }

        public ByteBuffer Create()
        {
            ByteBuffer buff = new ByteBuffer();

            buff.Add(AccessSelector);
            buff.Add(DlmsFrame.CreateRawDataWithTag(Data));

            return buff;
        }

        public int GetSizeInBytes()
        {
            return this.Create().Count;
        }
    }
}
