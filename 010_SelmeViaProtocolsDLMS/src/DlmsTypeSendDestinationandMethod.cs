/*
 * Wraps a three-item DLMS structure as the send destination and method of a push. The copy
 * constructor first checks that the source is not null and has three items. It then checks each
 * item's type and copies it into its own array, rebuilding the two enums as their typed subclasses
 * and keeping any null item as null.
 */
namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Where and how a push is sent: transport service, destination address and message type.
    /// </summary>
    public class DlmsTypeSendDestinationandMethod : DlmsTypeStructure
    {
        public DlmsTypeSendDestinationandMethod()
        {
            // Three slots, all null until the structure constructor fills them in the order
            // transport service, destination, message.
            values = new DlmsType[3];
        }

        public DlmsTypeSendDestinationandMethod(DlmsTypeStructure source) : this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeSendDestinationandMethod)}: Source is null.");

            if (source.Count != 3)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeSendDestinationandMethod)}: Invalid count in items in Source, expecting 3.");

            if (source[0] != null && !(source[0] is DlmsTypeEnum))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeSendDestinationandMethod)}: Invalid type of transport_service in Source.");
            // The enum is rebuilt from its byte value as the transport service subclass, so later
            // code can test for that type. For example, an enum holding 2 gives a transport
            // service of 2.
            values[0] = source[0] == null ? null : new DlmsTypeTransportServiceType(((DlmsTypeEnum)source[0]).Value);

            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeSendDestinationandMethod)}: Invalid type of destination in Source.");
            values[1] = source[1];

            if (source[2] != null && !(source[2] is DlmsTypeEnum))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeSendDestinationandMethod)}: Invalid type of message in Source.");
            // The message type is rebuilt from its byte value in the same way as the transport
            // service.
            values[2] = source[2] == null ? null : new DlmsTypeMessageType(((DlmsTypeEnum)source[2]).Value);
        }
    }
}
