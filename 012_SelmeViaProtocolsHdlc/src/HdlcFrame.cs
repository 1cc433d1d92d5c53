/*
 * Assembles and splits HDLC frames whose format field is type 3. Each Create method writes the
 * two-byte format field, the server address, the client address, the control byte and a header
 * checksum. When there is information it then adds that information and a frame checksum over
 * everything before it. The 0x7E flags go on both ends last, so neither checksum covers a flag.
 * GetNext cuts one frame out of a received stream using the length in its format field and moves
 * an index past it for repeated calls, and Parse takes such a frame apart field by field.
 * GetControField and IsPollBitSet find the control byte by position alone.
 */
using System;

namespace SelmeVia.Protocols.Hdlc
{
    public static class HdlcFrame
    {
        /// <summary>
        /// Flag value that opens and closes each frame.
        /// </summary>
        public const byte STARTING_FLAG = 0x7E;

        /// <summary>
        /// The negotiation parameters are handed to Create_Type3 as the information part, so the
        /// length field counts them. A null or empty buffer gives a frame with no information part
        /// and a single checksum. The SNRM control byte always has poll set.
        /// </summary>
        public static ByteBuffer Create_SRNM(HdlcAddress serverAddress, HdlcAddress clientAddress, ByteBuffer parameterNegotiationRequest)
        {               
            if (serverAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_SRNM: ServerAddress is null");
            if (clientAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_SRNM: ClientAddress is null");

            // create frame
            ByteBuffer frame = new ByteBuffer();
            
            frame.Add(HdlcFrameFormatField.Create_Type3(false, serverAddress.Scheme, clientAddress.Scheme, parameterNegotiationRequest));
            frame.Add(serverAddress.Create());
            frame.Add(clientAddress.Create());
            frame.Add(HdlcControlField.Create_SNRM(true));
            // At this point the buffer holds only the format field, both addresses and the control
            // byte, so the header checksum covers exactly those.
            frame.Add(HdlcCheckSum.Compute(frame));
            if (parameterNegotiationRequest is not null)
            {
                if (parameterNegotiationRequest.Count > 0)
                {
                    frame.Add(parameterNegotiationRequest);
                    // The frame checksum covers the whole buffer so far, including the header
                    // checksum and the parameters.
                    frame.Add(HdlcCheckSum.Compute(frame));
                }
            }
            
            frame.Add(0x7E);

            // The opening flag goes in last so it stays out of both checksums. Example: two
            // TwoByte addresses and no parameters give a length field of 9 and 11 bytes in all
            // once both flags are added.
            frame.Insert(0, 0x7E);

            return (frame);
        }

        /// <summary>
        /// A supervisory frame with no information part: Create_Type3 gets null, so the frame has
        /// only the header checksum. poll and receiveNo go straight into the control byte.
        /// </summary>
        public static ByteBuffer Create_RR(HdlcAddress serverAddress, HdlcAddress clientAddress, bool poll, byte receiveNo)
        {
            if (serverAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_RR: ServerAddress is null");
            if (clientAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_RR: ClientAddress is null");

            // create frame
            ByteBuffer frame = new ByteBuffer();

            frame.Add(HdlcFrameFormatField.Create_Type3(false, serverAddress.Scheme, clientAddress.Scheme, null));
            frame.Add(serverAddress.Create());
            frame.Add(clientAddress.Create());
            frame.Add(HdlcControlField.Create_RR(receiveNo, poll));
            frame.Add(HdlcCheckSum.Compute(frame));
            
            frame.Add(0x7E);

            frame.Insert(0, 0x7E);

            return (frame);
        }

        /// <summary>
        /// Same layout as Create_RR, except that the poll bit is always set.
        /// </summary>
        public static ByteBuffer Create_REJ(HdlcAddress serverAddress, HdlcAddress clientAddress, byte receiveNo)
        {
            if (serverAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_REJ: ServerAddress is null");
            if (clientAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_REJ: ClientAddress is null");

            // create frame
            ByteBuffer frame = new ByteBuffer();

            frame.Add(HdlcFrameFormatField.Create_Type3(false, serverAddress.Scheme, clientAddress.Scheme, null));
            frame.Add(serverAddress.Create());
            frame.Add(clientAddress.Create());
            frame.Add(HdlcControlField.Create_REJ(receiveNo, true));
            frame.Add(HdlcCheckSum.Compute(frame));
            
            frame.Add(0x7E);

            frame.Insert(0, 0x7E);

            return (frame);
        }

        /// <summary>
        /// Same layout as Create_RR, with a DISC control byte whose poll bit is always set.
        /// </summary>
        public static ByteBuffer Create_DISC(HdlcAddress serverAddress, HdlcAddress clientAddress)
        {
            if (serverAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_DISC: ServerAddress is null");
            if (clientAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_DISC: ClientAddress is null");

            // create frame
            ByteBuffer frame = new ByteBuffer();

            frame.Add(HdlcFrameFormatField.Create_Type3(false, serverAddress.Scheme, clientAddress.Scheme, null));
            frame.Add(serverAddress.Create());
            frame.Add(clientAddress.Create());
            frame.Add(HdlcControlField.Create_DISC(true));
            frame.Add(HdlcCheckSum.Compute(frame));
            
            frame.Add(0x7E);

            frame.Insert(0, 0x7E);

            return (frame);
        }

        /// <summary>
        /// segmentation sets bit 3 of the format field. receiveNo and sendNo are cut to three bits
        /// when the control byte is built.
        /// </summary>
        public static ByteBuffer Create_I(HdlcAddress serverAddress, HdlcAddress clientAddress, ByteBuffer information, bool segmentation, bool poll, byte receiveNo, byte sendNo)
        {
            if (serverAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_DISC: ServerAddress is null");
            if (clientAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_DISC: ClientAddress is null");

            // create frame
            ByteBuffer frame = new ByteBuffer();

            frame.Add(HdlcFrameFormatField.Create_Type3(segmentation, serverAddress.Scheme, clientAddress.Scheme, information));
            frame.Add(serverAddress.Create());
            frame.Add(clientAddress.Create());
            frame.Add(HdlcControlField.Create_I(receiveNo, poll, sendNo));
            frame.Add(HdlcCheckSum.Compute(frame));
            // An empty information buffer gets no second checksum, matching Create_Type3, which
            // counts no length for it. Create_UI and Create_Test work the same way.
            if (information is not null && information.Count > 0)
            {
                frame.Add(information);
                frame.Add(HdlcCheckSum.Compute(frame));
            }

            frame.Add(0x7E);

            frame.Insert(0, 0x7E);

            return (frame);
        }

        /// <summary>
        /// Same layout as Create_I, with a UI control byte and segmentation always off.
        /// </summary>
        public static ByteBuffer Create_UI(HdlcAddress serverAddress, HdlcAddress clientAddress, ByteBuffer information, bool poll)
        {
            if (serverAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_UI: ServerAddress is null");
            if (clientAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_UI: ClientAddress is null");

            // create frame
            ByteBuffer frame = new ByteBuffer();

            frame.Add(HdlcFrameFormatField.Create_Type3(false, serverAddress.Scheme, clientAddress.Scheme, information));
            frame.Add(serverAddress.Create());
            frame.Add(clientAddress.Create());
            frame.Add(HdlcControlField.Create_UI(poll));
            frame.Add(HdlcCheckSum.Compute(frame));
            if (information is not null && information.Count > 0)
            {
                frame.Add(information);
                frame.Add(HdlcCheckSum.Compute(frame));
            }

            frame.Add(0x7E);

            frame.Insert(0, 0x7E);

            return (frame);
        }

        /// <summary>
        /// Same layout as Create_UI, but with the Test control byte.
        /// </summary>
        public static ByteBuffer Create_Test(HdlcAddress serverAddress, HdlcAddress clientAddress, ByteBuffer information, bool poll)
        {
            if (serverAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_Test: ServerAddress is null");
            if (clientAddress == null)
                throw new HdlcException(HdlcExceptionKind.InvalidRequest, "HdlcFrame.Create_Test: ClientAddress is null");

            // create frame
            ByteBuffer frame = new ByteBuffer();

            frame.Add(HdlcFrameFormatField.Create_Type3(false, serverAddress.Scheme, clientAddress.Scheme, information));
            frame.Add(serverAddress.Create());
            frame.Add(clientAddress.Create());
            frame.Add(HdlcControlField.Create_Test(poll));
            frame.Add(HdlcCheckSum.Compute(frame));
            if (information is not null && information.Count > 0)
            {
                frame.Add(information);
                frame.Add(HdlcCheckSum.Compute(frame));
            }

            frame.Add(0x7E);

            frame.Insert(0, 0x7E);

            return (frame);
        }

        /// <summary>
        /// Searches rawData from index i for the next 0x7E and checks the frame that starts there
        /// against its format field. On any problem it returns null with errorMessage set and
        /// leaves i unchanged. startIndex stays -1 unless the flag search ran. The length field
        /// counts every byte between the two flags, so a whole frame spans length + 2 bytes from
        /// startIndex.
        /// </summary>
        public static ByteBuffer GetNext(ByteBuffer rawData, out int startIndex, out string errorMessage, ref int i)
        {
            startIndex = -1;
            errorMessage = null;
            if (rawData is null)
            {
                errorMessage = "Data is null";
                return (null);
            }

            // This also rejects an empty buffer, where i = 0 is greater than Count - 1 = -1.
            if (i > rawData.Count - 1)
            {
                errorMessage = "Index out of range";
                return (null);
            }

            startIndex = rawData.IndexOf(0x7E, i);
            if (startIndex < 0)
            {
                errorMessage = "Data containing no starting flag (x07E)";
                return (null);
            }

            // At least the flag and the two format bytes must be present before the format field
            // can be read.
            if (rawData.Count - startIndex < 3)
            {
                errorMessage = "Data does contain frame format section (2 bytes)";
                return (null);
            }

            if (!HdlcFrameFormatField.Check_Type3(rawData.GetRange(startIndex + 1, 2)))
            {
                errorMessage = "Frame format does not indicate frame of type 3";
                return (null);
            }

            bool segmentation;
            ushort length;
            HdlcFrameFormatField.Parse_Type3(rawData.GetRange(startIndex + 1, 2), out segmentation, out length);

            // Example: startIndex 0 and length 9 need at least 11 bytes, with the closing flag at
            // index 10.
            if (rawData.Count - startIndex < length + 2)
            {
                errorMessage = "Parsed frame length is greater than length of received data";
                return (null);
            }

            if (rawData[startIndex + length + 1] != 0x7E)
            {
                errorMessage = "Missing terminating flag (0x7E)";
                return (null);
            }

            // The frame runs to the end of the data. i moves to Count, so a further call reports
            // index out of range.
            if (rawData.Count - startIndex == length + 2)
            {
                i = rawData.Count;
                return (rawData.GetRange(startIndex));
            }

            // Two flags in a row: this frame keeps its closing flag, and i points at the second
            // flag, which opens the next frame.
            if (rawData[startIndex + length + 2] == 0x7E)
            {
                i = startIndex + length + 2;
                return (rawData.GetRange(startIndex, length + 2));
            }

            // One flag shared between frames: the result stops before it and i points at it, so
            // the next call uses it as the next frame's opening flag. Example: for 7E, 9 bytes,
            // 7E, 9 bytes, 7E the first call returns 10 bytes and sets i to 10.
            i = startIndex + length + 1;
            return (rawData.GetRange(startIndex, length + 1));
        }

        /// <summary>
        /// Reads the first frame from index 0 and discards the error message and the updated index.
        /// </summary>
        public static ByteBuffer GetNext(ByteBuffer rawData, out int startIndex)
        {
            string errorMsg;
            int i = 0;
            return (GetNext(rawData, out startIndex, out errorMsg, ref i));
        }

        public static ByteBuffer GetNext(ByteBuffer rawData)
        {
            int startIndex;
            return (GetNext(rawData, out startIndex));
        }

        /// <summary>
        /// The control byte sits at 3 plus both address lengths: opening flag at 0, format bytes at
        /// 1 and 2, then the addresses, each as long as its scheme's numeric value. Example: two
        /// TwoByte addresses put it at index 7. The frame must therefore still begin with its
        /// opening flag.
        /// </summary>
        public static byte GetControField(ByteBuffer frame, HdlcAddressingScheme serverScheme, HdlcAddressingScheme clientScheme)
        {
            //    frame format (2) + length of clientaddress (2/4) + length of server address (2/4) + 1
            int index = 2 + (byte)clientScheme + (byte)serverScheme + 1;
            return (frame[index]);
        }

        /// <summary>
        /// Finds the control byte by the same position rule as GetControField.
        /// </summary>
        public static bool IsPollBitSet(ByteBuffer frame, HdlcAddressingScheme serverScheme, HdlcAddressingScheme clientScheme)
        {
            //    frame format (2) + length of clientaddress (2/4) + length of server address (2/4) + 1
            int index = 2 + (byte)clientScheme + (byte)serverScheme + 1;
            byte controlField = frame[index];
            return (HdlcControlField.IsPollBitSet(controlField));
        }

        /// <summary>
        /// Consumes the frame argument: each step removes what it read, so afterwards the caller's
        /// buffer holds only the information bytes, or nothing. The first byte is dropped without
        /// checking that it is a flag. A trailing 0x7E is dropped only if present, which fits both
        /// shapes GetNext returns. hcs and fcs are returned as they appear, without being
        /// recomputed.
        /// </summary>
        public static void Parse(ByteBuffer frame, out ByteBuffer format, out HdlcAddress clientAddress, out HdlcAddress serverAddress, out byte controlField,
            out ByteBuffer hcs, out ByteBuffer information, out ByteBuffer fcs)
        {            
            // remove starying flag
            frame.RemoveRange(0, 1);

            // remove terminating flag
            if (frame[frame.Count - 1] == 0x7E)
                frame.RemoveRange(frame.Count -1, 1);

            // get frame format
            format = frame.GetRange(0, 2);
            frame.RemoveRange(0, 2);
            if (frame.Count == 0)
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcFrame.Parse: Invalid frame length");

            // get client address
            clientAddress = new HdlcAddress(HdlcAddress.GetNextAddress(frame));
            // The first address in the frame is returned as clientAddress and the second as
            // serverAddress, the reverse of the order the Create methods write them. The scheme's
            // numeric value equals the number of bytes GetNextAddress consumed.
            frame.RemoveRange(0, (int)clientAddress.Scheme);

            // get server address
            serverAddress = new HdlcAddress(HdlcAddress.GetNextAddress(frame));
            frame.RemoveRange(0, (int)serverAddress.Scheme);
            if (frame.Count == 0)
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcFrame.Parse: Invalid frame length");

            // control field
            controlField = frame[0];
            frame.RemoveRange(0, 1);
            // Two bytes must remain for the header checksum.
            if (frame.Count < 2)
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcFrame.Parse: Invalid frame length");

            // header check sequence
            hcs = frame.GetRange(0, 2);
            frame.RemoveRange(0, 2);

            // frame check sequence
            if (frame.Count > 0)
            {
                // Anything after the header checksum must hold at least one information byte plus
                // the two-byte frame checksum, which is taken from the end.
                if (frame.Count < 3)
                    throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcFrame.Parse: Invalid frame length");
                fcs = frame.GetRange(frame.Count - 2, 2);
                frame.RemoveRange(frame.Count - 2, 2);

                // information
                information = new ByteBuffer(frame);
            }
            else
            {
                fcs = null;
                information = null;
            }
        }
    }
}
