/*
 * Builds and parses DLMS application-layer messages as byte buffers: the AARQ and release request
 * that open and close an association, read, write, get, set and action requests with their
 * block-split forms, and the matching responses, the AARE, service errors and notifications.
 * Encoders append tag bytes, BER lengths and the raw bytes of DlmsType values to a ByteBuffer. The
 * splitting helpers cut one encoded body into blocks sized by DlmsFramesLength estimates so that
 * each request fits the negotiated PDU size. Parsers share one pattern: they take the buffer and a
 * ref index, read forward and leave the index after what they consumed, so readers such as
 * getNextData can be chained and can recurse into arrays, structures and compact arrays.
 * Parse_AARE also writes the server's system title, certificate and challenge into the
 * DlmsDataSecurity settings it is given. Every member is static, and the only stored state is the
 * resource manager that supplies error texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Static class containing encoding and decoding method for DLMS frames.
    /// </summary>
    public static class DlmsFrame
    {
        /// <summary>
        /// Writes the type tag byte from DlmsType.GetTypeTag and then the body from CreateRawtData.
        /// Arrays and structures call back here for each item, so every nested value carries its
        /// own tag. For example, an unsigned value (tag 0x11) whose raw data is the single byte 05
        /// becomes 11 05.
        /// </summary>
        public static ByteBuffer CreateRawDataWithTag(DlmsType value)
        {
            var buff = new ByteBuffer();
            buff.Add(DlmsType.GetTypeTag(value));
            buff.Add(CreateRawtData(value));
            return buff;
        }

        /// <summary>
        /// Creates the DLMS frame from data object.
        /// </summary>
        /// <param name="value">New data value</param>
        public static ByteBuffer CreateRawtData(DlmsType value)
        {
            // The body layout depends only on the tag: fixed-size types are written as their raw
            // bytes with no length, strings get a byte count in front, bit strings a bit count,
            // and arrays and structures an item count followed by tagged items.
            var typeTag = DlmsType.GetTypeTag(value);
            switch (typeTag)
            {
                case 0x00: //null-data
                case 0x03: //boolean
                case 0x05: //double-long
                case 0x06: //double-long-unsigned
                case 0x0D: //bcd
                case 0x0F: //integer
                case 0x10: //long
                case 0x11: //unsigned
                case 0x12: //long-unsigned
                case 0x14: //long64
                case 0x15: //long64-unsigned
                case 0x16: //enum
                case 0x17: //float32
                case 0x18: //float64
                case 0x19: //date-time
                case 0x1A: //date
                case 0x1B: //time
                    // Fixed-size types need no length prefix because getNextData knows each size
                    // from the tag alone, for example 4 bytes for double-long and 12 for
                    // date-time.
                    return (value as DlmsTypeSimple).ValueAsRawData;
                case 0x09: //octet-string
                case 0x0A: //visible-string
                case 0x0C: //utf8-string
                    var s = value as DlmsTypeSimple;
                    // Octet, visible and UTF-8 strings vary in size, so Frame.CreateDataWithLength
                    // puts the byte count in front. getNextData reads them back with
                    // GetNextDataWithVariableLength.
                    return Frame.CreateDataWithLength(s.ValueAsRawData);
                case 0x04: //bit-string
                    var bs = value as DlmsTypeSimple;
                    var buff = new ByteBuffer();
                    // The bit-string length counts bits, not bytes, so here it is always a
                    // multiple of 8: a 2-byte value is written with length 16. A 12-bit string
                    // read by getNextDataWithVariableLengthForBitString comes back as 2 bytes and
                    // is written out again as 16 bits.
                    buff.Add(BerEncoding.CreateVariableLength(bs.ValueAsRawData.Count * 8));
                    buff.Add(bs.ValueAsRawData);
                    return buff;
                case 0x01: //array
                case 0x02: //structure
                    ByteBuffer buf = new ByteBuffer();
                    DlmsType[] arr = null;
                    // An empty array or structure is written as a count of 0 with no items.
                    // ValueAsArray is read only when Count is above zero.
                    if ((value as DlmsTypeComplex).Count > 0)
                        arr = (value as DlmsTypeComplex).ValueAsArray;
                    else
                        arr = new DlmsType[0];
                    // The item count is BER encoded, so more than 127 items take a length of more
                    // than one byte.
                    buf.Add(BerEncoding.CreateVariableLength(arr.Length));
                    foreach (var item in arr)
                    {
                        // Recursion through CreateRawDataWithTag gives each item its own tag, so
                        // arrays of structures and deeper nestings are encoded the same way at
                        // every level.
                        var itemBuf = CreateRawDataWithTag(item);
                        buf.Add(itemBuf);
                    }
                    return buf;
                // Any tag not listed above throws a DlmsException. This includes floating-point
                // (0x07), compact array (0x13) and don't-care (0xFF), even though getNextData can
                // read them.
                default:
                    throw new DlmsException("Creating of raw data of type " + value.TypeName + " is not supported.");
            }
        }

        /// <summary>
        /// Parses the three-letter meter manufacturer string from a meter identification value string.
        /// </summary>
        public static string ParseMeterManufacturer(string value)
        {
            // A null or short value is rejected with InvalidDataFormat before Substring could
            // throw its own exception.
            if (value == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsFrame.ParseMeterManufacturer: Value is null.");

            if (value.Length < 3)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsFrame.ParseMeterManufacturer: Invalid value length (" + value + ").");

            // Exactly three characters are enough and return the whole string. For "ABC12345" the
            // result is "ABC".
            return value.Substring(0, 3);
        }

        /// <summary>
        /// Parses the meter ID from a meter identification value string.
        /// </summary>
        public static string ParseMeterId(string value)
        {
            if (value == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsFrame.ParseMeterId: Value is null.");

            // Unlike ParseMeterManufacturer, exactly three characters are rejected here, so the
            // returned ID is never empty. For "ABC12345" the result is "12345".
            if (value.Length <= 3)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsFrame.ParseMeterId: Invalid value length (" + value + ").");

            return value.Substring(3);
        }

        /// <summary>
        /// Creates the DLMS AARQ frame.
        /// </summary>
        public static ByteBuffer CreateAARQ(
            DlmsDataSecuritySettings security,
            DlmsParameters dlmsParameters,
            DlmsApplicationNameContextId appContextId)
        {
            // Fields are appended in rising context tag number: application-context-name [1] as
            // 0xA1, calling-AP-title [6] as 0xA6, calling-AE-qualifier [7] as 0xA7,
            // acse-requirements [10] as 0x8A, mechanism-name [11] as 0x8B,
            // calling-authentication-value [12] as 0xAC and user-information [30] as 0xBE. The
            // order of these appends is the order of the fields on the wire.
            var buff = createApplicationContextNameFiled(appContextId);

            // With no security, the AARQ holds only the application context name, the
            // calling-AP-title when ciphering is used, and user information.
            // Add calling-AP-title.
            if (security.DataAccessSecurityLevel >= DlmsSecurityType.HighLevelSecurityGMAC || security.EncryptRequest || security.EncryptResponse || security.AuthentizeRequest || security.AuthentizeResponse)
            {
                // The client system title is sent whenever any protection flag is set or the level
                // is HighLevelSecurityGMAC or above. It goes out as an octet string (0x04) inside
                // 0xA6.
                buff.Add(createCallingApTitle(security.ClientSysTitleHex));
            }
            // Everything in this block is left out when no authentication is used, so such an AARQ
            // has no acse-requirements, mechanism name or authentication value.
            if (security.DataAccessSecurityLevel != DlmsSecurityType.None)
            {
                // The client signing certificate is placed in the calling-AE-qualifier only for
                // ECDSA with ExchangeCertificates set. At every other level the qualifier is
                // omitted.
                if (security.DataAccessSecurityLevel == DlmsSecurityType.HighLevelSecurityECDSA && security.ExchangeCertificates)
                {
                    buff.Add(createCallingAeQualifier(security));

                }

                // The acse-requirements bit string is built with 7 unused bits and one used bit;
                // see createAsceRequirementsField.
                buff.Add(createAsceRequirementsField(7));
                buff.Add(createAutenticationMechanismName(security.DataAccessSecurityLevel));
                // The empty default remains for a level that is neither LowLevelSecurity nor at or
                // above HighLevelSecurity, so the authentication value field is still written,
                // built from an empty string. A null LLSPassword or CtoS reaches
                // createAuthenticationValue and raises InvalidSecuritySettings there.
                string authValue = "";
                if (security.DataAccessSecurityLevel == DlmsSecurityType.LowLevelSecurity)
                {
                    //Add pw to calling-authentication-value.
                    authValue = security.LLSPassword;
                }
                else if (security.DataAccessSecurityLevel >= DlmsSecurityType.HighLevelSecurity)
                {
                    //Add CtoS to calling-authentication-value.
                    authValue = security.CtoS;
                }
                buff.Add(createAuthenticationValue(authValue));
            }

            // User information is added at every security level. It carries the initiate request
            // with the proposed conformance block, and createUserInformationField may protect it.
            buff.Add(createUserInformationField(dlmsParameters, security));
            // Tag 0x60 with the total length is wrapped around all collected fields to form the
            // complete AARQ.
            return Frame.CreateDataWithTagAndLength(0x60, buff);
        }

        #region PrivateAARQMethods

        /// <summary>
        /// Create the application context name field.
        /// </summary>
        private static ByteBuffer createApplicationContextNameFiled(DlmsApplicationNameContextId appContextId)
        {
            // Six fixed prefix bytes and the context id as the seventh form the object identifier
            // content. parseApplicationContextName later returns the last byte of the same field
            // in the AARE, and Parse_AARE compares it with this appContextId.
            var buff = new ByteBuffer();
            buff.Add(0x60);
            buff.Add(0x85);
            buff.Add(0x74);
            buff.Add(0x05);
            buff.Add(0x08);
            buff.Add(0x01);
            buff.Add(appContextId.Value);
            //Application context name. 0xA1 (tag) 0x09 (length) 0x06 0x07 0x60 0x85 0x74 0x05 0x08 0xXX
            return Frame.CreateDataWithTagAndLength(0xA1, Frame.CreateDataWithTagAndLength(0x06, buff));
        }

        /// <summary>
        /// Create the calling AP title field.
        /// </summary>
        private static ByteBuffer createCallingApTitle(ByteBuffer apTitle)
        {
            // Two wraps: the title bytes become an octet string (0x04 with its length), which then
            // sits inside the 0xA6 field. parseApTitle reads the server's title with the same
            // nesting under 0xA4.
            return Frame.CreateDataWithTagAndLength(0xA6, Frame.CreateDataWithTagAndLength(0x04, apTitle));
        }

        /// <summary>
        /// Create the calling AE qualifier.
        /// </summary>
        private static ByteBuffer createCallingAeQualifier(DlmsDataSecuritySettings security)
        {
            // Same nesting as the AP title: the certificate bytes go into an octet string inside
            // 0xA7. The certificate is inserted as given, and its content is not checked here.
            return Frame.CreateDataWithTagAndLength(0xA7, Frame.CreateDataWithTagAndLength(0x04, security.ClientSigningCertificate));
        }

        /// <summary>
        /// Create authentication value.
        /// </summary>
        private static ByteBuffer createAuthenticationValue(string authValue)
        {
            // A null password or challenge means the settings lack the value the chosen mechanism
            // needs, so InvalidSecuritySettings is raised before any bytes are built. An empty
            // string is accepted.
            if (authValue == null)
                throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, rsAuthValueNotSet);

            // The text becomes raw bytes through DlmsTypeOctetString, is tagged 0x80 and is then
            // wrapped in 0xAC.
            return Frame.CreateDataWithTagAndLength(0xAC, Frame.CreateDataWithTagAndLength(0x80, new DlmsTypeOctetString(authValue).ValueAsRawData));
        }
        
        /// <summary>
        /// Create the ASCE requirement field.
        /// </summary>
        private static ByteBuffer createAsceRequirementsField(byte unusedBitsCount)
        {
            // In the bit-string content, the first byte gives the number of unused bits (7 from
            // CreateAARQ), and the next byte 0x80 sets only its top bit, so exactly one
            // requirement bit is sent. With a one-byte length the field is 8A 02 07 80.
            var buff = new ByteBuffer();
            buff.Add(unusedBitsCount);
            buff.Add(0x80);//AssociationRequirements are used.
            return Frame.CreateDataWithTagAndLength(0x8A, buff);
        }

        /// <summary>
        /// Create the field for the authentication mechanism name.
        /// </summary>
        /// <remarks>
        ///  Only mandatory fields for the used type of authentication mechanism are added.
        /// </remarks>
        private static ByteBuffer createAutenticationMechanismName(DlmsSecurityType security)
        {
            // The mechanism id is the DlmsSecurityType value cast to byte, so the enum's numeric
            // values must match the mechanism ids. Parse_AARE checks the mechanism name the server
            // returns against the same cast.
            var buff = new ByteBuffer();
            buff.Add(0x60);
            buff.Add(0x85);
            buff.Add(0x74);
            buff.Add(0x05);
            buff.Add(0x08);
            buff.Add(0x02);
            buff.Add((byte)security);
            //Mechanism name. 0x8B (tag) 0x07 (length) 0x60 0x85 0x74 0x05 0x08 0x02 0xXX
            return Frame.CreateDataWithTagAndLength(0x8B, buff);
        }



        /// <summary>
        /// Create the user-information field.
        /// </summary>
        private static ByteBuffer createUserInformationField(DlmsParameters dlmsParameters, DlmsDataSecuritySettings security)
        {
            // Both checks raise InvalidRequest before any bytes are built. The conformance block
            // holds the proposed xDLMS settings, so it must be present.
            if (dlmsParameters == null)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_AARQ: DlmsParameters is null.");

            if (dlmsParameters.ConformanceBlock == null)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_AARQ: ConformanceBlock is null.");

            // Any ciphering or authentication flag counts as key agreement, and only then can a
            // dedicated key be sent.
            bool encryptKeyAgreement = security.EncryptRequest || security.EncryptResponse || security.AuthentizeRequest || security.AuthentizeResponse;

            // userInfo is the dedicated key only for protected sessions using
            // CipheringType.WithDedicatedKey. In every other case it is null and the initiate
            // request is built without a key.
            ByteBuffer userInfo = encryptKeyAgreement && security.CipheringType == CipheringType.WithDedicatedKey ? security.EKdedicated : null;

            // Add initiateRequest
            var initReq = (ByteBuffer)new byte[] { 0x01 } + dlmsParameters.Create_InitiateRequest(userInfo);
            // A request that carries the dedicated key is always protected, whatever EncryptAARQ
            // says. A copy of the settings is given AuthentizeRequest, EncryptRequest and
            // CipheringType.WithGlobalKey before Protect is called, so the global key protects the
            // request that carries the dedicated key.
            if (userInfo != null)//Dedicated key is used.
            {
                var security2 = new DlmsDataSecurity();
                security2.Settings.Import(security);
                security2.Settings.AuthentizeRequest = true;
                security2.Settings.EncryptRequest = true;
                security2.Settings.CipheringType = CipheringType.WithGlobalKey;

                initReq = security2.Protect(initReq);
            }
            else if (security.EncryptAARQ)
            {
                var security2 = new DlmsDataSecurity();
                security2.Settings.Import(security);
                //Encrypt with global encryption key.
                initReq = security2.Protect(initReq);
            }
            //Conformance block contains the proposed xDLMS settings.   
            return Frame.CreateDataWithTagAndLength(0xBE, Frame.CreateDataWithTagAndLength(0x04, initReq));
        }


        #endregion

        /// <summary>
        /// Builds the release request: the reason field 80 01 00, followed by the same
        /// user-information field as the AARQ, all under tag 0x62. The same null checks and
        /// protection rules therefore apply to the release.
        /// </summary>
        public static ByteBuffer CreateAARLRQ(DlmsParameters dlmsParameters, DlmsDataSecuritySettings security)
        {
            ByteBuffer buff = new ByteBuffer();
            //Reason [0x80 01 00 = Normal]
            buff.Add(0x80);
            buff.Add(0x01);
            buff.Add(0x00);
            // The ByteBuffer + operator joins the reason bytes and the user-information field
            // before the outer tag and length are added.
            return Frame.CreateDataWithTagAndLength(0x62, buff + createUserInformationField(dlmsParameters, security));
        }

        /// <summary>
        /// Creates the read request.
        /// </summary>
        public static ByteBuffer Create_ReadRequest(CosemVariableDescriptorWithSelection[] variableSpecifications)
        {
            //value	==	CHOICE
            //{
            //	-- variable-access-specification
            //	[4]
            //		IMPLICIT SEQUENCE OF
            //		Variable-access-specification
            if (variableSpecifications == null)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_ReadRequest: VariableSpecifications is null.");

            // Null and empty lists both raise InvalidRequest, so a request with a count of 0 and
            // no specifications is never built.
            if (variableSpecifications.Length == 0)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_ReadRequest: VariableSpecifications is empty.");

            // The result is 0x05, a BER count and each specification from Create, with no overall
            // length around them.
            var buff = new ByteBuffer();
            buff.Add(0x05);
            buff.Add(BerEncoding.CreateVariableLength(variableSpecifications.Length));

            foreach (var item in variableSpecifications)
            {
                buff.Add(item.Create());
            }

            return buff;
        }

        /// <summary>
        /// Creates the read request for next data blocks.
        /// </summary>
        public static ByteBuffer Create_ReadRequestNext(UInt16 blockNumber)
        {
            //choice = 05
            //length = 01
            //block-number-access = 05
            //blockNumber = 02 bytes            
            var buff = new ByteBuffer();
            // The layout is fixed at five bytes: 05 01 05, then the block number with the high
            // byte first. Block 258 (0x0102) gives 05 01 05 01 02.
            buff.Add(0x05);
            // A count of one always fits in a single BER byte, which keeps the frame at five
            // bytes.
            buff.Add(BerEncoding.CreateVariableLength(1));            
            buff.Add(0x05);
            buff.Add((byte)(blockNumber>>8));
            buff.Add((byte)blockNumber);
            return buff;
        }

        /// <summary>
        /// Gets the pdu and returns the part of it that fits the PDU size.
        /// </summary>
        /// <param name="maxPDUSize">Maximum PDU size supported by the server.</param>
        /// <param name="multipleReferences">Is it a multiple referneces response.</param>
        /// <param name="variables">All attributes to read</param>
        /// <returns>The variables that fits to PDU.</returns>
        public static CosemVariableDescriptorWithSelection[] GetNextAttributesForReadRequest(UInt16 maxPDUSize, bool multipleReferences, ref CosemVariableDescriptorWithSelection[] variables)
        {
            // Picks the longest prefix of variables that fits one request and removes it from the
            // ref array, so a caller can loop until variables is empty and send one request per
            // pass.
            int count;
            if (multipleReferences)
            {
                int len = 0;
                for (count = 0; count < variables.Length; ++count)
                {
                    //actual data [1 byte tag  + PDU size bytes ] + total PDU len, with this item;
                    //the first item is always taken
                    if (count > 0 && 1 + Frame.CreateVariableLengthSize(count + 1) + len + variables[count].GetSizeInBytes() > maxPDUSize)
                    {
                        break;
                    }
                    len += variables[count].GetSizeInBytes();
                }
            }
            else
            {
                // Without multiple references each call returns exactly one item.
                count = 1;
            }
            // vars receives the first count items and bytesLeft the rest. Assigning bytesLeft to
            // the ref parameter is what advances the caller. With an empty array and
            // multipleReferences set, count is 0 and both results are empty.
            CosemVariableDescriptorWithSelection[] vars = new CosemVariableDescriptorWithSelection[count];
            Array.Copy(variables, vars, count);
            CosemVariableDescriptorWithSelection[] bytesLeft = new CosemVariableDescriptorWithSelection[variables.Length - count];
            Array.Copy(variables, count, bytesLeft, 0, variables.Length - count);
            variables = bytesLeft;
            return vars;
        }

        /// <summary>
        /// Creates the write request.
        /// </summary>
        public static ByteBuffer Create_WriteRequestData(CosemVariableValue[] variables)
        {
            // Null or empty input raises InvalidRequest before any bytes are built.
            if (variables == null)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_WriteRequestData: Variables is null.");

            if (variables.Length == 0)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_WriteRequestData: Variables is empty.");

            // Layout: a count, every variable specification, the same count again, then every
            // value with its type tag. Two variables A and B give 2, spec A, spec B, 2, data A,
            // data B, so each value is paired with its specification by position.
            var buff = new ByteBuffer();
            buff.Add(BerEncoding.CreateVariableLength(variables.Length));

            foreach (var item in variables)
            {
                buff.Add(item.Variable.Create());
            }

            buff.Add(BerEncoding.CreateVariableLength(variables.Length));

            foreach (var item in variables)
                buff.Add(CreateRawDataWithTag(item.Value));

            return buff;
        }

        /// <summary>
        /// Creates the write request.
        /// </summary>
        public static ByteBuffer Create_WriteRequest(CosemVariableValue[] variables)
        {            
            if (variables == null)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_WriteRequest: Variables is null.");

            if (variables.Length == 0)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_WriteRequest: Variables is empty.");

            var buff = new ByteBuffer();
            // 0x06 is placed in front of the body from Create_WriteRequestData.
            // Create_WriteRequestWithDataBlock starts with the same byte for its block form.
            buff.Add(0x06);
            buff.Add(Create_WriteRequestData(variables));
            return buff;
        }

        /// <summary>
        /// Writes the request with next data block.
        /// </summary>
        public static ByteBuffer Create_WriteRequestWithDataBlock(UInt16 blockNumber, ByteBuffer rawData, bool lastBlock)
        {
            //value	==	CHOICE
            //{
            //	-- variable-access-specification
            //	[5]
            //		IMPLICIT SEQUENCE OF
            // list-of-data
            // first byte - 06
            // last byte 07

            //    last-block           BOOLEAN,
            //    block-number         Unsigned32,
            //    raw-data             OCTET STRING
            var buff = new ByteBuffer();
            // The bytes 06, a count of 1 and 07 come first, followed by the block fields.
            buff.Add(0x06);
            buff.Add(BerEncoding.CreateVariableLength(1));

            buff.Add(0x07);

            DlmsTypeBoolean lst = new DlmsTypeBoolean(lastBlock);
            // The last-block flag and block number are written as raw values without type tags, in
            // that order.
            buff.Add(lst.ValueAsRawData);

            DlmsTypeLongUnsigned bn = new DlmsTypeLongUnsigned(blockNumber);
            // The block number is written through DlmsTypeLongUnsigned from the UInt16 parameter.
            // Create_WriteDataBlocks supplies numbers counting from 1.
            buff.Add(bn.ValueAsRawData);

            // A second count of one precedes the single data item.
            buff.Add(BerEncoding.CreateVariableLength(1));

            DlmsTypeOctetString data = new DlmsTypeOctetString(rawData);
            // Unlike the flag and the number, the payload is written with its tag: 0x09, its
            // length and then the bytes of rawData.
            buff.Add(DlmsFrame.CreateRawDataWithTag(data));            
            return buff;
        }

        /// <summary>
        /// Gets the pdu and returns the part of it that fits the PDU size.
        /// </summary>
        /// <param name="maxPDUSize">Maximum PDU size supported by the server.</param>
        /// <param name="variables">All values to write</param>
        /// <param name="ciphered">Is data ciphered.</param>
        /// <param name="authentized">Is data authenticated.</param>
        /// <returns>The variables that fits to PDU.</returns>
        public static ByteBuffer[] Create_WriteDataBlocks(int maxPDUSize, CosemVariableValue[] variables, bool ciphered, bool authentized)
        {
            // The usable payload is the unprotected size for this PDU limit, less 8 bytes of tags
            // and choices, less the bytes of the BER length that will describe the payload. If 120
            // bytes remain after the first step, subtracting 8 leaves 112, and a one-byte length
            // for 112 leaves 111 per block.
            int len = DlmsFramesLength.GetUnprotectedDataLength(maxPDUSize, ciphered, authentized);
            len -= 8; // five tags and choices
            len -= BerEncoding.GetLengthOfVariableLength((uint)len);
            // A limit too small for even one payload byte raises InvalidRequest instead of
            // producing empty blocks.
            if (len <= 0)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_WriteDataBlocks: PDU size is too small to carry one block.");
            // The whole write body is built first and then cut into slices, so a slice can end in
            // the middle of a value.
            ByteBuffer data = Create_WriteRequestData(variables);
            // Ceiling division: 250 bytes at 111 per block give 2 full blocks and 28 bytes over,
            // so 3 blocks; 222 bytes give exactly 2.
            int blocks = data.Count / len;
            if (data.Count % len != 0)
                ++blocks;
            ByteBuffer[] split = new ByteBuffer[blocks];
            for (int pos = 0; pos < blocks; ++pos)
            {
                // Blocks are numbered from 1. The last block takes everything from pos * len to
                // the end and is flagged last; every other block takes exactly len bytes. With 250
                // bytes at 111, blocks 1 and 2 hold 111 bytes each and block 3 holds 28.
                if (pos + 1 == blocks)
                    //Last block.
                    split[pos] = Create_WriteRequestWithDataBlock((ushort)(pos + 1), data.GetRange(pos * len), true);
                else
                    split[pos] = Create_WriteRequestWithDataBlock((ushort)(pos + 1), data.GetRange(pos * len, len), false);
            }
            return split;
        }

        /// <summary>
        /// Creates the DLMS Get request normal.
        /// </summary>
        public static ByteBuffer Create_GetRequestNormal(byte invokeIdAndPriority, CosemAttributeDecsriptorWithSelection attribute)
        {
            if (attribute == null)            
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_GetRequestNormal: Attribute is null.");
            
            var buff = new ByteBuffer();
            // Layout: C0 01, the invoke-id-and-priority byte, then the bytes from
            // attribute.Create().
            buff.Add(0xC0);
            buff.Add(0x01);
            buff.Add(invokeIdAndPriority);
            buff.Add(attribute.Create());
            return buff;
        }

        /// <summary>
        /// Creates the DLMS Get request for next data block.
        /// </summary>
        public static ByteBuffer Create_GetRequestNext(byte invokeIdAndPriority, UInt32 blockNumber)
        {
            //void	::=	CHOICE
            //{
            //  get - request
            // [ 192 ]
            //    IMPLICIT	SEQUENCE
            //{	
            //	CHOICE
            //	type	Get - Request_
            // [1]
            //		IMPLICIT	SEQUENCE
            //        {	Invoke ID and Priority }
            //}	|		9
            //	CHOICE
            //		get - request
            //   [192]
            //        IMPLICIT	SEQUENCE
            //		{	CHOICE	
            //			get - request - next
            //   [2]
            //				IMPLICIT	SEQUENCE
            //				{	Invoke ID and Priority
            //					Block number
            var buff = new ByteBuffer();
            // Seven bytes in all: C0 02, the invoke byte, then the 32-bit block number with the
            // high byte first. Block 3 gives C0 02, the invoke byte, 00 00 00 03.
            buff.Add(0xC0);
            buff.Add(0x02);
            buff.Add(invokeIdAndPriority);
            buff.Add((byte)(blockNumber >> 24));
            buff.Add((byte)(blockNumber >> 16));
            buff.Add((byte)(blockNumber >> 8));
            buff.Add((byte)blockNumber);
            return buff;
        }

        /// <summary>
        /// Creates the DLMS Get request with list.
        /// </summary>
        public static ByteBuffer Create_GetRequestWithList(byte invokeIdAndPriority, CosemAttributeDecsriptorWithSelection[] attributes)
        {
            //void	::=	CHOICE
            //{
            //  get - request
            // [ 192 ]
            //    IMPLICIT	SEQUENCE
            //{	
            //	CHOICE
            //		get - request
            //   [192]
            //        IMPLICIT	SEQUENCE
            //		{	CHOICE
            // get - request - with - list
            // [3]
            //					IMPLICIT	SEQUENCE
            //					{	Invoke ID and Priority
            //						SEQUENCE OF	Cosem - Attribute - Descriptor - With - Selection
            //					}
            //		}
            //}	

            if (attributes == null)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_GetRequestWithList: Attributes is null.");

            if (attributes.Length == 0)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_GetRequestWithList: Attributes is empty.");

            // C0 03, the invoke byte, a BER count and each descriptor in turn. The answer is a
            // list response, which parse_GetResponseWithList reads.
            var buff = new ByteBuffer();
            buff.Add(0xC0);
            buff.Add(0x03);
            buff.Add(invokeIdAndPriority);
            buff.Add(BerEncoding.CreateVariableLength(attributes.Length));
            foreach (var attribute in attributes)
                buff.Add(attribute.Create());

            return buff;
        }

        /// <summary>
        /// Gets the pdu and returns the part of it that fits the PDU size.
        /// </summary>
        /// <param name="maxPDUSize">Maximum PDU size supported by the server.</param>
        /// <param name="multipleReferneces">Is it a multiple referneces response.</param>
        /// <param name="attributes">All attributes to read</param>
        /// <returns>The variables that fits to PDU.</returns>
        public static CosemAttributeDecsriptorWithSelection[] GetNextAttributesForGetRequest(UInt16 maxPDUSize, bool multipleReferneces, ref CosemAttributeDecsriptorWithSelection[] attributes)
        {
            // Same selection as GetNextAttributesForReadRequest, but three bytes are reserved in
            // front instead of one. With maxPDUSize 30, items of 10 bytes and a one-byte count
            // prefix: item 0 is taken, item 1 gives 3 + 1 + 10 + 10 = 24 and is taken, item 2
            // gives 34 and ends the loop, so a third item is left in attributes for the next call.
            int count;
            if (multipleReferneces)
            {
                int len = 0;
                for (count = 0; count < attributes.Length; ++count)
                {
                    // Three bytes are reserved for the get-request tag, the choice and the invoke
                    // id, plus the bytes of the list count. This item must fit too; the first is
                    // always taken.
                    if (count > 0 && 3 + Frame.CreateVariableLengthSize(count + 1) + len + attributes[count].GetSizeInBytes() > maxPDUSize)
                    {
                        break;
                    }
                    len += attributes[count].GetSizeInBytes();
                }
            }
            else
            {
                // A single-reference call always sends one attribute per request.
                count = 1;
            }

            CosemAttributeDecsriptorWithSelection[] vars = new CosemAttributeDecsriptorWithSelection[count];
            Array.Copy(attributes, vars, count);
            CosemAttributeDecsriptorWithSelection[] bytesLeft = new CosemAttributeDecsriptorWithSelection[attributes.Length - count];
            Array.Copy(attributes, count, bytesLeft, 0, attributes.Length - count);
            // Replacing the ref array with the remainder is how the caller advances. Calling again
            // with an empty array and multipleReferneces set returns an empty array.
            attributes = bytesLeft;
            return vars;
        }

        /// <summary>
        /// Creates the DLMS Set request.
        /// </summary>
        public static ByteBuffer Create_SetRequestNormal(byte invokeIdAndPriority, CosemAttributeDecsriptorWithSelection attribute, DlmsType value)
        {
            if (attribute == null)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_SetRequestNormal: Attribute is null.");

            // C1 01, the invoke byte, the descriptor, then the value with its type tag from
            // CreateRawDataWithTag. A value type that CreateRawtData cannot encode throws before
            // anything is returned.
            var buff = new ByteBuffer();
            buff.Add(0xC1);
            buff.Add(0x01);
            buff.Add(invokeIdAndPriority);
            buff.Add(attribute.Create());
            buff.Add(DlmsFrame.CreateRawDataWithTag(value));
            return buff;
        }

        /// <summary>
        /// Creates the DLMS Set request with list.
        /// </summary>
        public static ByteBuffer Create_SetRequestWithList(byte invokeIdAndPriority, CosemAttributeValue[] attributes)
        {
            if (attributes == null)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_SetRequestWithList: Attributes is null.");

            if (attributes.Length == 0)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_SetRequestWithList: Attributes is empty.");

            // Two lists with the same count: first all descriptors, then all tagged values, paired
            // by position as in Create_WriteRequestData.
            var buff = new ByteBuffer();
            buff.Add(0xC1);
            buff.Add(0x04);
            buff.Add(invokeIdAndPriority);
            buff.Add(BerEncoding.CreateVariableLength(attributes.Length));
            foreach (var item in attributes)
            {
                buff.Add(item.Attribute.Create());
            }

            buff.Add(BerEncoding.CreateVariableLength(attributes.Length));
            foreach (var item in attributes)
                buff.Add(CreateRawDataWithTag(item.Value));

            return buff;
        }

        /// <summary>
        /// Creates the DLMS Set request with first data block.
        /// </summary>
        public static ByteBuffer Create_SetRequestWithFirstDatablock(
            byte invokeIdAndPriority, CosemAttributeDecsriptorWithSelection attribute, ByteBuffer rawDataLoad, bool lastBlock)
        {
            // C1 02, the invoke byte and the descriptor, then a Block-SA numbered 1.
            // Create_SetDataBlocks sends the following slices through
            // Create_SetRequestWithDatablock, numbered from 2.
            var buff = new ByteBuffer();
            buff.Add(0xC1);
            buff.Add(0x02);
            buff.Add(invokeIdAndPriority);
            buff.Add(attribute.Create());
            buff.Add(Create_BlockSA(1, lastBlock, rawDataLoad));
            return buff;
        }

        /// <summary>
        /// Creates the DLMS Set request with list and first data block.
        /// </summary>
        public static ByteBuffer Create_SetRequestWithListAndFirstDatablock(
            byte invokeIdAndPriority, CosemAttributeDecsriptorWithSelection[] attributes, ByteBuffer rawDataLoad, bool lastBlock)
        {
            //CHOICE
            //set - request
            //  [ 193 ]
            //        IMPLICIT	SEQUENCE
            //        {	CHOICE
            // set - request -
            //   with - list - and -
            //   first - datablock
            // [5]
            //    IMPLICIT SEQUENCE
            //{	Invoke ID and Priority
            //	SEQUENCE OF Cosem Attribute Descriptor With Selection
            // Block - SA
            //}
            //}

            //{	Block number
            //choice - of -
            //data
            var buff = new ByteBuffer();
            // C1 05, the invoke byte, a count and all descriptors, then Block-SA number 1 carrying
            // the first slice of the encoded values.
            buff.Add(0xC1);
            buff.Add(0x05);
            buff.Add(invokeIdAndPriority);
            buff.Add(BerEncoding.CreateVariableLength(attributes.Length));
            foreach (var attribute in attributes)
                buff.Add(attribute.Create());
            buff.Add(Create_BlockSA(1, lastBlock, rawDataLoad));
            return buff;
        }

        /// <summary>
        /// Creates the DLMS Set request with data block.
        /// </summary>
        public static ByteBuffer Create_SetRequestWithDatablock(byte invokeIdAndPriority, UInt32 blockNumber, ByteBuffer rawDataLoad, bool lastBlock)
        {
            //CHOICE
            //set - request
            //  [ 193 ]
            //        IMPLICIT	SEQUENCE
            //        {	CHOICE
            // set - request -
            //   with - datablock
            // [3]
            //  IMPLICIT SEQUENCE
            //	{	Invoke ID and Priority
            //	Block - SA
            //}
            //}

            //Block - SA::=	SEQUENCE
            //{	Last block
            //Block number
            //choice - of -
            //data
            //}
            var buff = new ByteBuffer();
            // Only C1 03 and the invoke byte precede the Block-SA. The descriptors went in the
            // first block, so later blocks carry data alone.
            buff.Add(0xC1);
            buff.Add(0x03);
            buff.Add(invokeIdAndPriority);
            buff.Add(Create_BlockSA(blockNumber, lastBlock, rawDataLoad));
            return buff;
        }

        /// <summary>
        /// Gets the pdu and returns the part of it that fits the PDU size.
        /// </summary>
        /// <param name="maxPDUSize">Maximum PDU size supported by the server.</param>
        /// <param name="attributes">All attributes to write</param>
        /// <param name="willBeCiphered">Are data ciphered.</param>
        /// <param name="willBeAuthentized">Are data authenticated.</param>
        /// <returns>Split data objects.</returns>
        public static ByteBuffer[] Create_SetDataBlocks(
            int maxPDUSize,
            CosemAttributeValue[] attributes,
            bool willBeCiphered,
            bool willBeAuthentized,
            bool confirmedService)
        {
            // Encodes all values into one buffer and cuts it into slices. The first slice travels
            // in a request that also names the attributes; later slices travel in data-only
            // requests. Each slice is sized with the DlmsFramesLength estimate for its kind of
            // frame.
            List<ByteBuffer> buffs = new List<ByteBuffer>();
            UInt32 blockCounter = 0;
            // Any count other than one, including zero, selects the with-list form, whose data
            // starts with a BER count of the values.
            bool withListRequest = attributes.Length != 1;
            // One invoke-id-and-priority byte is created once and reused for every block.
            var invokeId = DlmsInvokeIdAndPriority.Create(1, confirmedService, true);
            // In the list form the value count leads the data, so it travels in the first slice. A
            // single value is sent with no count.
            ByteBuffer data = withListRequest ? BerEncoding.CreateVariableLength(attributes.Length) : new ByteBuffer();
            foreach (var attr in attributes)
                data.Add(CreateRawDataWithTag(attr.Value));
            //Split data blocks.
            while (data.Count > 0)
            {
                // Each pass takes a slice from the front of data and removes it at the end, so the
                // loop ends once every byte has been placed in a block. blockCounter numbers the
                // blocks from 1.
                int dataBlockCount = 0;
                ++blockCounter;
                // Only the first block names the attributes, so only the first block uses the
                // estimates that include the descriptors.
                if (blockCounter == 1)
                {
                    if (withListRequest)
                    {
                        //If user is written attributes with list.
                        CosemAttributeDecsriptorWithSelection[] tmp;
                        // The descriptors are separated from the values for both the frame-length
                        // estimate and the request itself.
                        tmp = attributes.Select(cav => cav.Attribute).ToArray();
                        // dataBlockCount grows one byte at a time while maxPDUSize is still above
                        // the estimated frame length for the current count and bytes remain. It
                        // stops at the first count whose estimate reaches maxPDUSize, or at the
                        // end of data.
                        while (maxPDUSize > DlmsFramesLength.LenghtOfSetReqWithListAndFirstDataBlock(
                            tmp,
                            dataBlockCount, //Length of sent data.
                            willBeCiphered,
                            willBeAuthentized) &&
                            data.Count > dataBlockCount) { ++dataBlockCount; }
                        // The last-block flag is set when this slice holds all remaining data, so
                        // a body that fits in one frame is sent as a single first block flagged
                        // last.
                        ByteBuffer tmp2 = data.GetRange(0, dataBlockCount);
                        buffs.Add(Create_SetRequestWithListAndFirstDatablock(
                            invokeId,
                            tmp,
                            tmp2,
                            tmp2.Count == data.Count));
                    }
                    else
                    {
                        //If user is wrtting attribute.
                        while (maxPDUSize > DlmsFramesLength.LenghtOfSetReqWithFirstDataBlock(
                            attributes[0].Attribute,
                            dataBlockCount, //Length of sent data.
                            willBeCiphered,
                            willBeAuthentized) &&
                            data.Count > dataBlockCount) { ++dataBlockCount; }
                        // Single-attribute counterpart of the step above: the slice is sized with
                        // LenghtOfSetReqWithFirstDataBlock and sent with the one descriptor.
                        ByteBuffer tmp2 = data.GetRange(0, dataBlockCount);
                        buffs.Add(Create_SetRequestWithFirstDatablock(
                            invokeId,
                            attributes[0].Attribute,
                            tmp2,
                            tmp2.Count == data.Count));
                    }
                }
                else
                {
                    // Later blocks use the data-block estimate, which has no descriptors, so they
                    // can hold more bytes than the first block.
                    while (maxPDUSize > DlmsFramesLength.LenghtOfSetReqWithDataBlock(
                        dataBlockCount, //Length of data is sent
                        willBeCiphered,
                        willBeAuthentized) &&
                        data.Count > dataBlockCount) { ++dataBlockCount; }
                    ByteBuffer tmp = data.GetRange(0, dataBlockCount);
                    // blockCounter is 2 or more here. A last flag on this block means data is
                    // empty after RemoveRange, and the loop stops.
                    buffs.Add(Create_SetRequestWithDatablock(
                        invokeId,
                        blockCounter,
                        tmp,
                        tmp.Count == data.Count));
                }
                // Dropping the sent bytes from the front makes the next GetRange(0, ...) start at
                // the first unsent byte.
                data.RemoveRange(0, dataBlockCount);
            }
            // Requests are returned in sending order. For 300 bytes of data where the estimates
            // allow 120 bytes in the first block and 125 in later ones, the result holds three
            // requests with 120, 125 and 55 bytes, numbered 1, 2 and 3, and only the third is
            // flagged last.
            return buffs.ToArray();
        }

        /// <summary>
        /// Create the block_SA element.
        /// </summary>
        public static ByteBuffer Create_BlockSA(UInt32 blockNumber, bool lastBlock, ByteBuffer rawDataLoad)
        {
            // Block-SA layout: the last-block flag, the 32-bit block number, a BER byte count and
            // the payload, all without type tags. For block 2 with a 3-byte payload, the count
            // byte is 03 and the three payload bytes follow it.
            var buff = new ByteBuffer();
            DlmsTypeBoolean lst = new DlmsTypeBoolean(lastBlock);
            DlmsTypeDoubleLongUnsigned bn = new DlmsTypeDoubleLongUnsigned(blockNumber);

            buff.Add(lst.ValueAsRawData);
            buff.Add(bn.ValueAsRawData);            
            // The length counts the bytes of this slice only, not the whole encoded value.
            buff.Add(BerEncoding.CreateVariableLength(rawDataLoad.Count));
            buff.Add(rawDataLoad);
            return buff;
        }

        /// <summary>
        /// Creates the DLMS Action request.
        /// </summary>
        public static ByteBuffer Create_ActionRequestNormal(byte invokeIdAndPriority, CosemMethodDecsriptorWithParamters methodDescriptor)
        {
            //action-request
            //[195]
            //    IMPLICIT SEQUENCE
            //	{	CHOICE
            //		type action-request-normal
            // [1]
            //			IMPLICIT	SEQUENCE
            //			{	Invoke ID and Priority,
            //				cosem-method-descriptor,
            //				OPTIONAL method-invocation-parameters
            //}
            var buff = new ByteBuffer();
            // C3 01, the invoke byte, then Create on the whole descriptor-with-parameters object.
            // The pblock forms call MethodDescriptor.Create instead and send the parameters in
            // Block-SA slices.
            buff.Add(0xC3);
            buff.Add(0x01);
            buff.Add(invokeIdAndPriority);
            buff.Add(methodDescriptor.Create());
            return buff;
        }

        /// <summary>
        /// Creates the DLMS Action request with list.
        /// </summary>
        public static ByteBuffer Create_ActionRequestWithList(byte invokeIdAndPriority, CosemMethodDecsriptorWithParamters[] methodDescriptors)
        {
            //action-request
            //[195]
            //    IMPLICIT SEQUENCE
            //	{	CHOICE
            //type action-request-with-list
            // [3]
            //	IMPLICIT	SEQUENCE
            //	{	Invoke ID and Priority,
            //		SEQUENCE OF
            //				cosem-method-descriptor,
            //				OPTIONAL method-invocation-parameters
            //			}
            //}
            if (methodDescriptors == null)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_ActionRequestWithList: methodDescriptors is null.");

            if (methodDescriptors.Length == 0)
                throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsFrame.Create_ActionRequestWithList: methodDescriptors is empty.");

            var buff = new ByteBuffer();
            // C3 03, the invoke byte, a BER count and each method's bytes from Create in turn.
            buff.Add(0xC3);
            buff.Add(0x03);
            buff.Add(invokeIdAndPriority);
            buff.Add(BerEncoding.CreateVariableLength(methodDescriptors.Length));
            foreach (var it in methodDescriptors)
            {
                buff.Add(it.Create());
            }

            return buff;
        }

        /// <summary>
        /// Creates the DLMS Action request with first pblock.
        /// </summary>
        public static ByteBuffer Create_ActionRequestWithFirstPblock(byte invokeIdAndPriority, CosemMethodDecsriptorWithParamters method, ByteBuffer rawDataLoad, bool lastBlock)
        {
            //action-request
            //[195]
            //    IMPLICIT SEQUENCE
            //	{	CHOICE
            //type action-request-with-first-pblock
            // [4]
            //		    IMPLICIT SEQUENCE
            //			{	Invoke ID and Priority,
            //			cosem-method-descriptor,
            //			P-SA //Param SA
            //}

            //P-SA::=	SEQUENCE
            //{	Last-block
            //	Block number
            //	CHOICE
            //			Data
            //}
            var buff = new ByteBuffer();
            // Only the descriptor is written here, through method.MethodDescriptor.Create(). The
            // parameters travel in the Block-SA slice numbered 1.
            buff.Add(0xC3);
            buff.Add(0x04);
            buff.Add(invokeIdAndPriority);
            buff.Add(method.MethodDescriptor.Create());
            buff.Add(Create_BlockSA(1, lastBlock, rawDataLoad));
            return buff;
        }

        /// <summary>
        /// Create the DLMS Action request with list and with first pblock.
        /// </summary>
        public static ByteBuffer Create_ActionRequestWithListAndFirstPblock(byte invokeIdAndPriority, CosemMethodDecsriptorWithParamters[] methodDescriptors, ByteBuffer rawDataLoad, bool lastBlock)
        {
            //action-request
            //[195]
            //    IMPLICIT SEQUENCE
            //	{	CHOICE
            //type action-request-with-list-and-first-pblock
            // [5]
            //IMPLICIT	SEQUENCE
            //			{	Invoke ID and Priority,
            //				SEQUENCE OF
            //				cosem-method-descriptor, //Interface class, instance, method ID
            //				P-SA //ACL data length, block number, element is last, data
            //}
            //  }
            var buff = new ByteBuffer();
            // All descriptors without their parameters, preceded by their count, then Block-SA
            // number 1 holding the first slice of the combined parameters.
            buff.Add(0xC3);
            buff.Add(0x05);
            buff.Add(invokeIdAndPriority);
            buff.Add(BerEncoding.CreateVariableLength(methodDescriptors.Length));
            foreach (var method in methodDescriptors)
                buff.Add(method.MethodDescriptor.Create());
            buff.Add(Create_BlockSA(1, lastBlock, rawDataLoad));
            return buff;
        }


        /// <summary>
        /// Creates the DLMS Action request for next pblock.
        /// </summary>
        public static ByteBuffer Create_ActionRequestNextPblock(byte invokeIdAndPriority, UInt32 blockNumber)
        {
            //action-request
            //[195]
            //    IMPLICIT SEQUENCE
            //	{	CHOICE
            //action-request-next-pblock
            // [2]
            //IMPLICIT	SEQUENCE
            //			{Invoke ID and Priority, Block number
            var buff = new ByteBuffer();
            // C3 02, the invoke byte and the 32-bit block number as raw double-long-unsigned. No
            // payload follows.
            buff.Add(0xC3);
            buff.Add(0x02);
            buff.Add(invokeIdAndPriority);
            DlmsTypeDoubleLongUnsigned n = new DlmsTypeDoubleLongUnsigned(blockNumber);
            buff.Add(n.ValueAsRawData);
            return buff;
        }

        /// <summary>
        /// Creates the DLMS Action request with pblock.
        /// </summary>
        public static ByteBuffer Create_ActionRequestWithPblock(byte invokeIdAndPriority, UInt32 blockNumber, ByteBuffer rawDataLoad, bool lastBlock)
        {
            //action-request
            //[195]
            //    IMPLICIT SEQUENCE
            //	{	CHOICE
            //type action-request-with-pblock
            //   [6]
            //IMPLICIT	SEQUENCE
            //	{	Invoke ID and Priority,
            //		P-SA
            //	}
            //}

            //P - SA::=	SEQUENCE
            //{	Last - block
            //Block number
            //Block Data
            //}

            var buff = new ByteBuffer();
            // C3 06, the invoke byte and a Block-SA for the blocks after the first.
            // Create_ActionDataBlocks numbers these from 2.
            buff.Add(0xC3);
            buff.Add(0x06);
            buff.Add(invokeIdAndPriority);
            buff.Add(Create_BlockSA(blockNumber, lastBlock, rawDataLoad));
            return buff;
        }
        /// <summary>
        /// Gets the pdu and returns the part of it that fits the PDU size.
        /// </summary>
        /// <param name="maxPDUSize">Maximum PDU size supported by the server.</param>
        /// <param name="methodDescriptors">All agruments to write</param>
        /// <param name="willBeCiphered">Are data ciphered.</param>
        /// <param name="willBeAuthentized">Are data authenticated.</param>
        /// <returns>Split invocation parameters.</returns>
        public static ByteBuffer[] Create_ActionDataBlocks(int maxPDUSize, CosemMethodDecsriptorWithParamters[] methodDescriptors,
            bool willBeCiphered, bool willBeAuthentized, bool confirmedService)
        {
            // Uses the same slicing loop as Create_SetDataBlocks, but the data is the tagged
            // method invocation parameters.
            List<ByteBuffer> buffs = new List<ByteBuffer>();
            UInt32 blockCounter = 0;
            // Any count other than one, including zero, selects the list form and places a BER
            // count of the methods in front of the data.
            bool withListRequest = methodDescriptors.Length != 1;
            var invokeId = DlmsInvokeIdAndPriority.Create(1, confirmedService, true);
            ByteBuffer data = withListRequest ? BerEncoding.CreateVariableLength(methodDescriptors.Length) : new ByteBuffer();
            // Methods whose parameters are null add no data, while the list count still counts
            // every method. For a single method with no parameters, data stays empty, the loop
            // never runs and an empty array is returned.
            foreach (var md in methodDescriptors)
                if (md.MethodInvocationParameters != null)
                    data.Add(CreateRawDataWithTag(md.MethodInvocationParameters));
            //Split data blocks.
            while (data.Count > 0)
            {
                int dataBlockCount = 0;
                ++blockCounter;
                if (blockCounter == 1)
                {
                    // The first block carries all method descriptors, so its size comes from
                    // LenghtOfActionReqWithListAndFirstPbBlock.
                    if (withListRequest)
                    {
                        //If user is written attributes with list.
                        while (maxPDUSize > DlmsFramesLength.LenghtOfActionReqWithListAndFirstPbBlock(
                            methodDescriptors,
                            dataBlockCount, //Length of sent data.
                            willBeCiphered,
                            willBeAuthentized) &&
                            data.Count > dataBlockCount) { ++dataBlockCount; }
                        // The slice is the prefix the growth loop allowed, and it is flagged last
                        // when it holds all remaining data.
                        ByteBuffer tmp2 = data.GetRange(0, dataBlockCount);
                        buffs.Add(Create_ActionRequestWithListAndFirstPblock(
                            invokeId,
                            methodDescriptors,
                            tmp2,
                            tmp2.Count == data.Count));
                    }
                    else
                    {
                        //If user is wrtting attribute.
                        while (maxPDUSize > DlmsFramesLength.LenghtOfActionReqWithFirstPbBlock(
                            methodDescriptors[0],
                            dataBlockCount, //Length of sent data.
                            willBeCiphered,
                            willBeAuthentized) &&
                            data.Count > dataBlockCount) { ++dataBlockCount; }
                        // Single-method counterpart: sized with LenghtOfActionReqWithFirstPbBlock
                        // and sent with the one descriptor.
                        ByteBuffer tmp2 = data.GetRange(0, dataBlockCount);
                        buffs.Add(Create_ActionRequestWithFirstPblock(
                            invokeId,
                            methodDescriptors[0],
                            tmp2,
                            tmp2.Count == data.Count));
                    }
                }
                else
                {
                    // After the first block only the pblock estimate applies, because the
                    // descriptors are not repeated.
                    while (maxPDUSize > DlmsFramesLength.LenghtOfActionReqWithPbBlock(
                        dataBlockCount, //Length of data is sent
                        willBeCiphered,
                        willBeAuthentized) &&
                        data.Count > dataBlockCount) { ++dataBlockCount; }
                    ByteBuffer tmp = data.GetRange(0, dataBlockCount);
                    buffs.Add(Create_ActionRequestWithPblock(
                        invokeId,
                        blockCounter,
                        tmp,
                        tmp.Count == data.Count));
                }
                // Removing the sent prefix moves the next slice to the first unsent byte.
                data.RemoveRange(0, dataBlockCount);
            }
            // Requests are returned in sending order, with block numbers 1, 2, 3 and so on.
            return buffs.ToArray();
        }

        /// <summary>
        /// Gets the next data with tag.
        /// </summary>
        /// <param name="rawData">Raw data.</param>
        /// <param name="index">Index of the current byte.</param>
        /// <param name="result">Next data.</param>
        /// <exception cref="DlmsException" />
        public static void GetNextDataWithTag(ByteBuffer rawData, ref int index, out DlmsType result, DlmsPartialParsingInfo parsingInfo)
        {
            result = new DlmsTypeNull();
            // Reads one tag byte, and getNextData decodes the value that tag names. getNextData
            // calls back here for each item of arrays and structures, so the pair walks a nested
            // value depth first.
            byte typeTag = Frame.GetByte(rawData, ref index, "DlmsFrame.GetNextDataWithTag");
            getNextData(rawData, ref index, typeTag, out result, parsingInfo);
        }

        /// <summary>
        /// Parse AARE.
        /// </summary>
        /// <param name="rawData">Raw data received from the server.</param>
        /// <param name="requestedContextId">Requested application context identifier.</param>
        /// <param name="dataSecurity">Server dataSecurity settings.</param>
        /// <param name="negotiatedParameters">Getting negotiated parameters from the server.</param>
        public static void Parse_AARE(
            ByteBuffer rawData,
            ref int index,
            DlmsApplicationNameContextId requestedContextId,
            DlmsDataSecurity dataSecurity,
            out DlmsParameters negotiatedParameters,
            out ByteBuffer serverSystemTitle,
            out string sToC,
            out ByteBuffer signingCertificate)
        {
            // The optional outputs keep these defaults when their fields are missing from the
            // AARE: null parameters without user information, a null title without 0xA4, a null
            // certificate without 0xA5 and an empty challenge without 0xAA.
            negotiatedParameters = null;
            serverSystemTitle = null;
            signingCertificate = null;
            sToC = "";

            //Parse start tag.
            int count;
            // The AARE must start with tag 0x61. The length read with it is not used, because each
            // following field is found by its own tag.
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out count) != 0x61)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.Parse_AARE: Invalid AARE. Expecting AARE APDE starting tag.");
            //Get application-context-name.
            var apId = parseApplicationContextName(rawData, ref index);
            // The context id returned is the last byte of the application-context-name field. Any
            // difference from the requested id raises DifferentApplicationNameContextId.
            if (apId.Value != requestedContextId.Value)
                throw new DlmsException(DlmsExceptionKind.DifferentApplicationNameContextId,
                    string.Format("DlmsFrame.Parse_AARE: Invalid AARE. Unexpected context-id of application-context-name (returned: {0}, expecting: {1}).", apId, requestedContextId));
            //Get result.
            byte associationResult = parseAssociationResult(rawData, ref index);
            // Only results 0, 1 and 2 are accepted here. Rejections are not thrown yet, so the
            // diagnostic and the optional fields are read first.
            switch (associationResult)
            {
                case 0x00:// Accepted.
                case 0x01:// Rejected permanent.
                case 0x02:// Rejected transient.
                    break;
                default:
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                        string.Format("DlmsFrame.Parse_AARE: Invalid AARE. Invalid result in association-result.", associationResult));
            }

            //Get result-source-diagnostic
            var sourceDiagnostic = parseAssociateSourceDiagnostic(rawData, ref index);
            // Diagnostics that end the association throw at once with their own exception kind.
            // Values 0 and 1 continue, and 1 is thrown only after every field has been read.
            switch (sourceDiagnostic)
            {
                case 0x00:// Null.
                case 0x01:// No reason given.
                    break;
                case 0x02:// Application context name not supported.
                    {
                        throw new DlmsException(DlmsExceptionKind.AssociationError, rsAssociationDiagnosticContextNameNotSupported);
                    }
                case 0x0B:// Authentication mechanism name not recognised.
                    {
                        //Client is trying to use wrong authentication mechanism.                        
                        throw new DlmsException(DlmsExceptionKind.AssociationError, rsAssociationDiagnosticMechanismNameNotRecognized);
                    }
                case 0x0C:// Authentication mechanism name required.
                    {
                        //Server wants that the client do the authentication.
                        throw new DlmsException(DlmsExceptionKind.AuthenticationFailure, rsAssociationDiagnosticAuthenticationRequired);
                    }
                case 0x0D:// Authentication failure.
                    {
                        throw new DlmsException(DlmsExceptionKind.AuthenticationFailure, rsAssociationDiagnosticAuthenticationFailure);
                    }
                // 0x0E is an error only without high-level security. With a high-level mechanism
                // it is accepted, and parsing goes on to the challenge in 0xAA.
                case 0x0E:// Authentication required.
                    {
                        //If high level security is not used.
                        if (dataSecurity.Settings.DataAccessSecurityLevel == DlmsSecurityType.None ||
                            dataSecurity.Settings.DataAccessSecurityLevel == DlmsSecurityType.LowLevelSecurity)
                        {
                            throw new DlmsException(DlmsExceptionKind.AuthenticationFailure, rsAssociationDiagnosticAuthenticationRequired);
                        }
                        break;
                    }
                default:
                    // Any diagnostic value not listed is reported as an InvalidResponse and
                    // includes the received value.
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse, string.Format("DlmsFrame.Parse_AARE: Invalid AARE. Invalid result in association-source-diagnostic ({0}).", sourceDiagnostic));
            }

            //SystemTitle is optional
            if (index < rawData.Count && rawData[index] == 0xA4)
            {
                // Optional fields are tested by peeking at the byte at index, in the fixed order
                // 0xA4, 0xA5, 0x88, 0x89, 0xAA, 0xBE, so a field out of that order is not reached.
                // Each value found is also stored in dataSecurity.Settings, which changes the
                // security object the caller passed.
                serverSystemTitle = parseApTitle(rawData, ref index);
                dataSecurity.Settings.ServerSysTitle = serverSystemTitle;
            }
            //SigningCertificate is optional
            if (index < rawData.Count && rawData[index] == 0xA5)
            {
                // The meter's signing certificate is kept both in the out parameter and in
                // MeterSigningCertificate.
                signingCertificate = parseAeQualifier(rawData, ref index);
                dataSecurity.Settings.MeterSigningCertificate = signingCertificate;
            }
            if (index < rawData.Count && rawData[index] == 0x88)
            {
                //Skip acse-requirements.
                Frame.MoveToNextDataWithVariableLength(rawData, ref index, out count);
                // MoveToNextDataWithVariableLength leaves index just after the tag and length, so
                // adding count skips the acse-requirements content entirely.
                index = index + count;
            }
            if (index < rawData.Count && rawData[index] == 0x89)
            {
                //Bypass tag.
                Frame.GetByte(rawData, ref index, "");
                // The tag byte is skipped, then the length-prefixed mechanism name is read. Only
                // its last byte, the mechanism id, is compared.
                var mech = Frame.GetNextDataWithVariableLength(rawData, ref index, "");
                // The id must equal the enum value CreateAARQ sent through
                // createAutenticationMechanismName. A different id means the server chose another
                // mechanism and raises InvalidResponse.
                if (mech[mech.Count - 1] != (byte)dataSecurity.Settings.DataAccessSecurityLevel)
                {
                    //Security policy negotiation failed!
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                        string.Format("DlmsFrame.Parse_AARE: Invalid AARE. Unexpected mechanism_id of mechanism-name (returned: {0}, expecting: {1}).", mech[mech.Count - 1], (byte)dataSecurity.Settings.DataAccessSecurityLevel));
                }
            }
            if (index < rawData.Count && rawData[index] == 0xAA)
            {
                // Three reads: the 0xAA tag and length, the inner choice tag byte, then the
                // length-prefixed challenge bytes, which DlmsTypeOctetString turns into an ASCII
                // string.
                Frame.MoveToNextDataWithVariableLength(rawData, ref index, out count); 
                Frame.GetByte(rawData, ref index, "");
                sToC = new DlmsTypeOctetString(Frame.GetNextDataWithVariableLength(rawData, ref index, "")).ValueAsASCIIString;
                // The challenge is stored in the settings as well as returned through sToC.
                dataSecurity.Settings.StoC = sToC;
            }

            if (index < rawData.Count && rawData[index] == 0xBE)
            {
                // The user information sets negotiatedParameters. An InitiateResponse fills it,
                // while a ConfirmedServiceError throws from parseConfirmedServiceError.
                parseUserInformationField(rawData, ref index, ref negotiatedParameters, dataSecurity);
            }

            // Rejections are thrown last, so a ConfirmedServiceError in the user information is
            // reported first. By this point the settings already hold any system title,
            // certificate or challenge the server sent.
            if (sourceDiagnostic == 0x01)
                throw new DlmsException(DlmsExceptionKind.AssociationError, rsAssociationDiagnosticNoReason);

            // Result 0 returns normally. Results 1 and 2 map to the permanent and transient
            // rejection texts.
            switch (associationResult)
            {
                case 0x01:
                    throw new DlmsException(DlmsExceptionKind.AssociationError, rsAssociationResultRejectPermanent);
                case 0x02:
                    throw new DlmsException(DlmsExceptionKind.AssociationError, rsAssociationResultRejectTransient);
                default:
                    break;
            }
        }

        #region Parse Aare

        /// <summary>
        /// Gets association result.
        /// </summary>
        private static byte parseAssociationResult(ByteBuffer rawData, ref int index)
        {
            // Reads the outer A2, then 02 with a length that must be 1, then returns that byte.
            // For A2 03 02 01 00 the result is 0.
            int ret;
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out _) != 0xA2)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseAssociationResult: Invalid AARE. Missing association-result.");
            }
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out ret) != 0x02)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseAssociationResult: Invalid AARE. Missing association-result.");
            }
            if (ret != 0x01)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseAssociationResult: Invalie AARE. Field association-result has invalid length.");
            }
            // Index moves past the value byte, which is then returned through index - 1.
            ++index;
            return rawData[index - 1];
        }

        /// <summary>
        /// Gets responding-AP-title.
        /// </summary>
        private static ByteBuffer parseApTitle(ByteBuffer rawData, ref int index)
        {
            // The responding-AP-title is 0xA4 around an octet string. The inner 0x04 tag is
            // checked on its own, and GetNextDataWithVariableLength then reads the length and the
            // title bytes.
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out _) != 0xA4)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseApTitle: Invalid AARE. Invalid responding-AP-title.");
            }
            if (Frame.GetByte(rawData, ref index, "") != 0x04)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseApTitle: Invalid AARE. Invalid responding-AP-title.");
            }
            return Frame.GetNextDataWithVariableLength(rawData, ref index, "");
        }

        /// <summary>
        /// Gets responding-AE-qualifier.
        /// </summary>
        private static ByteBuffer parseAeQualifier(ByteBuffer rawData, ref int index)
        {
            // Same layout as parseApTitle under tag 0xA5. The octet string content is returned as
            // the certificate.
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out _) != 0xA5)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseApQualifier: Invalid AARE. Invalid responding-AE-qualifier.");
            }
            if (Frame.GetByte(rawData, ref index, "") != 0x04)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseApQualifier: Invalid AARE. Invalid responding-AP-qualifier.");
            }
            return Frame.GetNextDataWithVariableLength(rawData, ref index, "");
        }

        /// <summary>
        /// Gets application context name.
        /// </summary>
        private static DlmsApplicationNameContextId parseApplicationContextName(ByteBuffer rawData, ref int index)
        {
            // A1 must wrap an object identifier tagged 06.
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out _) != 0xA1)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseApplicationContextName: Invalid AARE. Missing application-context-name.");
            }

            int len;
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out len) != 0x06) //Object tag.
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseApplicationContextName: Invalid AARE. Missing application-context-name.");
            }

            // The identifier bytes are skipped as a whole and only the last one is kept. For A1 09
            // 06 07 60 85 74 05 08 01 03, index ends after 03 and the id is 3, the byte
            // createApplicationContextNameFiled put last.
            index += len;
            return new DlmsApplicationNameContextId(rawData[index - 1]);
        }

        /// <summary>
        /// Get association-source-diagnostic.
        /// </summary>
        private static byte parseAssociateSourceDiagnostic(ByteBuffer rawData, ref int index)
        {
            // Three nested headers are read: A3, then A1, then an integer tagged 02 whose length
            // must be 1. Only the A1 choice is accepted. A3 05 A1 03 02 01 0D returns 0x0D.
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out _) != 0xA3)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseAssociateSourceDiagnostic: Invalid AARE. Invalid association-source-diagnostic length.");
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out _) != 0xA1)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseAssociateSourceDiagnostic: Invalid AARE. Invalid association-source-diagnostic length.");
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out int ret) != 0x02)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseAssociateSourceDiagnostic: Invalid AARE. Invalid association-source-diagnostic length.");
            if (ret != 0x01)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseAssociateSourceDiagnostic: Invalie AARE. Field Invalid association-source-diagnostic has invalid length.");
            ++index;
            return rawData[index - 1];
        }

        /// <summary>
        /// Parse user information from AARE.
        /// </summary>
        /// <remarks>
        /// Meter's conformance block is received here.
        /// </remarks>
        private static void parseUserInformationField(ByteBuffer rawData, ref int index, ref DlmsParameters negotiatedParameters, DlmsDataSecurity dataSecurity)
        {
            // Reads BE and then the 04 octet-string header, whose length must be at least 1. Index
            // then points at the user-information content.
            int count;
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out count) != 0xBE)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseUserInformationField: Invalid AARE. Invalid tag for user information (Expecting: 0xBE).");
            }
            if (Frame.MoveToNextDataWithVariableLength(rawData, ref index, out count) != 0x04)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseUserInformationField: Invalid AARE. Invalid tag for user-information choice (Expecting: 0x04).");
            }
            if (count < 1)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.parseUserInformationField: Invalie AARE. Field Invalid user-information has invalid length.");
            }

            // Extract takes the content from index and deciphers it when it is protected. A result
            // the size of rawData is treated as rawData itself and read from index; any other size
            // is a separate buffer read from its first byte.
            ByteBuffer data = dataSecurity.Extract(rawData, ref index);
            int ind = data.Count == rawData.Count ? index : 0;// If data is enrypted.

            // The first content byte selects the reply: 0x08 is an InitiateResponse whose body
            // becomes the negotiated DlmsParameters, and 0x0E is a ConfirmedServiceError.
            byte tag = Frame.GetByte(data, ref ind, "DlmsFrame.parseUserInformationField");
            switch (tag)
            {
                case 0x08://InitiateResponse
                    negotiatedParameters = new DlmsParameters(data, ref ind);
                    break;
                case 0x0E://ConfirmedServiceError
                    // parseConfirmedServiceError always ends by throwing, so in this case
                    // negotiatedParameters stays null and the association fails with a
                    // ServiceError.
                    parseConfirmedServiceError(data, ref ind);
                    break;
                default:
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse, string.Format("DlmsFrame.parseUserInformationField: Invalid AARE. Invalid type of user-information ({0}).", tag));
            }
        }
        #endregion //Parse Aare

        /// <summary>
        /// Parse AARLRE.
        /// </summary>
        public static void Parse_AARLRE(ByteBuffer rawData, out int? releaseResponseReason)
        {
            // Only the first byte is checked against 0x63. Nothing after it is read, and
            // releaseResponseReason is always returned as null.
            int index = 0;
            releaseResponseReason = null;
            if (Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_AARLRE") != 0x63)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.Parse_AARLRE: Invalid AARLRE. Expecting AARLRE APDE starting tag.");
        }

        /// <summary>
        /// Parses the DLMS GetResponce - Read.
        /// </summary>
        public static bool Parse_ReadResponse(ByteBuffer rawData, out DlmsDataResult[] results, out UInt16 blockNumber)
        {
            int index = 0;
            // Starts at the first byte. The ref overload lets a caller parse a read response that
            // sits inside a larger buffer.
            return Parse_ReadResponse(rawData, ref index, out results, out blockNumber);
        }

        /// <summary>
        /// Parses the DLMS GetResponce - Read.
        /// </summary>
        public static bool Parse_ReadResponse(ByteBuffer rawData, ref int index, out DlmsDataResult[] results, out UInt16 blockNumber)
        {
            // The read response is 0x0C, a count of elements, and then for each element a choice
            // byte with its body.
            if (Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_ReadResponse")
                != 0x0C)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.Parse_ReadResponse: Expecting ReadResponse tag.");

            // getElementCount rejects a count larger than the remaining bytes before the results
            // array is allocated.
            int count = getElementCount(rawData, ref index, "DlmsFrame.Parse_ReadResponse");
            results = new DlmsDataResult[count];
            blockNumber = 0;
            // The return value stays true unless a data-block element appears. If several appear,
            // the flag and blockNumber of the last one are kept.
            bool lastBlock = true;

            for (int pos = 0; pos < count; ++pos)
            {
                var choice = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_ReadResponse");
                results[pos] = new DlmsDataResult();
                switch (choice)
                {
                    case 0x00://ResponseNormal
                        GetNextDataWithTag(rawData, ref index, out results[pos].Data,null);
                        break;
                    case 0x01://ResponseNormalError
                        getNextDataAccessError(rawData, ref index, out results[pos].DataAccessResult);
                        break;
                    case 0x02://ResponseNormalDataBlock
                        // A block element returns the raw block bytes as an octet string. The
                        // joined blocks can be decoded by Parse_ReadResponseDataBlocks or its
                        // TryParse form.
                        parse_DataBlockResult(rawData, ref index, out lastBlock, out blockNumber, out results[pos]);
                        break;
                    default:
                        throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                            string.Format("DlmsFrame.Parse_ReadResponse: Invalid choice in ReadResponse ({0}).", choice));
                }
            }
            return lastBlock;
        }

        /// <summary>
        /// Parses the DLMS GetResponce - Read data blocks.
        /// </summary>
        public static void Parse_ReadResponseDataBlocks(ByteBuffer rawData, out DlmsDataResult[] results)
        {
            int index = 0;
            Parse_ReadResponseDataBlocks(rawData, ref index, out results);
        }

        /// <summary>
        /// Parses the DLMS GetResponce - Read data blocks.
        /// </summary>
        public static void Parse_ReadResponseDataBlocks(ByteBuffer rawData, ref int index, out DlmsDataResult[] results)
        {
            // Reads a count, then one Get-Data-Result per element: a choice byte followed by a
            // tagged value or an access error. Here the count comes straight from
            // GetVariableLength rather than getElementCount.
            results = new DlmsDataResult[0];
            int cnt = BerEncoding.GetVariableLength(rawData, ref index);
            for (int pos = 0; pos < cnt; ++pos)
            {
                DlmsDataResult tmp = new DlmsDataResult();
                getNextDataResult(rawData, ref index, out tmp.DataAccessResult, out tmp.Data, null);
                // The array grows by one for each element, so results holds exactly the elements
                // read.
                Array.Resize(ref results, results.Length + 1);
                results[results.Length - 1] = tmp;
            }
        }

        /// <summary>
        /// Try to parse the DLMS GetResponce - Read data blocks.
        /// </summary>
        public static bool TryParse_ReadResponseDataBlocks(ByteBuffer rawData, DlmsPartialParsingInfo parsingInfo)
        {
            // Walks the same layout as Parse_ReadResponseDataBlocks but keeps no results.
            // parsingInfo receives each decoded value through getNextData, and any DlmsException
            // becomes a false return. Other exception types are not caught.
            try
            {
                int index = 0;
                // parsingInfo is told that a parse is starting before any byte is read.
                parsingInfo.BeginParseData();
                int cnt = BerEncoding.GetVariableLength(rawData, ref index);
                for (int pos = 0; pos < cnt; ++pos)
                {
                    DlmsDataResult tmp = new DlmsDataResult();
                    getNextDataResult(rawData, ref index, out tmp.DataAccessResult, out tmp.Data, parsingInfo);
                }
                return true;
            }
            catch (DlmsException)
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the DLMS ReadResponce - DataBlocks.
        /// </summary>
        private static void parse_DataBlockResult(
            ByteBuffer rawData,
            ref int index,
            out bool lastBlock,
            out UInt16 blockNumber,
            out DlmsDataResult result)
        {
            //last block [1]
            //block number [2]
            //result [N]
            if (rawData.Count - index < 3)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.Parse_DataBlockResult: Invalid RawData length.");

            // At least 3 bytes are required for the flag and the 16-bit block number;
            // GetNextDataWithVariableLength checks the payload length later. For 00 00 05 03 AA BB
            // CC, the flag byte is 00, the block number is 5 and the payload has 3 bytes.
            DlmsTypeBoolean last = new DlmsTypeBoolean(Frame.GetNextDataWithFixedLength(rawData, ref index, 1, ""));
            lastBlock = last.Value;
            // The block number is read from two bytes with the high byte first, the same order
            // Create_ReadRequestNext writes.
            blockNumber = (UInt16)((rawData[index] << 8) | (rawData[index + 1]));
            index += 2;
            result = new DlmsDataResult();
            // The payload stays undecoded as an octet string, because a block can end in the
            // middle of a value.
            result.Data = new DlmsTypeOctetString(Frame.GetNextDataWithVariableLength(rawData, ref index, ""));
        }

        /// <summary>
        /// Parses the DLMS ReadResponce - Write.
        /// </summary>
        public static void Parse_WriteResponse(ByteBuffer rawData, out DlmsTypeDataAccessResult[] results, out UInt16 receivedBlockNumber)
        {
            int index = 0;
            Parse_WriteResponse(rawData, ref index, out results, out receivedBlockNumber);
        }

        /// <summary>
        /// Parses the DLMS ReadResponce - Write.
        /// </summary>
        public static void Parse_WriteResponse(ByteBuffer rawData, ref int index, out DlmsTypeDataAccessResult[] results, out UInt16 receivedBlockNumber)
        {
            // Write response: 0x0D, a count, and for each element a choice: 0 for success, 1
            // followed by an access-error byte, or 2 followed by a 16-bit block number.
            if (Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_WriteResponse")
                != 0x0D)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.Parse_WriteResponse: Expecting WriteResponse starting tag.");

            receivedBlockNumber = 0;
            int len = getElementCount(rawData, ref index, "DlmsFrame.Parse_WriteResponse");
            results = new DlmsTypeDataAccessResult[len];
            for (int pos = 0; pos < results.Length; ++pos)
            {
                byte answer = Frame.GetByte(rawData, ref index, "");
                switch (answer)
                {
                    case 0x00://Success
                        results[pos] = new DlmsTypeDataAccessResult(0);
                        break;
                    case 0x01://DataAccessError
                        results[pos] = new DlmsTypeDataAccessResult(Frame.GetByte(rawData, ref index, ""));
                        break;
                    case 0x02://BlockNumber
                        // A block acknowledgement counts as success. When several appear,
                        // receivedBlockNumber keeps the last one.
                        results[pos] = new DlmsTypeDataAccessResult(0);
                        receivedBlockNumber = Frame.GetUshortValue(rawData, ref index, "DlmsFrame.Parse_WriteResponse");
                        break;
                    default:
                        throw new DlmsException(DlmsExceptionKind.InvalidResponse, string.Format("DlmsFrame.Parse_WriteResponse: Invalid WriteResponse choice ({0}).", answer));

                }
            }
        }

        /// <summary>
        /// Parses the DLMS GetResponce.
        /// </summary>
        public static bool Parse_GetResponse(ByteBuffer rawData, out byte invokeIdAndPriority, out DlmsDataResult[] results, out UInt32 blockNumber)
        {
            int index = 0;
            return Parse_GetResponse(rawData, ref index, out invokeIdAndPriority, out results, out blockNumber);
        }

        /// <summary>
        /// Parses the DLMS GetResponce.
        /// </summary>
        public static bool Parse_GetResponse(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out DlmsDataResult[] results, out UInt32 blockNumber)
        {
            // GET-response: 0xC4, a type byte and the body for that type. The return value tells
            // whether the whole answer has arrived.
            if (Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_GetResponse")
                != 0xC4)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.Parse_GetResponse: Expecting GET-response starting tag.");

            //Get type of GetResponce
            byte type = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_GetResponse");
            blockNumber = 0;
            switch (type)
            {
                case 0x01://Normal
                    results = new DlmsDataResult[1];
                    parse_GetResponseNormal(rawData, ref index, out invokeIdAndPriority, out results[0]);
                    return true;
                case 0x02://With data block
                    results = new DlmsDataResult[1];
                    bool lastBlock;
                    // Only the data-block type can return false. blockNumber is set only here and
                    // stays 0 for the other types.
                    parse_GetResponseWithDataBlock(rawData, ref index, out invokeIdAndPriority, out lastBlock, out blockNumber, out results[0]);
                    return lastBlock;
                case 0x03://With list
                    parse_GetResponseWithList(rawData, ref index, out invokeIdAndPriority, out results);
                    return true;
                default:
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                        string.Format("DlmsFrame.Parse_GetResponse: Invalid GET-response choice ({0}).", type));
            }
        }

        /// <summary>
        /// Parses the DLMS GetResponceNormal - DataBlocks.
        /// </summary>
        public static void Parse_GetResponseNormalDataBlocks(ByteBuffer rawData, out DlmsDataResult result)
        {
            int index = 0;
            Parse_GetResponseNormalDataBlocks(rawData, ref index, out result);
        }

        /// <summary>
        /// Parses the DLMS GetResponceNormal - DataBlocks.
        /// </summary>
        public static void Parse_GetResponseNormalDataBlocks(ByteBuffer rawData, ref int index, out DlmsDataResult result)
        {
            result = new DlmsDataResult();
            // The joined block data of a normal GET holds a single tagged value with no result
            // choice byte, unlike the list form read by Parse_GetResponseWithListDataBlocks.
            GetNextDataWithTag(rawData, ref index, out result.Data, null);
        }

        /// <summary>
        /// Try to parse the DLMS GetResponceNormal - DataBlocks.
        /// </summary>
        public static bool TryParse_GetResponseNormalDataBlocks(ByteBuffer rawData, DlmsPartialParsingInfo parsingInfo)
        {
            // Checks whether the collected block data parses as one complete tagged value. Values
            // are reported to parsingInfo and the decoded result is discarded; a DlmsException
            // gives false.
            try
            {
                int index = 0;
                parsingInfo.BeginParseData();
                DlmsType result;
                GetNextDataWithTag(rawData, ref index, out result, parsingInfo);
                return true;
            }
            catch (DlmsException)
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the DLMS GetResponceWithList - DataBlocks.
        /// </summary>
        public static void Parse_GetResponseWithListDataBlocks(ByteBuffer rawData, out DlmsDataResult[] results)
        {
            int index = 0;
            Parse_GetResponseWithListDataBlocks(rawData, ref index, out results);
        }

        /// <summary>
        /// Parses the DLMS GetResponceWithList - DataBlocks.
        /// </summary>
        public static void Parse_GetResponseWithListDataBlocks(ByteBuffer rawData, ref int index, out DlmsDataResult[] results)
        {
            results = new DlmsDataResult[0];
            // Each element of the joined list data is a Get-Data-Result: a choice byte, then a
            // tagged value or an access error.
            int cnt = BerEncoding.GetVariableLength(rawData, ref index);
            for (int pos = 0; pos < cnt; ++pos)
            {
                DlmsDataResult tmp = new DlmsDataResult();
                getNextDataResult(rawData, ref index, out tmp.DataAccessResult, out tmp.Data, null);
                Array.Resize(ref results, results.Length + 1);
                results[results.Length - 1] = tmp;
            }
        }

        /// <summary>
        /// Try to parse the DLMS GetResponceWithList - DataBlocks.
        /// </summary>
        public static bool TryParse_GetResponseWithListDataBlocks(ByteBuffer rawData, DlmsPartialParsingInfo parsingInfo)
        {
            // List counterpart of TryParse_GetResponseNormalDataBlocks: it reads the count and
            // each Get-Data-Result, reports values to parsingInfo and turns a DlmsException into
            // false.
            try
            {
                int index = 0;
                parsingInfo.BeginParseData();
                int cnt = BerEncoding.GetVariableLength(rawData, ref index);
                for (int pos = 0; pos < cnt; ++pos)
                {
                    DlmsDataResult tmp = new DlmsDataResult();
                    getNextDataResult(rawData, ref index, out tmp.DataAccessResult, out tmp.Data, parsingInfo);
                }
                return true;
            }
            catch (DlmsException)
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the DLMS GetResponceNormal.
        /// </summary>
        private static void parse_GetResponseNormal(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out DlmsDataResult result)
        {
            result = new DlmsDataResult();
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_GetResponseNormal");
            // Normal GET body: the invoke byte, then one Get-Data-Result. A successful result gets
            // DataAccessResult 0 from getNextDataResult.
            getNextDataResult(rawData, ref index, out result.DataAccessResult, out result.Data, null);
        }

        /// <summary>
        /// Parses the DLMS GetResponceWithDataBlock.
        /// </summary>
        private static void parse_GetResponseWithDataBlock(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out bool lastBlock, out UInt32 blockNumber, out DlmsDataResult result)
        {
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_GetResponseWithDataBlock");
            // The invoke byte is followed by the DataBlock-G fields, which parse_DataBlockG reads.
            parse_DataBlockG(rawData, ref index, out lastBlock, out blockNumber, out result);
        }

        /// <summary>
        /// Parses the DLMS DataBlockG.
        /// </summary>
        private static void parse_DataBlockG(ByteBuffer rawData, ref int index, out bool lastBlock, out UInt32 blockNumber, out DlmsDataResult result)
        {
            // DataBlock-G: a flag, a 32-bit block number, then choice 0 with the raw block bytes
            // or choice 1 with an access-error byte. The raw bytes are kept undecoded so they can
            // be joined later.
            DlmsTypeBoolean last = new DlmsTypeBoolean(Frame.GetNextDataWithFixedLength(rawData, ref index, 1, ""));
            lastBlock = last.Value;
            blockNumber = Frame.GetUintValue(rawData, ref index, "DlmsFrame.Parse_DataBlockG");
            var choice = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_DataBlockG");
            result = new DlmsDataResult();
            switch (choice)
            {
                case 0x00:
                    result.Data = new DlmsTypeOctetString(Frame.GetNextDataWithVariableLength(rawData, ref index, ""));
                    break;
                case 0x01:
                    getNextDataAccessError(rawData, ref index, out result.DataAccessResult);
                    break;
                default:
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidResponse,
                        "DlmsFrame.Parse_GetResponseWithDataBlock: Ivalid result choice.");
            }
        }

        /// <summary>
        /// Parses the DLMS GetResponceWithList.
        /// </summary>
        private static void parse_GetResponseWithList(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out DlmsDataResult[] results)
        {
            // The empty array is replaced once the count is known, and getElementCount bounds that
            // count by the bytes left.
            results = new DlmsDataResult[0];
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_GetResponseWithList");
            int len = getElementCount(rawData, ref index, "DlmsFrame.Parse_GetResponseWithList");
            results = new DlmsDataResult[len];
            for (int pos = 0; pos < results.Length; ++pos)
            {
                var dta = new DlmsDataResult();
                getNextDataResult(rawData, ref index, out dta.DataAccessResult, out dta.Data, null);
                results[pos] = dta;
            }
        }

        public static void Parse_SetResponse(ByteBuffer rawData, out byte invokeIdAndPriority, out DlmsTypeDataAccessResult[] results, out UInt32 blockNumber)
        {
            int index = 0;
            Parse_SetResponse(rawData, ref index, out invokeIdAndPriority, out results, out blockNumber);
        }

        public static void Parse_SetResponse(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out DlmsTypeDataAccessResult[] results, out UInt32 blockNumber)
        {
            // SET-response: 0xC5 and a type byte. Types 2 to 4 answer block transfers and set
            // blockNumber; types 1 and 5 leave it 0.
            if (Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_SetResponse")
                != 0xC5)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.Parse_SetResponse: Expecting SET-response starting tag.");

            //Get type of SetResponce
            byte type = Frame.GetByte(rawData, ref index, "");
            blockNumber = 0;
            switch (type)
            {
                case 0x01://Normal
                    results = new DlmsTypeDataAccessResult[1];
                    parse_SetResponseNormal(rawData, ref index, out invokeIdAndPriority, out results[0]);
                    break;
                case 0x02://Data block
                    results = new DlmsTypeDataAccessResult[0];
                    // A data-block acknowledgement holds no result, only the block number the
                    // server received, so results is empty.
                    parse_SetResponseDataBlock(rawData, ref index, out invokeIdAndPriority, out blockNumber);
                    break;
                case 0x03://Last data block
                    results = new DlmsTypeDataAccessResult[1];
                    parse_SetResponseWithLastDataBlock(rawData, ref index, out invokeIdAndPriority, out blockNumber, out results[0]);
                    break;
                case 0x04://Last data block with list
                    results = new DlmsTypeDataAccessResult[1];
                    // parse_SetResponseWithListWithLastDataBlock replaces results with one entry
                    // per attribute.
                    parse_SetResponseWithListWithLastDataBlock(rawData, ref index, out invokeIdAndPriority, out blockNumber, out results);
                    break;
                case 0x05://With list
                    parse_SetResponseWithList(rawData, ref index, out invokeIdAndPriority, out results);
                    break;
                default:
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                        string.Format("DlmsFrame.Parse_SetResponse: Invalid SET-response choice ({0}).", type));
            }
        }

        /// <summary>
        /// Parses the DLMS SetResponceNormal.
        /// </summary>
        private static void parse_SetResponseNormal(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out DlmsTypeDataAccessResult result)
        {
            // Two bytes: the invoke byte and the data-access-result, which is 0 for success.
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_SetResponseNormal");
            result = new DlmsTypeDataAccessResult(Frame.GetByte(rawData, ref index, ""));
        }

        /// <summary>
        /// Parses the SetResponce - DataBlockSA.
        /// </summary>
        private static void parse_SetResponseDataBlock(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out UInt32 blockNumber)
        {
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "");
            // The invoke byte is followed by a 32-bit block number.
            blockNumber = Frame.GetUintValue(rawData, ref index, "DlmsFrame.Parse_SetResponseDataBlock");
        }

        /// <summary>
        /// Parses the DLMS SetResponceWithListWithLastDataBlock.
        /// </summary>
        private static void parse_SetResponseWithListWithLastDataBlock(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out UInt32 blockNumber, out DlmsTypeDataAccessResult[] results)
        {
            // Order on the wire: the invoke byte, a count, one result byte per attribute, and the
            // block number last.
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_SetResponseWithListWithLastDataBlock");
            int len = getElementCount(rawData, ref index, "DlmsFrame.Parse_SetResponseWithListWithLastDataBlock");
            results = new DlmsTypeDataAccessResult[len];
            for (int pos = 0; pos < results.Length; ++pos)
            {
                results[pos] = new DlmsTypeDataAccessResult(Frame.GetByte(rawData, ref index, ""));
            }
            blockNumber = Frame.GetUintValue(rawData, ref index, "");
        }

        /// <summary>
        /// Parses the DLMS SetResponceWithLastDataBlock.
        /// </summary>
        private static void parse_SetResponseWithLastDataBlock(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out UInt32 blockNumber, out DlmsTypeDataAccessResult result)
        {
            // Order on the wire: the invoke byte, the single result, then the block number.
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "");
            result = new DlmsTypeDataAccessResult(Frame.GetByte(rawData, ref index, ""));
            blockNumber = Frame.GetUintValue(rawData, ref index, "DlmsFrame.Parse_SetResponseWithLastDataBlock");
        }

        /// <summary>
        /// Parses the DLMS Set response with list.
        /// </summary>
        private static void parse_SetResponseWithList(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out DlmsTypeDataAccessResult[] results)
        {
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_SetResponseWithList");
            // One result byte per attribute follows the count, and getElementCount bounds the
            // count by the bytes left.
            int cnt = getElementCount(rawData, ref index, "DlmsFrame.Parse_SetResponseWithList");
            results = new DlmsTypeDataAccessResult[cnt];
            for (int pos = 0; pos < cnt; ++pos)
            {
                results[pos] = new DlmsTypeDataAccessResult(Frame.GetByte(rawData, ref index, ""));
            }
        }

        /// <summary>
        /// Parses the DLMS Set response with list - Data Blocks
        /// </summary>
        private static void parse_SetResponseWithListDataBlocks(ByteBuffer rawData, ref int index, out DlmsDataResult[] results)
        {
            results = new DlmsDataResult[0];
            // Same layout as the GET and read list block data: a count, then choice-tagged
            // results.
            int cnt = BerEncoding.GetVariableLength(rawData, ref index);
            for (int pos = 0; pos < cnt; ++pos)
            {
                DlmsDataResult tmp = new DlmsDataResult();
                getNextDataResult(rawData, ref index, out tmp.DataAccessResult, out tmp.Data, null);
                Array.Resize(ref results, results.Length + 1);
                results[results.Length - 1] = tmp;
            }
        }

        /// <summary>
        /// Parses the DLMS DataBlockS.
        /// </summary>
        private static void parse_DataBlockS(ByteBuffer rawData, ref int index, out UInt32 blockNumber, out DlmsTypeDataAccessResult result)
        {
            // A result byte comes first, then the 32-bit block number.
            result = new DlmsTypeDataAccessResult(Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_DataBlockS"));
            blockNumber = Frame.GetUintValue(rawData, ref index, "DlmsFrame.Parse_DataBlockS");
        }

        /// <summary>
        /// Parses the DLMS ActionResponse.
        /// </summary>
        public static bool Parse_ActionResponse(ByteBuffer rawData, out byte invokeIdAndPriority, out DlmsActionResponse[] results, out UInt32 blockNumber)
        {
            int index = 0;
            return Parse_ActionResponse(rawData, ref index, out invokeIdAndPriority, out results, out blockNumber);
        }

        /// <summary>
        /// Parses the DLMS ActionResponse.
        /// </summary>
        public static bool Parse_ActionResponse(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out DlmsActionResponse[] results, out UInt32 blockNumber)
        {
            // ACTION-response: 0xC7, a type byte and its body. Types 1 and 3 return true, type 2
            // returns the last-block flag of the server's block, and type 4 returns false with the
            // block number from the next-pblock body.
            if (Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_ActionResponse")
                != 0xC7)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.Parse_ActionResponse: Expecting ACTION-response starting tag.");

            //Get type of ACTION-response
            byte type = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_ActionResponse");
            blockNumber = 0;
            switch (type)
            {
                case 0x01://Normal
                    results = new DlmsActionResponse[1];
                    parse_ActionResponseNormal(rawData, ref index, out invokeIdAndPriority, out results[0]);
                    return true;
                case 0x02://With pblock
                    results = new DlmsActionResponse[0];
                    bool lastBlock = false;
                    parse_ActionResponseWithPblock(rawData, ref index, out invokeIdAndPriority, out lastBlock, out blockNumber);
                    return lastBlock;
                case 0x03://With list
                    results = new DlmsActionResponse[0];
                    parse_ActionResponseWithList(rawData, ref index, out invokeIdAndPriority, out results);
                    return true;
                case 0x04://Next pblock
                    results = new DlmsActionResponse[1];
                    // This type leaves a one-element results array whose only slot stays null.
                    parse_ActionResponseNextPblock(rawData, ref index, out invokeIdAndPriority, out blockNumber);
                    return false;
                default:
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                        string.Format("DlmsFrame.Parse_ActionResponse: Invalid ACTION-response choice ({0}).", type));
            }
        }

        /// <summary>
        /// Parses the DLMS DataBlockS.
        /// </summary>
        public static void Parse_ActionResponseWithListDataBlocks(ByteBuffer rawData, out DlmsActionResponse[] results)
        {
            int index = 0;
            Parse_ActionResponseWithListDataBlocks(rawData, ref index, out results);
        }

        /// <summary>
        /// Parses the DLMS DataBlockS.
        /// </summary>
        public static void Parse_ActionResponseWithListDataBlocks(ByteBuffer rawData, ref int index, out DlmsActionResponse[] results)
        {
            // Joined action block data: a bounded count, then one action response per element.
            int len = getElementCount(rawData, ref index, "DlmsFrame.Parse_ActionResponseWithListDataBlocks");
            results = new DlmsActionResponse[len];
            for (int pos = 0; pos < len; ++pos)
            {
                getNextActionResponse(rawData, ref index, out results[pos]);
            }
        }

        /// <summary>
        /// Parses the DLMS DataBlockS.
        /// </summary>
        public static void Parse_ActionResponseNormalDataBlocks(ByteBuffer rawData, out DlmsActionResponse result)
        {
            int index = 0;
            Parse_ActionResponseNormalDataBlocks(rawData, ref index, out result);
        }

        /// <summary>
        /// Parses the DLMS DataBlockS.
        /// </summary>
        public static void Parse_ActionResponseNormalDataBlocks(ByteBuffer rawData, ref int index, out DlmsActionResponse result)
        {
            // The joined data of a single action response is one action-result byte followed by
            // its optional return parameters.
            getNextActionResponse(rawData, ref index, out result);
        }

        /// <summary>
        /// Parses the DLMS ActionResponseNormal.
        /// </summary>
        private static void parse_ActionResponseNormal(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out DlmsActionResponse result)
        {
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_ActionResponseNormal");
            // The invoke byte is followed by one action response.
            getNextActionResponse(rawData, ref index, out result);
        }

        /// <summary>
        /// Parses the DLMS ActionResponseWithPblock.
        /// </summary>
        private static void parse_ActionResponseWithPblock(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out bool lastBlock, out UInt32 blockNumber)
        {
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_GetResponseWithDataBlock");
            // Only the flag and the block number are read here. Index is left on any data that
            // follows.
            parse_DataBlockSA(rawData, ref index, out lastBlock, out blockNumber);
        }

        /// <summary>
        /// Parses the DLMS ActionResponseNextPblock.
        /// </summary>
        private static void parse_ActionResponseNextPblock(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out uint blockNumber)
        {
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_ActionResponseNextPblock");
            blockNumber = Frame.GetUintValue(rawData, ref index, "DlmsFrame.Parse_ActionResponseNextPblock");
        }

        /// <summary>
        /// Gets the DLMS ActionResponseWithList.
        /// </summary>
        private static void parse_ActionResponseWithList(ByteBuffer rawData, ref int index, out byte invokeIdAndPriority, out DlmsActionResponse[] results)
        {
            invokeIdAndPriority = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_SetResponseWithList");
            // The invoke byte, a bounded count, then one action response per method.
            int cnt = getElementCount(rawData, ref index, "DlmsFrame.Parse_ActionResponseWithList");
            results = new DlmsActionResponse[cnt];
            for (int pos = 0; pos < cnt; ++pos)
            {
                getNextActionResponse(rawData, ref index, out results[pos]);
            }
        }

        /// <summary>
        /// Parses the DLMS DataBlockSA.
        /// </summary>
        private static void parse_DataBlockSA(ByteBuffer rawData, ref int index, out bool lastBlock, out UInt32 blockNumber)
        {
            // A flag byte, then the 32-bit block number, with no payload read.
            DlmsTypeBoolean last = new DlmsTypeBoolean(Frame.GetNextDataWithFixedLength(rawData, ref index, 1, ""));
            lastBlock = last.Value;
            blockNumber = Frame.GetUintValue(rawData, ref index, "DlmsFrame.Parse_DataBlockG");
        }

        /// <summary>
        /// Gets the DLMS ActionResponse.
        /// </summary>
        private static void getNextActionResponse(ByteBuffer rawData, ref int index, out DlmsActionResponse actionResponse)
        {
            // Each response is a result byte, then 0 for no return parameters or 1 followed by a
            // Get-Data-Result choice.
            DlmsTypeActionResult actionResult = new DlmsTypeActionResult(Frame.GetByte(rawData, ref index, "DlmsFrame.getNextActionResponse"));
            actionResponse = new DlmsActionResponse(actionResult);
            var responseChoice = Frame.GetByte(rawData, ref index, "");
            switch (responseChoice)
            {
                case 0x00:
                    break;
                case 0x01:
                    var resultChoice = Frame.GetByte(rawData, ref index, "");
                    DlmsDataResult result = new DlmsDataResult();
                    switch (resultChoice)
                    {
                        case 0x00:
                            // A data choice at the very end of the buffer is accepted and leaves
                            // result.Data as the new DlmsDataResult had it.
                            if (rawData.Count > index)
                                GetNextDataWithTag(rawData, ref index, out result.Data, null);
                            break;
                        case 0x01:
                            getNextDataAccessError(rawData, ref index, out result.DataAccessResult);
                            break;
                        default:
                            throw new DlmsException(
                                DlmsExceptionKind.InvalidResponse,
                                "DlmsFrame.getNextActionResponse: Ivalid result choice.");
                    }
                    // DataResult is set only when return parameters are present. With choice 0 it
                    // keeps whatever value DlmsActionResponse holds.
                    actionResponse.DataResult = result;
                    break;
                default:
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidResponse,
                        "DlmsFrame.getNextActionResponse: Ivalid Return parameters choice.");
            }
        }

        /// <summary>
        /// Tries to parse the DLMS ConfirmeServiceError.
        /// </summary>
        /// <param name="rawData">Raw data received from the device.</param>
        /// <param name="errorMessage">Error message from the device.</param>
        public static bool Parse_ConfirmedServiceError(ByteBuffer rawData, out string errorMessage)
        {
            int index = 0;
            return Parse_ConfirmedServiceError(rawData, ref index, out errorMessage);
        }
        /// <summary>
        /// Tries to parse the DLMS ConfirmeServiceError.
        /// </summary>
        /// <param name="rawData">Raw data received from the device.</param>
        /// <param name="errorMessage">Error message from the device.</param>
        public static bool Parse_ConfirmedServiceError(ByteBuffer rawData, ref int index, out string errorMessage)
        {
            errorMessage = "";
            // Returns false without moving index when no byte is left or the byte is not 0x0E, so
            // a caller can try other parsers at the same position. For 0E 05 05 01 the message is
            // "read: access (object access error), scope-of-access-violated (access denied through
            // authorisation reason)" and true is returned.
            if (rawData.Count - index < 1 || rawData[index] != 0x0E)
                return false;
            ++index;

            //Get conficed type
            byte type = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_ConfirmedServiceError");
            // An unknown service code throws InvalidResponse instead of returning false, because
            // the 0x0E tag has already matched.
            switch (type)
            {
                case 0x01:
                    errorMessage = "initiateError";
                    break;
                case 0x02:
                    errorMessage = "getStatus";
                    break;
                case 0x03:
                    errorMessage = "getNameList";
                    break;
                case 0x04:
                    errorMessage = "getVariableAttribute";
                    break;
                case 0x05:
                    errorMessage = "read";
                    break;
                case 0x06:
                    errorMessage = "write";
                    break;
                case 0x07:
                    errorMessage = "getDataSetAttribute";
                    break;
                case 0x08:
                    errorMessage = "getTIAttribute";
                    break;
                case 0x09:
                    errorMessage = "changeScope";
                    break;
                case 0x0A:
                    errorMessage = "start";
                    break;
                case 0x0B:
                    errorMessage = "stop";
                    break;
                case 0x0C:
                    errorMessage = "resume";
                    break;
                case 0x0D:
                    errorMessage = "makeUsable";
                    break;
                case 0x0E:
                    errorMessage = "initiateLoad";
                    break;
                case 0x0F:
                    errorMessage = "loadSegment";
                    break;
                case 0x10:
                    errorMessage = "terminateLoad";
                    break;
                case 0x11:
                    errorMessage = "initiateUpLoad";
                    break;
                case 0x12:
                    errorMessage = "upLoadSegment";
                    break;
                case 0x13:
                    errorMessage = "terminateUpLoad";
                    break;
                default:
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                        string.Format("DlmsFrame.Parse_ConfirmedServiceError: Invalid ConfirmedServiceError choice ({0}).", type));
            }
            // parse_ServiceError moves index past the error class and, for most classes, one
            // detail byte.
            errorMessage += ": " + parse_ServiceError(rawData, ref index);
            return true;
        }

        /// <summary>
        /// Parsing a Service error.
        /// </summary>
        /// <param name="rawData">received data.</param>
        /// <param name="index">index to received raw data</param>
        private static string parse_ServiceError(ByteBuffer rawData, ref int index)
        {
            // The first byte picks the error class text, and most classes then read a detail byte
            // and append its text. Change-scope (0x08), other (0x0A) and unknown classes read no
            // detail byte. An unknown detail byte is consumed but adds no text.
            string desc = "";
            var errorVal = Frame.GetByte(rawData, ref index, "DlmsFrame.parse_ServiceError");
            byte val; //Error ID
            switch (errorVal)
            {
                case 0x00: //ApplicationReference
                    desc = "application-reference (DLMS provider only)";
                    val = Frame.GetByte(rawData, ref index, "DlmsFrame.parse_ServiceError");
                    switch (val)
                    {
                        case 0x00:
                            desc += ", other";
                            break;
                        case 0x01:
                            desc += ", time-elapsed (time out since request sent)";
                            break;
                        case 0x02:
                            desc += ", application-unreachable (peer AEi not reachable)";
                            break;
                        case 0x03:
                            desc += ", application-reference-invalid (addressing trouble)";
                            break;
                        case 0x04:
                            desc += ", application-context-unsupported (application-context incompatibility)";
                            break;
                        case 0x05:
                            desc += "provider-communication-error (error at the local or distant equipment)";
                            break;
                        case 0x06:
                            desc += ", deciphering-error (error detected by the deciphering function)";
                            break;
                    }
                    break;
                case 0x01: //HardwareResource
                    desc = "hardware-resource (VDE hardware troubles)";
                    val = Frame.GetByte(rawData, ref index, "DlmsFrame.parse_ServiceError");
                    switch (val)
                    {
                        case 0x00:
                            desc += ", other";
                            break;
                        case 0x01:
                            desc += ", memory-unavailable";
                            break;
                        case 0x02:
                            desc += ", processor-resource-unavailable";
                            break;
                        case 0x03:
                            desc += ", mass-storage-unavailable";
                            break;
                        case 0x04:
                            desc += ", other-resource-unavailable";
                            break;
                    }
                    break;
                case 0x02: //VdeStateError
                    desc = "vde-state-error (Error source description)";
                    val = Frame.GetByte(rawData, ref index, "DlmsFrame.parse_ServiceError");
                    switch (val)
                    {
                        case 0x00:
                            desc += ", other";
                            break;
                        case 0x01:
                            desc += ", no-dlms-context";
                            break;
                        case 0x02:
                            desc += ", loading-data-set";
                            break;
                        case 0x03:
                            desc += ", status-nochange";
                            break;
                        case 0x04:
                            desc += ", status-inoperable";
                            break;
                    }
                    break;
                case 0x03: //Service
                    desc = "service (service handling troubles)";
                    val = Frame.GetByte(rawData, ref index, "DlmsFrame.parse_ServiceError");
                    switch (val)
                    {
                        case 0x00:
                            desc += ", other";
                            break;
                        case 0x01:
                            desc += ", pdu-size (pdu too long)";
                            break;
                        case 0x02:
                            desc += ", service-unsupported (as defined in the conformance block)";
                            break;
                    }
                    break;
                case 0x04: //Definition
                    desc = "definition (object bound troubles in a service)";
                    val = Frame.GetByte(rawData, ref index, "DlmsFrame.parse_ServiceError");
                    switch (val)
                    {
                        case 0x00:
                            desc += ", other";
                            break;
                        case 0x01:
                            desc += ", object-undefined (object not defined at the VDE)";
                            break;
                        case 0x02:
                            desc += ", object-class-inconsistent (class of object incompatible with asked service)";
                            break;
                        case 0x03:
                            desc += ", object-attribute-inconsistent (object attributes are inconsistent)";
                            break;
                    }
                    break;
                case 0x05: //Access
                    desc = "access (object access error)";
                    val = Frame.GetByte(rawData, ref index, "DlmsFrame.parse_ServiceError");
                    switch (val)
                    {
                        case 0x00:
                            desc += ", other";
                            break;
                        case 0x01:
                            desc += ", scope-of-access-violated (access denied through authorisation reason)";
                            break;
                        case 0x02:
                            desc += ", object-access-violated (access incompatible with object attribute)";
                            break;
                        case 0x03:
                            desc += ", hardware-fault (access fail for hardware reason)";
                            break;
                        case 0x04:
                            desc += ", object-unavailable (VDE hands object for unavailable)";
                            break;
                    }
                    break;
                case 0x06: //Initiate
                    desc = "initiate (initiate service error)";
                    val = Frame.GetByte(rawData, ref index, "DlmsFrame.parse_ServiceError");
                    switch (val)
                    {
                        case 0x00:
                            desc += ", other";
                            break;
                        case 0x01:
                            desc += ", dlms-version-too-low (proposed DLMS version too low)";
                            break;
                        case 0x02:
                            desc += ", incompatible-conformance (proposed service not sufficient)";
                            break;
                        case 0x03:
                            desc += ", pdu-size-too-short (proposed PDU size too short)";
                            break;
                        case 0x04:
                            desc += ", refused-by-the-VDE-Handler (vaa creation impossible or not allowed)";
                            break;
                    }
                    break;
                case 0x07: //LoadDataSet
                    desc = "load-data-set (data set load services error)";
                    val = Frame.GetByte(rawData, ref index, "DlmsFrame.parse_ServiceError");
                    switch (val)
                    {
                        case 0x00:
                            desc += ", other";
                            break;
                        case 0x01:
                            desc += ", primitive-out-of-sequence (according to the DataSet loading state transitions)";
                            break;
                        case 0x02:
                            desc += ", not-loadable (loadable attribute set to FALSE)";
                            break;
                        case 0x03:
                            desc += ", dataset-size-too-large (evaluated Data Set size too large)";
                            break;
                        case 0x04:
                            desc += ", not-awaited-segment (proposed segment not awaited)";
                            break;
                        case 0x05:
                            desc += ", interpretation-failure (segment interpretation error)";
                            break;
                        case 0x06:
                            desc += ", storage-failure (segment storage error)";
                            break;
                        case 0x07:
                            desc += ", data-set-not-ready (Data Set not in correct state for uploading)";
                            break;
                    }
                    break;
                case 0x08: //ChangeScope
                    // Change-scope has no detail byte here, so index moves by one only.
                    desc = "change-scope";
                    break;
                case 0x09: //Task
                    desc = "task (TI services error)";
                    val = Frame.GetByte(rawData, ref index, "DlmsFrame.parse_ServiceError");
                    switch (val)
                    {
                        case 0x00:
                            desc += ", other";
                            break;
                        case 0x01:
                            desc += ", no-remote-control (Remote Control parameter set to FALSE)";
                            break;
                        case 0x02:
                            desc += ", ti-stopped (TI in stopped state)";
                            break;
                        case 0x03:
                            desc += ", ti-running (TI in running state)";
                            break;
                        case 0x04:
                            desc += ", ti-unusable (TI in unusable state)";
                            break;
                    }
                    break;
                case 0x0A: //Other
                    desc = "other";
                    break;
                default:
                    // An unknown class gives "unknown" instead of throwing, unlike
                    // parseConfirmedServiceError.
                    desc = "unknown";
                    break;
            }
            return desc;
        }

        /// <summary>
        /// Is received data DataNotificationRequest?
        /// </summary>
        public static bool Is_DataNotificationRequest(ByteBuffer data)
        {
            // Only the first byte is examined, and an empty buffer gives false.
            return data.Count > 0 && data[0] == 0x0F;
        }

        /// <summary>
        /// Parses the DataNotificationRequest.
        /// </summary>
        public static void Parse_DataNotificationRequest(ByteBuffer rawData, out DateTime time, out DlmsType data)
        {
            int index = 0;
            Parse_DataNotificationRequest(rawData, ref index, out time, out data);
        }

        /// <summary>
        /// Parses the DataNotificationRequest.
        /// </summary>
        public static void Parse_DataNotificationRequest(ByteBuffer rawData, ref int index, out DateTime time, out DlmsType data)
        {
            // Data notification: 0x0F, four invoke bytes, a date-time or null-data, then the
            // tagged notification body. The four bytes are read only to move index past them.
            if (Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_EventNotificationRequest") != 0x0F)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.Parse_DataNotificationRequest: Expecting DataNotification starting tag.");

            //Parse invoke ID.
            BitConverter.ToUInt32((byte[])Frame.GetNextDataWithFixedLength(rawData, ref index, 4, ""), 0);

            //Parse date and time.
            DlmsType dt;
            // Meters send the date-time as an untagged octet string (its length 12 first); a
            // tagged octet string or null-data is read with its tag.
            if (index < rawData.Count && rawData[index] == 0x0C)
                getNextData(rawData, ref index, 0x09, out dt, null);
            else
                GetNextDataWithTag(rawData, ref index, out dt, null);
            // Null-data means no time was sent, so the local clock time from DateTime.Now is used.
            // An octet string, from either branch above, is passed to DlmsTypeDateTime. Any other
            // type raises InvalidResponse.
            if (dt is DlmsTypeNull)
                time = DateTime.Now;
            else if (dt is DlmsTypeOctetString)
            {
                DlmsTypeDateTime dtt = new DlmsTypeDateTime((dt as DlmsTypeOctetString).ValueAsRawData);
                time = dtt.ValueAsDateTime;
            }
            else
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.Parse_DataNotificationRequest: Expecting DateTime or Null.");
            // The body is read as one tagged value, which may be a structure holding many values.
            GetNextDataWithTag(rawData, ref index, out data, null);
        }

        /// <summary>
        /// Is received data EventNotificationRequest.
        /// </summary>
        public static bool Is_EventNotificationRequest(ByteBuffer data)
        {
            // Only the first byte is examined, and an empty buffer gives false.
            return data.Count > 0 && data[0] == 0xC2;
        }

        //Parses the EventNotificationRequest.
        public static void Parse_EventNotificationRequest(ByteBuffer rawData, out DateTime time, out DlmsObject result)
        {
            int index = 0;
            Parse_EventNotificationRequest(rawData, ref index, out time, out result);
        }

        /// <summary>
        /// Parses the EventNotificationRequest.
        /// </summary>
        public static void Parse_EventNotificationRequest(ByteBuffer rawData, ref int index, out DateTime time, out DlmsObject result)
        {
            // Event notification: 0xC2, a time-present byte, an optional time, an attribute
            // descriptor and the tagged attribute value.
            if (Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_EventNotificationRequest") != 0xC2)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.Parse_EventNotificationRequest: Expecting EventNotificationRequest starting tag.");

            //Get time
            byte hasTime = Frame.GetByte(rawData, ref index, "DlmsFrame.Parse_EventNotificationRequest");
            // Any non-zero byte means a time follows as an untagged octet string: a length, then
            // that many bytes.
            if (hasTime == 0)
            {
                //Event time is not included, use current time.
                time = DateTime.Now;
            }
            else
            {
                DlmsType data;
                getNextData(rawData, ref index, 0x09, out data, null);
                DlmsTypeDateTime t = new DlmsTypeDateTime((data as DlmsTypeOctetString).ValueAsRawData);
                time = t.ValueAsDateTime;
            }
            //Get attribute
            DlmsAttributeDescriptor descriptor = getAttributeDescriptor(rawData, ref index);
            DlmsType val;
            GetNextDataWithTag(rawData, ref index, out val, null);
            // The class id selects the DlmsObject type, and an unknown id raises InvalidResponse.
            Type type = DlmsObject.GetClassType(descriptor.ClassId);
            if (type == null)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                    string.Format("DlmsFrame.Parse_EventNotificationRequest: Unknown object returned (class ID = {0}).", descriptor.ClassId));
            }
            // The object is created through reflection using its constructor with one
            // DlmsTypeOctetString parameter, passing the instance id from the descriptor. A type
            // without that constructor raises InvalidResponse.
            System.Reflection.ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(DlmsTypeOctetString) });
            if (ci == null)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                    string.Format("DlmsFrame.Parse_EventNotificationRequest: Invalid DlmsObject ({0}), cannot find constructor with one parameter with type DlmsOctetString.", type.Name));
            }
            result = (DlmsObject)ci.Invoke(new object[] { descriptor.InstanceId });
            // The received value is written into the attribute the descriptor names, so the
            // returned object carries the notified value in that attribute.
            result.SetAttributeValue(descriptor.AttributeId, val);
        }

        /// <summary>
        /// Gets next data result.
        /// </summary>
        /// <param name="rawData">Received data.</param>
        /// <param name="index">Index to received data.</param>
        /// <param name="accessResult">Data access result.</param>
        /// <param name="result">Get result.</param>
        /// <exception cref="DlmsException" />
        private static void getNextDataResult(ByteBuffer rawData, ref int index, out DlmsTypeDataAccessResult accessResult, out DlmsType result, DlmsPartialParsingInfo parsingInfo)
        {
            // Get-Data-Result: choice 0 followed by a tagged value, or choice 1 followed by one
            // access-error byte. A data result keeps access result 0, and an error result keeps a
            // null-data value.
            accessResult = new DlmsTypeDataAccessResult(0);
            result = new DlmsTypeNull();
            var resultChoice = Frame.GetByte(rawData, ref index, "DlmsFrame.getNextDataResult");
            switch (resultChoice)
            {
                case 0x00:
                    //Data.
                    GetNextDataWithTag(rawData, ref index, out result, parsingInfo);
                    break;
                case 0x01:
                    //Data access error.
                    getNextDataAccessError(rawData, ref index, out accessResult);
                    result = new DlmsTypeNull();
                    break;
                default:
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidResponse,
                        string.Format("DlmsFrame.getNextDataResult: Ivalid Get-Data-Result choice ({0}).", resultChoice));
            }
        }

        /// <summary>
        /// Gets next data access error.
        /// </summary>
        /// <param name="rawData">Received data.</param>
        /// <param name="index">Index to received data.</param>
        /// <param name="accessResult">Data access result.</param>
        /// <exception cref="DlmsException" />
        private static void getNextDataAccessError(ByteBuffer rawData, ref int index, out DlmsTypeDataAccessResult accessResult)
        {
            accessResult = new DlmsTypeDataAccessResult(0);
            // The error code is one byte passed directly to DlmsTypeDataAccessResult.
            var val = Frame.GetByte(rawData, ref index, "DlmsFrame.getNextDataAccessError");
            accessResult = new DlmsTypeDataAccessResult(val);
        }


        /// <summary>
        /// Gets next data.
        /// </summary>
        /// <param name="data">Received data.</param>
        /// <param name="index">Index in received data.</param>
        /// <param name="typeTag">Type tag.</param>
        /// <returns>Next data.</returns>
        /// <exception cref="DlmsException" />
        private static void getNextData(ByteBuffer rawData, ref int index, byte typeTag, out DlmsType result, DlmsPartialParsingInfo parsingInfo)
        {
            // Decodes the body of one value whose tag has already been read, advancing index past
            // it. Fixed-size types read a set number of bytes, strings read a BER length and that
            // many bytes, and containers recurse.
            result = new DlmsTypeNull();
            if (rawData == null)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.getNextData: RawData is null.");
            switch (typeTag)
            {
                //No data.
                case 0x00:
                    // Null-data and don't-care consume no bytes.
                    result = new DlmsTypeNull(Frame.GetNextDataWithFixedLength(rawData, ref index, 0, ""));
                    break;
                //Is array.
                case 0x01:
                    result = new DlmsTypeArray();
                    // Array and structure bodies are a BER count followed by that many tagged
                    // values. Each is read by GetNextDataWithTag, so it can itself be a container.
                    int len = BerEncoding.GetVariableLength(rawData, ref index);
                    for (int pos = 0; pos < len; ++pos)
                    {
                        DlmsType d;
                        GetNextDataWithTag(rawData, ref index, out d, parsingInfo);
                        (result as DlmsTypeArray).Add(d);
                    }
                    break;
                //Is structure.
                case 0x02:
                    result = new DlmsTypeStructure();
                    int len2 = BerEncoding.GetVariableLength(rawData, ref index);
                    for (int pos = 0; pos < len2; ++pos)
                    {
                        DlmsType d;
                        GetNextDataWithTag(rawData, ref index, out d, parsingInfo);
                        (result as DlmsTypeStructure).Add(d);
                    }
                    break;
                //Is boolean.
                case 0x03:
                    // Sizes follow from the tag: 1 byte for boolean, bcd, integer, unsigned and
                    // enum; 2 for long and long-unsigned; 4 for double-long, double-long-unsigned,
                    // floating-point, float32 and time; 5 for date; 8 for long64, long64-unsigned
                    // and float64; 12 for date-time.
                    result = new DlmsTypeBoolean(Frame.GetNextDataWithFixedLength(rawData, ref index, 1, ""));
                    break;
                //Is bit string.
                case 0x04:
                    // The bit-string length is a bit count, which
                    // getNextDataWithVariableLengthForBitString converts to whole bytes.
                    result = new DlmsTypeBitString(getNextDataWithVariableLengthForBitString(rawData, ref index));
                    break;
                //Is Int32.
                case 0x05:
                    result = new DlmsTypeDoubleLong(Frame.GetNextDataWithFixedLength(rawData, ref index, 4, ""));
                    break;
                //Is UInt32.
                case 0x06:
                    result = new DlmsTypeDoubleLongUnsigned(Frame.GetNextDataWithFixedLength(rawData, ref index, 4, ""));
                    break;
                //Is floating point.
                case 0x07:
                    result = new DlmsTypeFloatingPoint(Frame.GetNextDataWithFixedLength(rawData, ref index, 4, ""));
                    break;
                //Is byte array.
                case 0x09:
                    // Strings keep their raw bytes. The three string tags differ only in the
                    // DlmsType class created.
                    result = new DlmsTypeOctetString(Frame.GetNextDataWithVariableLength(rawData, ref index, ""));
                    break;
                //Is string.
                case 0x0A:
                    result = new DlmsTypeVisibleString(Frame.GetNextDataWithVariableLength(rawData, ref index, ""));
                    break;
                //Is UTF8 string.
                case 0x0C:
                    result = new DlmsTypeUTF8String(Frame.GetNextDataWithVariableLength(rawData, ref index, ""));
                    break;
                //Is Bcd.
                case 0x0D:
                    result = new DlmsTypeBcd(Frame.GetNextDataWithFixedLength(rawData, ref index, 1, ""));
                    break;
                //Is Int8.
                case 0x0F:
                    result = new DlmsTypeInteger(Frame.GetNextDataWithFixedLength(rawData, ref index, 1, ""));
                    break;
                //Is Int16.
                case 0x10:
                    result = new DlmsTypeLong(Frame.GetNextDataWithFixedLength(rawData, ref index, 2, ""));
                    break;
                //Is UInt8.
                case 0x11:
                    result = new DlmsTypeUnsigned(Frame.GetNextDataWithFixedLength(rawData, ref index, 1, ""));
                    break;
                //Is UInt16.
                case 0x12:
                    result = new DlmsTypeLongUnsigned(Frame.GetNextDataWithFixedLength(rawData, ref index, 2, ""));
                    break;
                //Is Compact Array.
                case 0x13:
                    result = new DlmsTypeCompactArray();
                    //Get type
                    var descriptor = getTypeDescriptor(rawData, ref index);
                    var cnt = BerEncoding.GetVariableLength(rawData, ref index);
                    // start marks the first content byte. Because the loop compares bytes consumed
                    // with cnt, a last element that runs past cnt is still read whole and then
                    // ends the loop.
                    var start = index;
                    // The compact array length counts bytes of content, not elements. Elements are
                    // read until that many bytes have been consumed. With a descriptor of a structure
                    // of two long-unsigned values and cnt 8, two structures of 4 bytes each are read.
                    while ((index - start) < cnt)
                    {
                        DlmsType d;
                        // Compact array elements carry no type tag of their own. Each type comes
                        // from the shared descriptor in turn; a structure descriptor gives one
                        // structure per element, holding that element's fields.
                        if (descriptor.TypeTag == DlmsTypeStructure.TYPE_ID)
                        {
                            var row = new DlmsTypeStructure();
                            for (int field = 0; field < descriptor.ComplexTypeDescriptos.Length; field++)
                            {
                                // The row takes as many fields as the structure descriptor lists,
                                // so a two-field descriptor reads two values per element.
                                getNextData(rawData, ref index, descriptor.GetNextTag(), out d, parsingInfo);
                                row.Add(d);
                            }
                            d = row;
                        }
                        else
                            getNextData(rawData, ref index, descriptor.GetNextTag(), out d, parsingInfo);
                        (result as DlmsTypeCompactArray).Add(d);
                    }
                    break;
                //Is Int64.
                case 0x14:
                    result = new DlmsTypeLong64(Frame.GetNextDataWithFixedLength(rawData, ref index, 8, ""));
                    break;
                //Is UInt64.
                case 0x15:
                    result = new DlmsTypeLong64Unsigned(Frame.GetNextDataWithFixedLength(rawData, ref index, 8, ""));
                    break;
                //Is ENUM.
                case 0x16:
                    result = new DlmsTypeEnum(Frame.GetNextDataWithFixedLength(rawData, ref index, 1, ""));
                    break;
                //Is float32.
                case 0x17:
                    result = new DlmsTypeFloat32(Frame.GetNextDataWithFixedLength(rawData, ref index, 4, ""));
                    break;
                //Is float64.
                case 0x18:
                    result = new DlmsTypeFloat64(Frame.GetNextDataWithFixedLength(rawData, ref index, 8, ""));
                    break;
                //Is Date time.
                case 0x19:
                    result = new DlmsTypeDateTime(Frame.GetNextDataWithFixedLength(rawData, ref index, 12, ""));
                    break;
                //Is date.
                case 0x1A:
                    result = new DlmsTypeDate(Frame.GetNextDataWithFixedLength(rawData, ref index, 5, ""));
                    break;
                //Is time.
                case 0x1B:
                    result = new DlmsTypeTime(Frame.GetNextDataWithFixedLength(rawData, ref index, 4, ""));
                    break;
                //Is Don't Care.
                case 0xFF:
                    result = new DlmsTypeDontCare(Frame.GetNextDataWithFixedLength(rawData, ref index, 0, ""));
                    break;
                default:
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse, string.Format("DlmsFrame.getNextData: Unknown type tag ({0}).", typeTag));
            }
            // parsingInfo is told about each value after its contents, so the items of a structure
            // are reported before the structure itself. Compact-array fields are reported without
            // the row structures that hold them, followed by the compact array.
            if (parsingInfo != null)
                parsingInfo.NextDataParsed(result);
        }

        /// <summary>
        /// Get next data with variable bit length.
        /// </summary>
        /// <param name="rawData">Raw data</param>
        /// <param name="index">Current index to raw data.</param>
        private static ByteBuffer getNextDataWithVariableLengthForBitString(ByteBuffer rawData, ref int index)
        {
            if (rawData == null)
                throw new DlmsException(
                    DlmsExceptionKind.InvalidResponse,
                    "DlmsFrame.getNextDataWithVariableBitLength: RawData is null.");

            // The length is a count of bits, rounded up to whole bytes: 12 bits need 2 bytes, 16
            // bits need 2, and 0 bits need none.
            int len = BerEncoding.GetVariableLength(rawData, ref index);
            int count = (int)Math.Ceiling((double)len / (double)8);
            // Too few remaining bytes raises InvalidResponse before GetRange is called.
            if (rawData.Count - index < count)
                throw new DlmsException(
                    DlmsExceptionKind.InvalidResponse,
                    "DlmsFrame.getNextDataWithVariableBitLength: Invalid RawData length.");
            ByteBuffer tmp = rawData.GetRange(index, count);
            // Only the bytes are returned, not the bit count, so CreateRawtData later writes the
            // length as the byte count times 8.
            index += count;
            return tmp;
        }

        /// <summary>
        /// Gets the element count of a sequence where every element takes at least one byte.
        /// </summary>
        private static int getElementCount(ByteBuffer rawData, ref int index, string method)
        {
            // Each element needs at least one byte, so a count above the remaining bytes cannot be
            // valid. With 5 bytes left, a count of 200 raises InvalidResponse before an array of
            // 200 is allocated. A negative value is rejected as well.
            int count = BerEncoding.GetVariableLength(rawData, ref index);
            if (count < 0 || count > rawData.Count - index)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                    string.Format("{0}: Invalid element count ({1}).", method, count));
            return count;
        }

        /// <summary>
        /// Get data type descriptor.
        /// </summary>
        public static DlmsTypeDescriptor getTypeDescriptor(ByteBuffer rawData, ref int index)
        {
            //Get type.
            byte tag = Frame.GetByte(rawData, ref index, "DlmsFrame.getTypeDescriptor");
            // Descriptor layouts: an array is 01, a 2-byte element count and one element
            // descriptor; a structure is 02, a count and one descriptor per field; any other tag
            // stands alone. 01 00 03 12 describes three long-unsigned elements, and 02 02 12 12
            // describes a structure of two.
            switch (tag)
            {
                case 0x01: //array
                    // The element count is read as a 2-byte DlmsTypeLongUnsigned.
                    DlmsTypeLongUnsigned array = new DlmsTypeLongUnsigned(Frame.GetNextDataWithFixedLength(rawData, ref index, 2, ""));
                    DlmsTypeDescriptor t = getTypeDescriptor(rawData, ref index);
                    DlmsTypeDescriptor[] ts = new DlmsTypeDescriptor[(int)array.Value];
                    // Every slot holds the same descriptor object, parsed once, because all
                    // elements of an array share one type.
                    for (int pos = 0; pos < ts.Length; ++pos)
                        ts[pos] = t;
                    return new DlmsTypeDescriptor(tag, ts);
                case 0x02: //structure
                    // The field count is bounded by the remaining bytes, since each field
                    // descriptor takes at least one byte.
                    int cnt = getElementCount(rawData, ref index, "DlmsFrame.getTypeDescriptor");
                    var descriptors = new DlmsTypeDescriptor[cnt];
                    // Get data types of the items inside the complex type.
                    for (int pos = 0; pos < descriptors.Length; ++pos)
                        descriptors[pos] = getTypeDescriptor(rawData, ref index);
                    return new DlmsTypeDescriptor(tag, descriptors);
                default:
                    return new DlmsTypeDescriptor(tag);
            }
        }

        /// <summary>
        /// Gets attribute descriptor. Reads the next data from the received data.
        /// This methods trying to fin it that is attribute tag 18 used or not. 
        /// If used extra tag (0x12) and length (0x06) bytes are not added.
        /// </summary>        
        /// <param name="rawData">Received data.</param>
        /// <param name="index">Index to received data.</param>
        /// <returns>Attribute descriptor.</returns>
        /// <exception cref="DlmsException" />
        private static DlmsAttributeDescriptor getAttributeDescriptor(ByteBuffer rawData, ref int index)
        {
            //Get class id.
            byte tag = Frame.GetByte(rawData, ref index, "");
            // The first byte is only peeked at: index steps back so the class id is read whole in
            // either case. 0x12 means every part carries a type tag; any other byte means the
            // parts are untagged.
            bool usesTag18 = tag == 0x12;
            //Replace index back so we can get the correct class id value.
            --index;

            DlmsType classId;
            // Untagged layout: a 2-byte class id, a 6-byte instance id and a 1-byte attribute id.
            // 00 03, six id bytes and 02 give class 3 and attribute 2; the tagged form of the same
            // descriptor is 12 00 03, 09 06 with the id bytes, then 0F 02.
            if (usesTag18)
                GetNextDataWithTag(rawData, ref index, out classId, null);
            else
                getNextData(rawData, ref index, 0x12, out classId, null);

            //Get instance id.
            DlmsType instanceId;
            if (usesTag18)
                GetNextDataWithTag(rawData, ref index, out instanceId, null);
            else
            {
                //Instance ID is fixed length of 6 bytes.
                if (rawData.Count - index < 6)
                {
                    // A buffer too short for the instance id raises a DlmsException here instead
                    // of letting GetRange fail.
                    throw new DlmsException("DlmsFrame.getAttributeDescriptor: Invalid raw data length.");
                }
                instanceId = new DlmsTypeOctetString(rawData.GetRange(index, 6));
                index += 6;
            }
            //Get attribute id.
            DlmsType attributeId;
            if (usesTag18)
                GetNextDataWithTag(rawData, ref index, out attributeId, null);
            else
                getNextData(rawData, ref index, 0x0F, out attributeId, null);
            // The casts expect long-unsigned, octet-string and integer values, which is what the
            // untagged branch builds.
            return new DlmsAttributeDescriptor(
                (classId as DlmsTypeLongUnsigned).Value,
                (instanceId as DlmsTypeOctetString),
                (attributeId as DlmsTypeInteger).Value);
        }

        private static void parseConfirmedServiceError(ByteBuffer rawData, ref int index)
        {
            // Reads the service, error class and detail at index, index + 1 and index + 2 without
            // moving index, and always ends by throwing: unknown values give InvalidResponse and
            // known ones a ServiceError with the built text. For 05 05 01 the text is "read:
            // access - scope-of-access-violated (access denied through authorisation reason)".
            if (rawData.Count - index < 3)
                throw new DlmsException("DlmsFrame.parseConfirmedServiceError: Invalid ConfirmedServiceError length.");
            string str = rsConfirmedServiceErrorIn + " ";
            //Get conficed type
            switch (rawData[index])
            {
                case 0x01:
                    str = "initateError: ";
                    break;
                case 0x02:
                    str = "getStatus: ";
                    break;
                case 0x03:
                    str = "getNameList: ";
                    break;
                case 0x04:
                    str = "getVariableAttribute: ";
                    break;
                case 0x05:
                    str = "read: ";
                    break;
                case 0x06:
                    str = "write: ";
                    break;
                case 0x07:
                    str = "getDataSetAttribute: ";
                    break;
                case 0x08:
                    str = "getTIAttribute: ";
                    break;
                case 0x09:
                    str = "changeScope: ";
                    break;
                case 0x0A:
                    str = "start: ";
                    break;
                case 0x0B:
                    str = "stop: ";
                    break;
                case 0x0C:
                    str = "resume: ";
                    break;
                case 0x0D:
                    str = "makeUsable: ";
                    break;
                case 0x0E:
                    str = "initiateLoad: ";
                    break;
                case 0x0F:
                    str = "loadSegment: ";
                    break;
                case 0x10:
                    str = "terminateLoad: ";
                    break;
                case 0x11:
                    str = "initiateUpLoad: ";
                    break;
                case 0x12:
                    str = "upLoadSegment: ";
                    break;
                case 0x13:
                    str = "terminateUpLoad: ";
                    break;
                default:
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                        string.Format("DlmsFrame.parseConfirmedServiceError: Invalid method ({0}).", rawData[index]));
            }
            // Unlike parse_ServiceError, unknown error classes and unknown detail values throw
            // here.
            switch (rawData[index + 1])
            {
                case 0x00: //ApplicationReference
                    str += "applcation-reference - ";
                    switch (rawData[index + 2])
                    {
                        case 0:
                            str += "other";
                            break;
                        case 1:
                            str += "time-elapsed (time out since request sent)";
                            break;
                        case 2:
                            str += "application-unreachable (peer AEi not reachable)";
                            break;
                        case 3:
                            str += "application-reference-invalid (addressing trouble)";
                            break;
                        case 4:
                            str += "application-context-unsupported (application-context incompatibility)";
                            break;
                        case 5:
                            str += "provider-communication-error (error at the local or distant equipment)";
                            break;
                        case 6:
                            str += "deciphering-error (error detected by the deciphering function)";
                            break;
                        default:
                            throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                                string.Format("DlmsFrame.parseConfirmedServiceError: Invalid error description ({0}) for ServiceError = {1}.", rawData[index + 2], rawData[index + 1]));
                    }
                    break;
                case 0x01: //HardwareResource
                    str += "hardware-resource - ";
                    switch (rawData[index + 2])
                    {
                        case 0:
                            str += "other";
                            break;
                        case 1:
                            str += "memory-unavailable";
                            break;
                        case 2:
                            str += "processor-resource-unavailable";
                            break;
                        case 3:
                            str += "mass-storage-unavailable";
                            break;
                        case 4:
                            str += "other-resource-unavailable";
                            break;
                        default:
                            throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                                string.Format("DlmsFrame.parseConfirmedServiceError: Invalid error description ({0}) for ServiceError = {1}.", rawData[index + 2], rawData[index + 1]));
                    }
                    break;
                case 0x02: //VdeStateError
                    str += "vde-state-error - ";
                    switch (rawData[index + 2])
                    {
                        case 0:
                            str += "other";
                            break;
                        case 1:
                            str += "no-dlms-context";
                            break;
                        case 2:
                            str += "loading-data-set";
                            break;
                        case 3:
                            str += "status-nochange";
                            break;
                        case 4:
                            str += "status-inoperable";
                            break;
                        default:
                            throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                                string.Format("DlmsFrame.parseConfirmedServiceError: Invalid error description ({0}) for ServiceError = {1}.", rawData[index + 2], rawData[index + 1]));
                    }
                    break;
                case 0x03: //Service
                    str += "service - ";
                    switch (rawData[index + 2])
                    {
                        case 0:
                            str += "other";
                            break;
                        case 1:
                            str += "pdu-size (pdu too long)";
                            break;
                        case 2:
                            str += "service-unsupported (as defined in the conformance block)";
                            break;
                        default:
                            throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                                string.Format("DlmsFrame.parseConfirmedServiceError: Invalid error description ({0}) for ServiceError = {1}.", rawData[index + 2], rawData[index + 1]));
                    }
                    break;
                case 0x04: //Definition
                    str += "definition - ";
                    switch (rawData[index + 2])
                    {
                        case 0:
                            str += "other";
                            break;
                        case 1:
                            str += "object-undefined (object not defined at the VDE)";
                            break;
                        case 2:
                            str += "object-class-inconsistent (class of object incompatible with asked service)";
                            break;
                        case 3:
                            str += "object-attribute-inconsistent (object attributes are inconsistent)";
                            break;
                        default:
                            throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                                string.Format("DlmsFrame.parseConfirmedServiceError: Invalid error description ({0}) for ServiceError = {1}.", rawData[index + 2], rawData[index + 1]));
                    }
                    break;
                case 0x05: //Access
                    str += "access - ";
                    switch (rawData[index + 2])
                    {
                        case 0:
                            str += "other";
                            break;
                        case 1:
                            str += "scope-of-access-violated (access denied through authorisation reason)";
                            break;
                        case 2:
                            str += "object-access-violated (access incompatible with object attribute)";
                            break;
                        case 3:
                            str += "hardware-fault (access fail for hardware reason)";
                            break;
                        case 4:
                            str += "object-unavailable (VDE hands object for unavailable)";
                            break;
                        default:
                            throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                                string.Format("DlmsFrame.parseConfirmedServiceError: Invalid error description ({0}) for ServiceError = {1}.", rawData[index + 2], rawData[index + 1]));
                    }
                    break;
                case 0x06: //Initiate
                    str += "initiate - ";
                    switch (rawData[index + 2])
                    {
                        case 0:
                            str += "other";
                            break;
                        case 1:
                            str += "dlms-version-too-low (proposed DLMS version too low)";
                            break;
                        case 2:
                            str += "incompatible-conformance (proposed service not sufficient)";
                            break;
                        case 3:
                            str += "pdu-size-too-short (proposed PDU size too short)";
                            break;
                        case 4:
                            str += "refused-by-the-VDE-Handler (vaa creation impossible or not allowed)";
                            break;
                        default:
                            throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                                string.Format("DlmsFrame.parseConfirmedServiceError: Invalid error description ({0}) for ServiceError = {1}.", rawData[index + 2], rawData[index + 1]));
                    }
                    break;
                case 0x07: //LoadDataSet
                    str += "load-data-set - ";
                    switch (rawData[index + 2])
                    {
                        case 0:
                            str += "other";
                            break;
                        case 1:
                            str += "primitive-out-of-sequence (according to the DataSet loading state transitions)";
                            break;
                        case 2:
                            str += "not-loadable (loadable attribute set to FALSE)";
                            break;
                        case 3:
                            str += "dataset-size-too-large (evaluated Data Set size too large)";
                            break;
                        case 4:
                            str += "not-awaited-segment (proposed segment not awaited)";
                            break;
                        case 5:
                            str += "interpretation-failure (segment interpretation error)";
                            break;
                        case 6:
                            str += "storage-failure (segment storage error)";
                            break;
                        case 7:
                            str += "data-set-not-ready (Data Set not in correct state for uploading)";
                            break;
                        default:
                            throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                                string.Format("DlmsFrame.parseConfirmedServiceError: Invalid error description ({0}) for ServiceError = {1}.", rawData[index + 2], rawData[index + 1]));
                    }
                    break;
                // Change-scope adds no detail text, but the length check above still required
                // three bytes.
                case 0x08: //ChangeScope
                    str += "change-scope";
                    break;
                case 0x09: //Task
                    str += "task - ";
                    switch (rawData[index + 2])
                    {
                        case 0:
                            str += "other";
                            break;
                        case 1:
                            str += "no-remote-control (Remote Control parameter set to FALSE)";
                            break;
                        case 2:
                            str += "ti-stopped (TI in stopped state)";
                            break;
                        case 3:
                            str += "ti-running (TI in running state)";
                            break;
                        case 4:
                            str += "ti-unusable (TI in unusable state)";
                            break;
                        default:
                            throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                                string.Format("DlmsFrame.parseConfirmedServiceError: Invalid error description ({0}) for ServiceError = {1}.", rawData[index + 2], rawData[index + 1]));
                    }
                    break;
                default:
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse,
                        string.Format("DlmsFrame.parseConfirmedServiceError: Invalid ServiceError ({0}).", rawData[index + 1]));
            }
            // Reached only after a known service, class and detail. The ServiceError kind carries
            // the built text out through Parse_AARE to its caller.
            throw new DlmsException(DlmsExceptionKind.ServiceError, str);
        }

        #region RESOURCES
        /// <summary>
        /// Each rs property asks rm for its text by key on every access; nothing is cached here.
        /// </summary>
        private static string rsAssociationResultRejectPermanent
        {
            get
            {
                return rm.GetString("AssociationResultRejectPermanent");
            }
        }
        private static string rsAssociationResultRejectTransient
        {
            get
            {
                return rm.GetString("AssociationResultRejectTransient");
            }
        }
        private static string rsAssociationDiagnosticNoReason
        {
            get
            {
                return rm.GetString("AssociationDiagnosticNoReason");
            }
        }

        private static string rsAssociationDiagnosticContextNameNotSupported
        {
            get
            {
                return rm.GetString("AssociationDiagnosticContextNameNotSupported");
            }
        }

        private static string rsAssociationDiagnosticMechanismNameNotRecognized
        {
            get
            {
                return rm.GetString("AssociationDiagnosticMechanismNameNotRecognized");
            }
        }

        private static string rsAssociationDiagnosticAuthenticationFailure
        {
            get
            {
                return rm.GetString("AssociationDiagnosticAuthenticationFailure");
            }
        }

        private static string rsAssociationDiagnosticAuthenticationRequired
        {
            get
            {
                return rm.GetString("AssociationDiagnosticAuthenticationRequired");
            }
        }

        private static string rsConfirmedServiceErrorIn
        {
            get
            {
                return rm.GetString("ConfirmedServiceErrorIn");
            }
        }

        private static string rsAuthValueNotSet
        {
            get
            {
                return rm.GetString("AuthValueNotSet");
            }
        }

        /// <summary>
        /// One shared manager, created with typeof(DlmsFrame), supplies every error text of this
        /// class through the rs properties.
        /// </summary>
        private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsFrame));
        #endregion RESOURCES
    }
}
