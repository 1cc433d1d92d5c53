namespace SelmeVia.Protocols.Hdlc
{
    public static class HdlcControlField
    {
        /// <summary>
        /// Sequence numbers are cut to three bits, so they wrap modulo 8 and 8 becomes 0. Example:
        /// receiveNo 3, poll true and sendNo 5 give 0x60 | 0x10 | 0x0A = 0x7A.
        /// </summary>
        public static byte Create_I(byte receiveNo, bool poll, byte sendNo)
        {
            byte controlField;

            controlField = (byte)((receiveNo & 0x07) << 5);
            if (poll)
                controlField |= 0x10;
            controlField |= (byte)((sendNo & 0x7) << 1);

            return (controlField);
        }

        /// <summary>
        /// Reverses Create_I. The poll bit comes back as final because one bit carries both
        /// meanings, so 0x7A yields receiveNo 3, final true and sendNo 5.
        /// </summary>
        public static void Parse_I(byte controlField, out byte receiveNo, out bool final, out byte sendNo)
        {
            if (!Check_I(controlField))
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcControlField.Parse_I: HDLC frame of type I expected.");

            receiveNo = (byte)((controlField >> 5) & 0x07);
            final = (((controlField >> 4) & 0x01) == 1);
            sendNo = (byte)((controlField >> 1) & 0x07);
        }

        public static bool Check_I(byte controlField)
        {
            return ((controlField & 0x01) == 0x00);
        }

        public static bool Check_I(byte controlField, out byte sendNo)
        {
            sendNo = 0;
            if ((controlField & 0x01) == 0x00)
            {
                sendNo = (byte)((controlField >> 1) & 0x07);
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Example: receiveNo 2 with poll gives 0x40 | 0x10 | 0x01 = 0x51. The low nibble 0x01 is
        /// the pattern Check_RR looks for.
        /// </summary>
        public static byte Create_RR(byte receiveNo, bool poll)
        {
            byte controlField;

            controlField = (byte)((receiveNo & 0x07) << 5);
            if (poll)
                controlField |= 0x10;
            controlField |= 0x01;

            return (controlField);
        }

        public static void Parse_RR(byte controlField, out byte receiveNo, out bool final)
        {
            if (!Check_RR(controlField))
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcControlField.Parse_RR: HDLC frame of type RR expected.");

            receiveNo = (byte)((controlField >> 5) & 0x07);
            final = (((controlField >> 4) & 0x01) == 1);
        }

        /// <summary>
        /// The mask leaves out bit 4 and the receive number, so RR matches any poll state and any
        /// sequence number.
        /// </summary>
        public static bool Check_RR(byte controlField)
        {
            return ((controlField & 0x0F) == 0x01);
        }

        public static byte Create_REJ(byte receiveNo, bool poll)
        {
            byte controlField;

            controlField = (byte)((receiveNo & 0x07) << 5);
            if (poll)
                controlField |= 0x10;
            // The low nibble 0x09 separates REJ from RR (0x01) and RNR (0x05), which share the
            // same upper layout.
            controlField |= 0x09;

            return (controlField);
        }

        public static void Parse_REJ(byte controlField, out byte receiveNo, out bool final)
        {
            if (!Check_REJ(controlField))
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcControlField.Parse_REJ: HDLC frame of type REJ expected.");

            receiveNo = (byte)((controlField >> 5) & 0x07);
            final = (((controlField >> 4) & 0x01) == 1);
        }

        public static bool Check_REJ(byte controlField)
        {
            return ((controlField & 0x0F) == 0x09);
        }

        public static byte Create_RNR(byte receiveNo, bool poll)
        {
            byte controlField;

            controlField = (byte)((receiveNo & 0x07) << 5);
            if (poll)
                controlField |= 0x10;
            controlField |= 0x05;

            return (controlField);
        }

        public static void Parse_RNR(byte controlField, out byte receiveNo, out bool final)
        {
            if (!Check_RNR(controlField))
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcControlField.Parse_RNR: HDLC frame of type RNR expected.");

            receiveNo = (byte)((controlField >> 5) & 0x07);
            final = (((controlField >> 4) & 0x01) == 1);
        }

        public static bool Check_RNR(byte controlField)
        {
            return ((controlField & 0x0F) == 0x05);
        }

        /// <summary>
        /// Produces 0x83, or 0x93 when poll is set.
        /// </summary>
        public static byte Create_SNRM(bool poll)
        {
            byte controlField;

            controlField = 0x80;
            if (poll)
                controlField |= 0x10;
            controlField |= 0x03;

            return (controlField);
        }

        /// <summary>
        /// Requires top bits 100 and low nibble 0x03, which are the bytes Create_SNRM produces,
        /// with or without poll.
        /// </summary>
        public static bool Check_SRNM(byte controlField)
        {
            return ((controlField >> 5 == 4) && ((controlField & 0x0F) == 0x03));
        }

        /// <summary>
        /// Produces 0x43, or 0x53 when poll is set.
        /// </summary>
        public static byte Create_DISC(bool poll)
        {
            byte controlField;

            controlField = 0x40;
            if (poll)
                controlField |= 0x10;
            controlField |= 0x03;

            return (controlField);
        }

        public static bool Check_DISC(byte controlField)
        {
            return ((controlField >> 5 == 2) && ((controlField & 0x0F) == 0x03));
        }

        public static void Parse_UA(byte controlField, out bool final)
        {
            if (!Check_UA(controlField))
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcControlField.Parse_UA: HDLC frame of type UA expected.");

            final = (((controlField >> 4) & 0x01) == 1);
        }

        public static bool Check_UA(byte controlField)
        {
            // Accepts 0x63 and 0x73.
            return ((controlField >> 5 == 3) && ((controlField & 0x0F) == 0x03));
        }

        public static void Parse_DM(byte controlField, out bool final)
        {
            if (!Check_DM(controlField))
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcControlField.Parse_DM: HDLC frame of type DM expected.");

            final = (((controlField >> 4) & 0x01) == 1);
        }

        public static bool Check_DM(byte controlField)
        {
            // Accepts 0x0F and 0x1F. The low nibble 0x0F is what keeps DM apart from UI, which has
            // the same clear top bits.
            return ((controlField >> 5 == 0) && ((controlField & 0x0F) == 0x0F));
        }

        public static void Parse_RD(byte controlField, out bool final)
        {
            if (!Check_RD(controlField))
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcControlField.Parse_RD: HDLC frame of type RD expected.");

            final = (((controlField >> 4) & 0x01) == 1);
        }

        public static bool Check_RD(byte controlField)
        {
            // Tests the same top bits and low nibble as Check_DISC, so both methods accept 0x43
            // and 0x53.
            return ((controlField >> 5 == 2) && ((controlField & 0x0F) == 0x03));
        }

        public static void Parse_FRMR(byte controlField, out bool final)
        {
            if (!Check_FRMR(controlField))
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcControlField.Parse_FRMR: HDLC frame of type FRMR expected.");

            final = (((controlField >> 4) & 0x01) == 1);
        }

        public static bool Check_FRMR(byte controlField)
        {
            // Accepts 0x87 and 0x97. The low nibble 0x07 separates FRMR from SNRM, which shares
            // its top bits.
            return ((controlField >> 5 == 4) && ((controlField & 0x0F) == 0x07));
        }

        public static byte Create_Test(bool poll)
        {
            byte controlField;

            // 0xE3 already holds the top bits 111 and the low nibble 0x03 that Check_Test
            // requires; poll only adds bit 4.
            controlField = 0xE3;
            if (poll)
                controlField |= 0x10;

            return (controlField);
        }

        public static void Parse_Test(byte controlField, out bool final)
        {
            if (!Check_Test(controlField))
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcControlField.Parse_Test: HDLC frame of type Test expected.");

            final = (((controlField >> 4) & 0x01) == 1);
        }

        public static bool Check_Test(byte controlField)
        {
            return ((controlField >> 5 == 7) && ((controlField & 0x0F) == 0x03));
        }

        public static byte Create_UI(bool poll)
        {
            byte controlField;

            // UI is the unnumbered pattern with all top bits clear, so the byte is 0x03, or 0x13
            // with poll.
            controlField = 0x03;
            if (poll)
                controlField |= 0x10;

            return (controlField);
        }

        public static void Parse_UI(byte controlField, out bool final)
        {
            if (!Check_UI(controlField))
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcControlField.Parse_UI: HDLC frame of type UI expected.");

            final = (((controlField >> 4) & 0x01) == 1);
        }

        public static bool Check_UI(byte controlField)
        {
            return ((controlField >> 5 == 0) && ((controlField & 0x0F) == 0x03));
        }

        public static bool IsPollBitSet(byte controlField)
        {
            return ((controlField & 0x10) == 0x10);
        }

        /// <summary>
        /// Changes the caller's variable in place through ref and leaves every other bit unchanged.
        /// </summary>
        public static void SetPollBit(ref byte controlField)
        {
            controlField = (byte)(controlField | 0x10);
        }

        /// <summary>
        /// Returns the name of the first check that matches, adding the sequence numbers for I, RR,
        /// RNR and REJ. It returns null when nothing matches, for example 0x23. The Parse calls
        /// here cannot throw, because each runs only after its own check has succeeded.
        /// </summary>
        public static string DisplayFrameType(byte controlField)
        {
            byte receiveNo;
            byte sendNo;
            bool final;

            if (Check_I(controlField))
            {
                Parse_I(controlField, out receiveNo, out final, out sendNo);
                return ($"I({receiveNo}, {sendNo})");
            }
            if (Check_RR(controlField))
            {
                Parse_RR(controlField, out receiveNo, out final);
                return ($"RR({receiveNo})");
            }
            if (Check_RNR(controlField))
            {
                Parse_RNR(controlField, out receiveNo, out final);
                return ($"RNR({receiveNo})");
            }
            if (Check_SRNM(controlField))
                return ("SRNM");
            if (Check_DISC(controlField))
                return ("DISC");
            if (Check_UA(controlField))
                return ("UA");
            if (Check_DM(controlField))
                return ("DM");
            if (Check_FRMR(controlField))
                return ("FRMR");
            if (Check_UI(controlField))
                return ("UI");
            if (Check_Test(controlField))
                return ("Test");
            if (Check_REJ(controlField))
            {
                Parse_REJ(controlField, out receiveNo, out final);
                return ($"REJ({receiveNo})");
            }
            if (Check_RD(controlField))
                return ("RD");

            return (null);
        }
    }
}
