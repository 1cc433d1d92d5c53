namespace SelmeVia.Protocols.Flag1
{
    using System;
    using System.Resources;
    using System.Collections;

    using SelmeVia;

    /// <summary>Static class that contains constants and helpers for flag protocol frames.</summary>
    public static class FlagFrame
    {
        /// <summary>ACKNOWLEDGE Byte a 06H or '\006'</summary>
        public const string sACK = "\x06";
        /// <summary>SOH Byte a 01H or '\001'</summary>
        public const byte bSOH = 0x01;
        /// <summary>STX Byte a 02H or '\002'</summary>
        public const byte bSTX = 0x02;
        /// <summary>ETX Byte a 03H or '\003'</summary>
        public const byte bETX = 0x03;
        /// <summary>EOT Byte a 04H or '\004'</summary>
        public const byte bEOT = 0x04;
        /// <summary>ACK Byte a 06H or '\006'</summary>
        public const byte bACK = 0x06;
        /// <summary>NAK Byte a 15H or '\021'</summary>
        public const byte bNAK = 0x15;


        /// <summary>
        /// A null address counts as empty and is accepted; at most 32 characters from digits, ASCII
        /// letters and space.
        /// </summary>
        public static bool CheckAddress(string address)
        {
            if (address is null)
                address = "";
            if (address.Length > 32)
                return false;
            foreach (char C in address)
            {
                if (C < '0' || C > '9')
                    if (C < 'a' || C > 'z')
                        if (C < 'A' || C > 'Z')
                            if (C != ' ')
                                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the message needed to request a reading from an IEC 61107 device.
        /// </summary>
        /// <param name="aAddress">Address of device or empty string if no address</param>
        /// <returns>Message ready to be sent.</returns>
        public static ByteBuffer RequestMessage(string aAddress)
        {
            return FlagFrame.ReadingRequest("/?", aAddress);
        }

        public static ByteBuffer ReadingRequest(string request, string address)
        {
            // The request is the prefix, the optional address, then "!\r\n"; for example "/?" with
            // address "123" gives "/?123!\r\n".
            ByteBuffer Msg = new ByteBuffer(request);
            if (!string.IsNullOrEmpty(address))
                Msg.Add(address);  // Address
            Msg.Add("!\r\n");  // End of request
            return Msg;
        }

        /// <summary>
        /// Creates a HDLC option selector command to a device 61107.
        /// </summary>
        /// <param name="operBaudrate">The baud rate which should be used to send commands afterwards. Note: The HDLC protocol always uses Binary Mode and thus the baud rate has to be specified here.</param>
        /// <returns>Message in ByteBuffer format that can be sent.</returns>
        public static ByteBuffer HdlcRequest(OperBaudRate operBaudrate)
        {
            // Option select sequence: ACK, protocol control '2', the baud rate character, mode
            // '2', then CR LF.
            return new ByteBuffer("\x06" + "2" + operBaudrate.AsChar.ToString() + "2\r\n");
        }

        public static ByteBuffer ACK(OperBaudRate operBaudrate, char customReadingIdentification = '0')
        {
            return new ByteBuffer("\x06" + "0" + operBaudrate.AsChar.ToString() + customReadingIdentification.ToString() + "\r\n");
        }

        /// <summary>
        /// Creates a ACK selector command to a device 61107.
        /// </summary>
        /// <param name="aOperBaudrate">The baud rate which should be used to send the programming mode command afterwards.</param>
        /// <param name="aProgramm">If true the programming procedure will be initiated.</param>
        /// <returns>Message in ByteBuffer format that can be sent.</returns>
        public static ByteBuffer ACK(OperBaudRate aOperBaudrate, bool aProgramm)
        {
            return new ByteBuffer("\x06" + "0" + aOperBaudrate.AsChar.ToString() + (aProgramm ? '1' : '0').ToString() + "\r\n");
        }

        /// <summary>
        /// Gets BCC from frame.
        /// </summary>
        /// <param name="data">Frame.</param>
        /// <returns>BCC.</returns>
        public static byte GetBCC(ByteBuffer data)
        {
            byte BCCXOR = 0x00;
            byte BCCSum = 0x00;

            // Index 0 is skipped because it is the SOH or STX that starts the frame; the block
            // check is the XOR of every later byte. The sum is computed but not returned.
            for (int idx = 1; idx < data.Count; idx++)
            {
                BCCXOR ^= data[idx];
                BCCSum += data[idx];
            }

            return BCCXOR;
        }

        /// <summary>
        /// Checks the BCC at the end of the frame.
        /// </summary>
        /// <param name="data">Frame including the BCC.</param>
        /// <returns>True if the BCC is correct.</returns>
        public static bool CheckBCC(ByteBuffer data)
        {
            if (data.Count < 1)
                return false;
            // The last byte is the received check value, so it is cut off before recomputing.
            return (GetBCC(data.GetRange(0, data.Count - 1)) == data[data.Count - 1]);  // Exclude BCC/Checksum in calculation
        }

        /// <summary>
        /// Reads Counterdata from string.
        /// </summary>
        /// <param name="data">String in or start of message. If start of message the first char is STX.</param>
        /// <param name="counterList">List of counters.</param>
        public static void GetCounters(string data, ArrayList counterList)
        {
            string Unit = null;
            string Register = null;
            int FromIdx = 0;
            // The STX is a char compare against a byte constant, so only a leading '\x02'
            // character is skipped.
            if (data[0] == bSTX)
                FromIdx = 1;
            int DataLength = data.Length;
            int ItemNo = 0;
            try
            {
                // Data can be (CsNo*Unit(val))(ts#(val))(*&(val))(&(val))(&(val))&()()!
                // First separate items by searching from 0 for first ), then for (.
                // Compare the value with previous value, by calculating the address, if not null
                // Check Unit (or if a value starts with * then addr*Unit(val) with Unit from previous)).  This is a special item
                while (true)
                {
                    int ToIdx = data.IndexOf(')', FromIdx);
                    if (ToIdx < 0) // End detected
                    { // Check last Char
                        // Without another ')', only whitespace before a '!' counts as a normal
                        // end; anything else is a format error.
                        ToIdx = data.IndexOf('!', FromIdx);
                        if (ToIdx >= 0 && data.Substring(FromIdx, ToIdx - FromIdx).Trim() == "")
                            break;
                        throw new FlagException(FlagExceptionKind.DataParsingFailed, rsDataParsingFailed + "\r\n" + rsItemNo + ": " + ItemNo.ToString());  // Wrong format
                    }
                    int TMPIdx = ToIdx + 1;
                    // A second bracket directly after the first belongs to the same item, such as
                    // a timestamp.
                    if (TMPIdx < DataLength && data[TMPIdx] == '(')
                    { // Value with unit between, like ts# or * if next and part of it
                        ToIdx = data.IndexOf(')', TMPIdx);
                        if (ToIdx < 0)
                            throw new FlagException(FlagExceptionKind.DataParsingFailed, rsDataParsingFailed + "\r\n" + rsItemNo + ": " + ItemNo.ToString());  // Wrong format
                    }
                    ToIdx = ToIdx + 1;
                    CounterResult CR = new CounterResult(data.Substring(FromIdx, ToIdx - FromIdx).TrimStart());
                    int AmpIdx = CR.Register.IndexOf('*');
                    if (AmpIdx < 0)
                    {
                        Register = CR.Register;
                        Unit = CR.Unit;
                    }
                    else
                    { // Check with previous item, since this might be without register
                        // Items written as "reg*N" whose prefix equals the previous register
                        // inherit that register's unit when they have none.
                        if (CR.Register.Length > AmpIdx && CR.Register.Substring(0, AmpIdx) == Register)
                        { // Value with unit
                            if (CR.Unit == null)
                                CR.Unit = Unit;
                        }
                    }
                    counterList.Add(CR);
                    FromIdx = ToIdx;
                    ItemNo++;
                }
            }
            catch (Exception E)
            {
                // Any failure, including from CounterResult, is rethrown with the number of the
                // item that failed.
                throw new FlagException(FlagExceptionKind.DataParsingFailed, rsDataParsingFailed + "\r\n" + rsItemNo + ": " + ItemNo.ToString(), E);  // Wrong format
            }
        }

        /// <summary>
        /// Checks if the given data buffer contains a complete flag protocol data message.
        /// </summary>
        /// <param name="data">The data buffer containing the incoming data so far.</param>
        /// <returns>True if a data message was fully detected.</returns>
        public static bool IsCompleteDataMessage(ByteBuffer data)
        {
            int ret = IndexOfMessageEnd(data, 0);
            // The end marker must lie past index 0, so a buffer starting with ETX or EOT does not
            // count as complete.
            return ret > 0 && (ret + 1) <= data.Count;
        }

        /// <summary>
        /// Returns the index of the end character (ETX or EOT) of the data message.
        /// </summary>
        /// <param name="data">The data buffer containing the incoming data so far.</param>
        /// <param name="startIndex">Index to start searching from.</param>
        /// <returns>The index of the end character of a possible data container. Returns -1 if no end was found.</returns>
        public static int IndexOfMessageEnd(ByteBuffer data, int startIndex)
        {
            int index = -1;
            if (startIndex >= data.Count)
                return index;
            for (int i = startIndex; i < data.Count; i++)
            {
                // 0x04 is EOT (more blocks follow) and 0x03 is ETX (last block).
                if (data[i] == 0x04 || data[i] == 0x03)
                    return i;
            }

            return index;
        }

        /// <summary>
        /// Parses data messages to create the data containers and retrieve the values.
        /// </summary>
        /// <param name="data">A complete data message.</param>
        /// <param name="index">Index within the data message.  After parsing, this will have moved to the character after the block.</param>
        /// <returns>A datacontainer with parsed information.</returns>
        public static DataSet[] ParseDataMessage(ByteBuffer data, ref int index, out bool isLast)
        {
            isLast = true; // set this to the value read..
            ArrayList result = new ArrayList();

            byte swTemp = GetByte(data, ref index);

            if (swTemp != 0x02)
                throw new FlagException(FlagExceptionKind.DataParsingFailed, "Invalid start of data message.");

            int end = IndexOfMessageEnd(data, index);
            if (end < 0)
                throw new FlagException(FlagExceptionKind.DataParsingFailed, "Incomplete data message.");
            // ETX marks the last block; EOT means more blocks follow.
            isLast = data[end] == FlagFrame.bETX;
            
            // The data between STX and the end marker is split into CR LF lines, each of which may
            // hold several items.
            string ds = data.GetRange(index, end - index).ToString();
            // Move past the end marker and the block check that follows it.
            index = end + 2;
            var dataSets = ds.Split(new string[] { crlfTerminator.ToString() }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in dataSets)
                result.AddRange(DataSet.Parse(item));

            return (DataSet[])result.ToArray(typeof(DataSet));
        }

        /// <summary>
        /// Returns a byte and increments the index.
        /// </summary>
        /// <param name="data">Data buffer.</param>
        /// <param name="index">Index in the data buffer.</param>
        /// <returns>The value.</returns>
        private static byte GetByte(ByteBuffer data, ref int index, string callingFunctionName = "")
        {
            if (data is null)
                throw new FlagException(FlagExceptionKind.DataParsingFailed, callingFunctionName + "RawData is null.");
            // Throws instead of reading past the end when index has reached the buffer length.
            if ((data.Count - index) < 1)
                throw new FlagException(FlagExceptionKind.DataParsingFailed, callingFunctionName + "Invalid data length.");

            byte result = data[index];
            ++index;
            return result;
        }

        /// <summary>
        /// Creates commands that fit into max length arguments of the meter.
        /// </summary>
        /// <param name="cmdIdentifier">The command identifier, i.e. 'P' for a password command.</param>
        /// <param name="address">The address.</param>
        /// <param name="value">The value.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="maxMsqLength">Maximum length of the data part of one command.</param>
        /// <returns>The command frames ready to be sent.</returns>
        public static ByteBuffer[] CreateCommands(string cmdIdentifier, string address, string value, string unit = "", int maxMsqLength = Int32.MaxValue)
        {
            var commands = new System.Collections.Generic.List<ByteBuffer>();
            var dataSets = DataSet.Create(address, value, unit, maxMsqLength);

            for (int i = 0; i < dataSets.Length; ++i)
            {
                var bytes = new ByteBuffer();
                // Frame layout: SOH, command identifier, optional STX plus data, ETX on the last
                // frame or EOT before it, then the block check computed over everything after SOH.
                bytes.Add(FlagFrame.bSOH);
                bytes.Add(cmdIdentifier);
                string s = dataSets[i].Create();
                if (!string.IsNullOrEmpty(s))
                {
                    bytes.Add(FlagFrame.bSTX);
                    bytes.Add(s);
                }
                // Set as last frame if last case
                bytes.Add((i == dataSets.Length - 1) ? FlagFrame.bETX : FlagFrame.bEOT);
                bytes.Add(GetBCC(bytes));
                commands.Add(bytes);
            }

            return commands.ToArray();
        }

        #region Resources

        /// <summary>Wrong response data.</summary>
        public static string rsWrongDataFormat
        {
            get
            {
                return rm.GetString("WrongDataFormat");
            }
        }

        /// <summary>Data parsing failed.</summary>
        public static string rsDataParsingFailed
        {
            get
            {
                return rm.GetString("DataParsingFailed");
            }
        }

        /// <summary>ItemNo</summary>
        public static string rsItemNo
        {
            get
            {
                return rm.GetString("ItemNo");
            }
        }

        #endregion

        #region Fields

        /// <summary>The cr lf terminator.</summary>
        public static byte[] bCRLF = { 0x0D, 0x0A };

        /// <summary>The readout terminator.</summary>
        public static ByteBuffer bReadoutTerminator = new ByteBuffer("!\r\n" + (char)FlagFrame.bETX);

        /// <summary>The crlf terminator.</summary>
        public static ByteBuffer crlfTerminator = new ByteBuffer("\r\n");


        /// <summary>Resource manager</summary>
        private static ResourceManager rm = new CompactResourceManager(typeof(FlagFrame));
        #endregion
    }
}
