/*
 * Builds and parses the 8-byte WPDU version-1 header that carries a DLMS APDU over TCP or UDP. The
 * header holds a version, a sender wPort, a receiver wPort and a payload length, each written
 * big-endian in 16 bits. Wrap01 produces a frame, and UnWrap01 checks one frame in full before
 * ExtractDlms01 cuts out the payload. On a receive stream, IsWpdu01Complete tells whether a
 * buffered frame has fully arrived, and ExtractNextWpdu01 peels successive frames off a buffer by
 * advancing a shared index. The wPort helpers pack a logical SAP and a physical address into one
 * port value and split it again.
 */
using System;
using System.Linq;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Enables data exchange with non PLC communication systems.
    /// </summary>
    public static class DlmsFrameWrapper
    {
        /// <summary>
        /// Wraps data to a WPDU 0x01 data frame. WPDU version 0x01 is used for data transfer over TCP, UDP or UDP and ZigBee
        /// </summary>
        public static ByteBuffer Wrap01(ushort senderWPort, ushort receiverWPort, ByteBuffer dlmsFrame)
        {
            // Header is 00 01, sender port, receiver port, then APDU length. For example, sender
            // 1, receiver 16 and a 10-byte APDU give 00 01 00 01 00 10 00 0A, followed by the 10
            // bytes.
            ByteBuffer wrapperFrame = new ByteBuffer();

            wrapperFrame.Add(0);
            wrapperFrame.Add(0x01);
            wrapperFrame.Add((byte)(senderWPort >> 8));
            wrapperFrame.Add((byte)senderWPort);
            wrapperFrame.Add((byte)(receiverWPort >> 8));
            wrapperFrame.Add((byte)receiverWPort);

            // The length field is two bytes, high byte first, taken from the payload's Count.
            wrapperFrame.Add((byte)(dlmsFrame.Count >> 8));
            wrapperFrame.Add((byte)(dlmsFrame.Count));

            wrapperFrame.Add(dlmsFrame);

            return wrapperFrame;
        }

        /// <summary>
        /// Rejects null input, anything shorter than the header, a version other than 0x0001, and a
        /// buffer that isn't exactly header plus declared length. Bytes from a following frame
        /// therefore make it throw, so split a stream with ExtractNextWpdu01 first.
        /// </summary>
        public static ByteBuffer UnWrap01(ByteBuffer rawData, out ushort senderWPort, out ushort receiverWPort)
        {
            if (rawData == null)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrameWrapper.UnWrap01: RawData is null.");

            if (rawData.Count < 8)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrameWrapper.UnWrap01: Invalid RawData length.");

            ushort version = (ushort)((rawData[0] << 8) | rawData[1]);
            if (version != 0x01)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, string.Format("DlmsFrameWrapper.UnWrap01: Invalid WPDU version ({0}).", version));

            senderWPort = (ushort)((rawData[2] << 8) | rawData[3]);
            receiverWPort = (ushort)((rawData[4] << 8) | rawData[5]);

            ushort length = (ushort )((rawData[6] << 8) | rawData[7]);
            // An exact match is required: with length 10, only an 18-byte buffer passes.
            if (length + 8 != rawData.Count)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, string.Format("DlmsFrameWrapper.UnWrap01: Invalid frame length (expecting {0} bytes).", length));

            return ExtractDlms01(rawData);
        }

        /// <summary>
        /// Returns every byte after the 8-byte header without consulting the length field. If the
        /// header is incomplete, it returns an empty buffer.
        /// </summary>
        public static ByteBuffer ExtractDlms01(ByteBuffer rawData)
        {
            if (rawData.Count < 8)
                return new ByteBuffer();


            return rawData.GetRange(8);
        }

        /// <summary>
        /// True once the buffer holds at least header plus declared length. Extra bytes beyond that
        /// frame still count as complete.
        /// </summary>
        public static bool IsWpdu01Complete(ByteBuffer rawData)
        {
            if (rawData == null)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrameWrapper.IsWpdu01Complete: RawData is null.");

            if (rawData.Count < 8)
                return false;

            ushort length = (ushort)((rawData[6] << 8) | rawData[7]);
            return rawData.Count >= length + 8;
        }

        /// <summary>
        /// Cuts out the frame that starts at index and moves index past it, so repeated calls walk
        /// a buffer that holds several frames. If the header or body hasn't fully arrived, it
        /// returns an empty buffer and leaves index unchanged, so the caller can wait for more
        /// data. Example: at index 0 with declared length 4, bytes 0 to 11 are returned and index
        /// becomes 12.
        /// </summary>
        public static ByteBuffer ExtractNextWpdu01(ByteBuffer rawData, ref int index)
        {
            if (rawData == null)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrameWrapper.GetNextWpdu01: RawData is null.");

            if (rawData.Count < index + 8)
                return new ByteBuffer();

            ushort length = (ushort)((rawData[index + 6] << 8) | rawData[index + 7]);
            if (rawData.Count < index + length + 8)
                return new ByteBuffer();

            ByteBuffer wpdu = rawData.GetRange(index, length + 8);
            index += (length + 8);

            return wpdu;
        }

        public static ByteBuffer ExtractNextWpdu01(ByteBuffer rawData)
        {
            int index = 0;
            return ExtractNextWpdu01(rawData, ref index);
        }

        /// <summary>
        /// Looks at offset 8, the first APDU byte after the header. The buffer must hold the header
        /// and at least one payload byte.
        /// </summary>
        public static bool IsEventNotificationRequest(ByteBuffer wpdu)
        {
            return wpdu[8] == DlmsFrameTags.EVENT_NOTIF_REQ;
        }

        public static bool IsReleaseAssociationRequest(ByteBuffer wpdu)
        {
            return wpdu[8] == 0x62; //RLRQ
        }

        /// <summary>
        /// The physical address's low byte becomes the high byte and the SAP's low byte becomes the
        /// low byte. For example, SAP 1 and physical address 17 give 0x1101, which is 4353.
        /// </summary>
        public static ushort CreateServerWPort(ushort logicalSapAddress, ushort physicalAddress)
        {
            byte msb = (byte)logicalSapAddress;
            byte lsb = (byte)physicalAddress;

            ushort s = (ushort)((lsb << 8) | msb);

            return s;
        }

        /// <summary>
        /// Inverse of CreateServerWPort: 0x1101 gives SAP 1 and physical address 17. Only the low
        /// byte of each input survives the round trip.
        /// </summary>
        public static void ParseServerWPort(ushort wPort, out byte logicalSapAddress, out byte physicalAddress)
        {
            logicalSapAddress = (byte)wPort;
            physicalAddress = (byte)(wPort >> 8);
        }
    }
}
