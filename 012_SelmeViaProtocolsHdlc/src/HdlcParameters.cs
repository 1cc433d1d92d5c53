/*
 * Builds and reads the HDLC parameter negotiation field, which holds the maximum information field
 * length and the window size for each direction. CreateNegotiationRequest encodes each value as an
 * identifier, length and value triple, then puts two fixed bytes and a length byte in front of
 * them. ParseNegotiationResponse skips those three leading bytes and uses separateFirstParameter
 * to take triples off the front of the remaining bytes. An HdlcParameters instance holds the four
 * values, either passed in or parsed from a response, and can rebuild a request or be compared
 * with another instance.
 */
using System;
using System.Linq;

namespace SelmeVia.Protocols.Hdlc
{
    public enum HdlcAddressingScheme
    {
        OneByte = 1,
        TwoByte = 2,
        FourByte = 4
    }

    public enum HdlcExceptionKind
    {
        None,
        InvalidRequest,
        InvalidResponse
    }

    public class HdlcParameters
    {
        /// <summary>
        /// Parameter identifiers written into requests and matched against when parsing responses.
        /// </summary>
        private const byte INFORMATION_SIZE_TX_PI = 0x05;
        private const byte INFORMATION_SIZE_RX_PI = 0x06;
        private const byte WINDOW_SIZE_TX_PI      = 0x07;
        private const byte WINDOW_SIZE_RX_PI      = 0x08;

        public static ByteBuffer CreateNegotiationRequest(ushort informationSizeTx, ushort informationSizeRx, uint windowSizeTx, uint windowSizeRx)
        {
            ByteBuffer data = new ByteBuffer();

            // Both information sizes get the same width. If either one exceeds 0xFF, both are
            // written as two bytes: Tx 128 and Rx 256 give 05 02 00 80 06 02 01 00. Otherwise each
            // is written as a single byte.
            if (informationSizeTx > 0xFF || informationSizeRx > 0xFF)
            {
                data.Add(createParameter(INFORMATION_SIZE_TX_PI, informationSizeTx));
                data.Add(createParameter(INFORMATION_SIZE_RX_PI, informationSizeRx));
            }
            else
            {
                data.Add(createParameter(INFORMATION_SIZE_TX_PI, (byte)informationSizeTx));
                data.Add(createParameter(INFORMATION_SIZE_RX_PI, (byte)informationSizeRx));
            }
            // Window sizes are always written as four bytes, whatever their value.
            data.Add(createParameter(WINDOW_SIZE_TX_PI, windowSizeTx));
            data.Add(createParameter(WINDOW_SIZE_RX_PI, windowSizeRx));

            ByteBuffer result = new ByteBuffer();
            result.Add(0x81);
            result.Add(0x80);
            // The length covers only the parameter bytes. With one-byte information sizes that is
            // 3 + 3 + 6 + 6 = 18.
            result.Add(data.Count);
            result.Add(data);

            return result;
        }

        /// <summary>
        /// Writes the identifier, the length 1 and the value byte.
        /// </summary>
        private static ByteBuffer createParameter(byte identifier, byte value)
        {
            ByteBuffer buffer = new ByteBuffer();
            buffer.Add(identifier);     // PI / GI
            buffer.Add((byte)0x01);     // PL / GL
            buffer.Add(value);

            return buffer;
        }

        /// <summary>
        /// Writes the value big-endian in two bytes, so 0x0100 becomes 01 00.
        /// </summary>
        private static ByteBuffer createParameter(byte identifier, ushort value)
        {
            ByteBuffer buffer = new ByteBuffer();

            buffer.Add(identifier);             // PI / GI
            buffer.Add((byte)0x02);             // PL / GL
            buffer.Add((byte)(value >> 8));
            buffer.Add((byte)(value));

            return buffer;
        }

        /// <summary>
        /// Writes the value big-endian in four bytes, so 7 becomes 00 00 00 07.
        /// </summary>
        private static ByteBuffer createParameter(byte identifier, uint value)
        {
            ByteBuffer buffer = new ByteBuffer();

            buffer.Add(identifier);             // PI / GI
            buffer.Add((byte)0x04);             // PL / GL
            buffer.Add((byte)(value >> 24));
            buffer.Add((byte)(value >> 16));
            buffer.Add((byte)(value >> 8));
            buffer.Add((byte)(value));

            return buffer;
        }

        public static void ParseNegotiationResponse(ByteBuffer rawData, out ushort informationSizeTx, out ushort informationSizeRx, out uint windowSizeTx, out uint windowSizeRx)
        {
            if (rawData == null) throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcParameters.ParseNegotiationResponse: RawData is null.");
            if (rawData.Count < 4) throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcParameters.ParseNegotiationResponse: RawData is too short.");

            // These defaults stay in place for any identifier the response leaves out.
            informationSizeRx = 128;
            informationSizeTx = 128;
            windowSizeTx = 1;
            windowSizeRx = 1;

            byte pi;
            ByteBuffer pv = null;
            // Skips the two header bytes and the length byte that CreateNegotiationRequest writes.
            // The length byte is not checked against the actual data.
            ByteBuffer rest = rawData.GetRange(3, rawData.Count - 3);

            // The loop ends once the remaining bytes cannot hold a complete parameter, so a
            // truncated trailing parameter is dropped. Unknown identifiers are consumed and
            // ignored.
            while (separateFirstParameter(rest, out pv, out pi))
            {
                switch (pi)
                {
                    case INFORMATION_SIZE_TX_PI:
                        // Accepts a one-byte or two-byte value. A longer value is read from its
                        // first two bytes only.
                        informationSizeTx = pv.Count > 1 ? (ushort)((pv[0] << 8) | pv[1]) : pv[0];
                        break;
                    case INFORMATION_SIZE_RX_PI:
                        informationSizeRx = pv.Count > 1 ? (ushort)((pv[0] << 8) | pv[1]) : pv[0];
                        break;
                    case WINDOW_SIZE_TX_PI:
                        // A window value shorter than four bytes is ignored, and the default of 1
                        // is kept.
                        if (pv.Count >= 4) windowSizeTx = (uint)(pv[0] << 24 | pv[1] << 16 | pv[2] << 8 | pv[3]);
                        break;
                    case WINDOW_SIZE_RX_PI:
                        if (pv.Count >= 4) windowSizeRx = (uint)(pv[0] << 24 | pv[1] << 16 | pv[2] << 8 | pv[3]);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns false if fewer than three bytes remain or if the declared length runs past the
        /// end of the data. Otherwise it returns the identifier and value and removes them from
        /// rawData. For example, 07 04 00 00 00 07 yields identifier 7 and a four-byte value, and 6
        /// bytes are removed.
        /// </summary>
        private static bool separateFirstParameter(ByteBuffer rawData, out ByteBuffer pv, out byte pi)
        {
            const byte OFFSET = sizeof(byte) + sizeof(byte);   // PI + PL

            pv = null;
            pi = 0;

            if (rawData.Count < OFFSET + 1 || rawData[1] + OFFSET > rawData.Count) return false;
            pi = rawData[0];

            pv = rawData.GetRange(OFFSET, rawData[1]);
            rawData.RemoveRange(pv.Count + OFFSET);

            return true;
        }

        private ushort _InformationSizeTx;
        private ushort _InformationSizeRx;
        private uint _WindowSizeTx;
        private uint _WindowSizeRx;

        public HdlcParameters(ushort informationSizeTx, ushort informationSizeRx, uint windowSizeTx, uint windowSizeRx)
        {
            _InformationSizeTx = informationSizeTx;
            _InformationSizeRx = informationSizeRx;

            _WindowSizeTx = windowSizeTx;
            _WindowSizeRx = windowSizeRx;
        }

        public HdlcParameters(ByteBuffer rawData)
        {
            // Parses straight into the fields, so a short or null response makes this constructor
            // throw HdlcException.
            ParseNegotiationResponse(rawData, out _InformationSizeTx, out _InformationSizeRx, out _WindowSizeTx, out _WindowSizeRx);
        }

        public ushort InformationSizeTx { get { return _InformationSizeTx; } }
        public ushort InformationSizeRx { get { return _InformationSizeRx; } }

        public uint WindowSizeTx { get { return _WindowSizeTx; } }
        public uint WindowSizeRx { get { return _WindowSizeRx; } }

        /// <summary>
        /// Follows the same width rule as the static overload, using this instance's values.
        /// </summary>
        public ByteBuffer CreateNegotiationRequest()
        {
            return CreateNegotiationRequest(InformationSizeTx, InformationSizeRx, WindowSizeTx, WindowSizeRx);
        }

        public override bool Equals(object obj)
        {
            if (obj is HdlcParameters) {
                HdlcParameters temp = obj as HdlcParameters;
                return temp.InformationSizeRx == InformationSizeRx &&
                       temp.InformationSizeTx == InformationSizeTx &&
                       temp.WindowSizeRx      == WindowSizeRx      &&
                       temp.WindowSizeTx      == WindowSizeTx;
            } else {
                // Anything that is not an HdlcParameters falls back to object equality.
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            // XORs the four field hashes, so objects that are equal under Equals get the same hash
            // code.
            return InformationSizeTx.GetHashCode() ^ InformationSizeRx.GetHashCode() ^ WindowSizeTx.GetHashCode() ^ WindowSizeRx.GetHashCode();
        }

        /// <summary>
        /// Compares the fields in a fixed order: Rx size, Tx size, Rx window, Tx window. It reports
        /// only the name of the first one that differs and returns true when all four match.
        /// </summary>
        public bool AcceptableForBroadcast(HdlcParameters template, out string differentParameter)
        {
            differentParameter = "";

            if (template.InformationSizeRx != InformationSizeRx) differentParameter = "InformationSizeRx";
            else if(template.InformationSizeTx != InformationSizeTx) differentParameter = "InformationSizeTx";
            else if (template.WindowSizeRx != WindowSizeRx) differentParameter = "WindowSizeRx";
            else if (template.WindowSizeTx != WindowSizeTx) differentParameter = "WindowSizeTx";

            return differentParameter == "";
        }
    }
}
