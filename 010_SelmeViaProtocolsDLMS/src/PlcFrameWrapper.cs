/*
 * Frames DLMS APDUs for a PLC link. Frames built by Wrap carry destination SAP, local SAP,
 * destination address and payload length, then the payload and one trailing byte. Inbound frames,
 * as UnWrap reads them, have an 8-byte header with a second address before the length, plus the
 * trailing byte, so each takes length + 9 bytes. SkipUnrequestedData and ExtractEventNotification
 * step through back-to-back inbound frames by that size.
 */
using System;
using System.Linq;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Enables data exchange with non PLC communication systems.
    /// </summary>
    public static class PlcFrameWrapper
    {
        /// <summary>
        /// Wraps data to a PDU data frame.
        /// </summary>
        public static ByteBuffer Wrap(byte destSap, byte localSap, ushort destAddress, ByteBuffer dlmsFrame)
        {
            // Output is dest SAP, local SAP, destination address, payload length, payload, then a
            // 0 byte; a 5-byte APDU yields 6 + 5 + 1 = 12 bytes.
            ByteBuffer wrapperFrame = new ByteBuffer();

            wrapperFrame.Add(destSap);
            wrapperFrame.Add(localSap);
            wrapperFrame.Add((byte)(destAddress >> 8));
            wrapperFrame.Add((byte)(destAddress));

            wrapperFrame.Add((byte)(dlmsFrame.Count >> 8));
            wrapperFrame.Add((byte)(dlmsFrame.Count));

            wrapperFrame.Add(dlmsFrame);

            wrapperFrame.Add(0);    //Normal message

            return wrapperFrame;
        }

        /// <summary>
        /// Converts an inbound PDU to its DLMS PDU. 
        /// </summary>
        public static ByteBuffer UnWrap(ByteBuffer rawData, out byte destSap, out byte localSap, out ushort destAddress, out ushort sourceAddress)
        {
            // Requires exactly header plus declared length plus the trailing byte: with length 5,
            // only a 14-byte buffer is accepted.
            if (rawData == null)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "PlcFrameWrapper.UnWrap: RawData is null.");

            if (rawData.Count < 9)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "PlcFrameWrapper.UnWrap: Invalid RawData length.");

            destSap = rawData[0];
            localSap = rawData[1];
            destAddress = (ushort)((rawData[2] << 8) | rawData[3]);
            sourceAddress = (ushort)((rawData[4] << 8) | rawData[5]);
         
            ushort length = (ushort)((rawData[6] << 8) | rawData[7]);
            
            if (length + 9 != rawData.Count)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, string.Format("PlcFrameWrapper.UnWrap: Invalid frame length (expecting {0} bytes).", length));

            return ExtractDlms(rawData);
        }

        /// <summary>
        /// Takes length bytes from offset 8 and leaves out the trailing byte; with fewer than 9
        /// bytes it returns an empty buffer.
        /// </summary>
        public static ByteBuffer ExtractDlms(ByteBuffer rawData)
        {
            if (rawData.Count < 9)
                return new ByteBuffer();

            ushort length = (ushort)((rawData[6] << 8) | rawData[7]);
            int start = 8;
            ByteBuffer dlms = rawData.GetRange(start, length);

            return dlms;
        }

        /// <summary>
        /// Needs header, declared length and trailing byte; with fewer than 8 bytes the length
        /// can't be read, so it returns false.
        /// </summary>
        public static bool IsPduComplete(ByteBuffer rawData)
        {
            if (rawData.Count < 8)
                return false;
            int length = rawData[6] << 8 | rawData[7];

            return rawData.Count >= length + 9;
        }

        /// <summary>
        /// Skips frames until one matches destSap, localSap and the addresses and is not an event notification.
        /// </summary>
        public static ByteBuffer SkipUnrequestedData(ByteBuffer rawData, byte destSap, byte localSap, ushort destAddress, ushort sourceAddress)
        {
            // Returns the buffer from the first matching frame to its end, keeping whatever
            // follows. A leftover under 9 bytes is returned as it is, so the caller can complete
            // it; if every frame is skipped, the result is empty.
            if (rawData == null)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "PlcFrameWrapper.SkipUnrequestedData: RawData is null.");

            int i = 0;
            while (i < rawData.Count)
            {
                if (rawData.Count - i < 9)
                    return rawData.GetRange(i);

                byte _destSap = rawData[i];
                byte _localSap = rawData[i + 1];
                ushort _destAddress = (ushort)((rawData[i + 2] << 8) | rawData[i + 3]);
                ushort _sourceAddress = (ushort)((rawData[i + 4] << 8) | rawData[i + 5]);

                // Offset 8 is the first APDU byte, so an event notification is skipped even when
                // its addresses match.
                if (_localSap == localSap && _destSap == destSap && _sourceAddress == sourceAddress && _destAddress == destAddress && rawData[i + 8] != DlmsFrameTags.EVENT_NOTIF_REQ)
                    return rawData.GetRange(i);

                int length = (rawData[i + 6] << 8) | rawData[i + 7];
                i += (length + 9);
            }

            return new ByteBuffer();
        }

        /// <summary>
        /// Returns only the first frame whose APDU starts with the event-notification tag, and
        /// throws if that frame is cut short. A partial header, or no match at all, gives an empty
        /// buffer.
        /// </summary>
        public static ByteBuffer ExtractEventNotification(ByteBuffer rawData)
        {
            if (rawData == null)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "PlcFrameWrapper.ExtractEventNotification: RawData is null.");

            int i = 0;
            while (i < rawData.Count)
            {
                if (rawData.Count - i < 9)
                    return new ByteBuffer();

                if (rawData[i + 8] == DlmsFrameTags.EVENT_NOTIF_REQ)
                {
                    int length = (rawData[i + 6] << 8) | rawData[i + 7];
                    length += 9;

                    if (rawData.Count - i < length)
                        throw new DlmsException(DlmsExceptionKind.InvalidResponse, "PlcFrameWrapper.ExtractEventNotification: Incomplete event notification request.");

                    return rawData.GetRange(i, length);
                }

                int length1 = rawData[i + 6] << 8 | rawData[i + 7];
                i += (length1 + 9);
            }

            return new ByteBuffer();
        }

        /// <summary>
        /// Address first, then SAP, joined by a hyphen: address 17 and SAP 1 give "17-1".
        /// </summary>
        public static string CreateAddressStr(byte sap, ushort address)
        {
            return address.ToString() + "-" + sap.ToString();
        }
    }
}
