/*
 * Models parts of a DLMS request: a security header whose control byte packs a suite id and three
 * flags ahead of a frame counter, descriptors paired with values that report their encoded size,
 * and a collection that splits variable writes into batches. The collection keeps a cursor,
 * CurrentIndex, between calls. GetNextVariablesForWriteRequest takes as many values from the
 * cursor as fit within the PDU limit and moves the cursor past them, so repeated calls walk the
 * array. ResetCurrentIndex rewinds the cursor to zero for a new request.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class SecurityHeader
    {
        public int Length { get { return 5; } }

        public byte SecuritySuiteId { get; private set; }

        public byte[] SCField { get; private set; }

        public bool Encryption { get; private set; }
        public bool Authentization { get; private set; }
        public bool Broadcast { get; private set; }

        public FrameCounter FrameCounter { get; private set; }
        public SecurityHeader(byte securitySuiteId, bool encryption, bool authentization, bool broadcast, FrameCounter frameCounter)
        {
            SecuritySuiteId = securitySuiteId;
            Encryption = encryption;
            Authentization = authentization;
            Broadcast = broadcast;

            System.Collections.BitArray bitsSSId = new System.Collections.BitArray(new byte[] { SecuritySuiteId });

            // BitArray counts bits from the least significant, so position i here becomes bit i of
            // the byte. Bits 0 to 3 take bits 0, 1, 3 and 4 of the suite id, authentization is bit
            // 4, encryption bit 5, broadcast bit 6, and bit 7 stays clear. For suite 0 with
            // encryption and authentization set, the byte is 0x30.
            System.Collections.BitArray scField = new System.Collections.BitArray(new bool[] { bitsSSId[0], bitsSSId[1], bitsSSId[3], bitsSSId[4], Authentization, Encryption, Broadcast, false });

            this.SCField = new byte[1];
            // Eight bits fill exactly the one byte of SCField.
            scField.CopyTo(SCField, 0);

            this.FrameCounter = frameCounter;
        }

        public ByteBuffer Create()
        {
            // The control byte comes first and the frame counter follows, which is the order Parse
            // reads them in.
            return SCField + FrameCounter.CreateRawData();
        }

        public static SecurityHeader Parse(ByteBuffer data, ref int index)
        {
            // Advances index past the control byte, so FrameCounter.Parse starts at the byte after
            // it.
            byte scField = Frame.GetByte(data, ref index, "");
            System.Collections.BitArray bits = new System.Collections.BitArray(new byte[] { scField });

            // The suite id is the low nibble. The constructor takes encryption before
            // authentization, so bit 5 is passed as encryption and bit 4 as authentization. A byte
            // of 0x30 parses to suite 0 with both flags set and broadcast off.
            return new SecurityHeader((byte)(scField & 15), bits[5], bits[4], bits[6], FrameCounter.Parse(data, ref index));
        }
    }

    public class CosemAttributeValue
    {
        /// <summary>
        /// Attribute/Variable to write.
        /// </summary>
        public CosemAttributeDecsriptorWithSelection Attribute { get; set; }

        /// <summary>
        /// Value to write.
        /// </summary>
        public DlmsType Value { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CosemAttributeValue(CosemAttributeDecsriptorWithSelection attribute, DlmsType value)
        {
            Attribute = attribute;
            Value = value;
        }

        public int GetSize()
        {
            // Encodes the value with its tag on every call just to count bytes, then adds the
            // descriptor's own size.
            return DlmsFrame.CreateRawDataWithTag(Value).Count + Attribute.GetSizeInBytes();
        }
    }

    public class CosemVariableValue
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CosemVariableValue(CosemVariableDescriptorWithSelection variable, DlmsType value)
        {
            Variable = variable;
            Value = value;
        }

        /// <summary>
        /// Variable to write.
        /// </summary>
        public CosemVariableDescriptorWithSelection Variable { get; set; }

        /// <summary>
        /// Value to write.
        /// </summary>
        public DlmsType Value { get; set; }

        public int GetSize()
        {
            // Same sizing as for attributes: the tagged value length plus the variable
            // descriptor's size.
            return DlmsFrame.CreateRawDataWithTag(Value).Count + Variable.GetSizeInBytes();
        }
    }

    public class CosemVariableValueCollection
    {
        private CosemVariableValue[] _VariableValues;

        /// <summary>
        /// Конструктор для возможности записи атрибутов.
        /// </summary>
        public CosemVariableValueCollection(CosemVariableDescriptorWithSelection[] variables, DlmsType[] values)
        {
            if (variables == null)
                throw new System.ArgumentException("CosemVariableValueCollection: Variables is null.");
            if (values == null)
                throw new System.ArgumentException("CosemVariableValueCollection: Values is null.");
            if (variables.Length != values.Length)
                throw new System.ArgumentException("CosemVariableValueCollection: Invalid length attributes or values for creating collection.");
            // Variables and values are paired by position, so both arrays must be in the same
            // order.
            this._VariableValues = new CosemVariableValue[variables.Length];
            for (int i = 0; i < VariableValues.Length; i++)
                VariableValues[i] = new CosemVariableValue(variables[i], values[i]);
        }

        public CosemVariableValue[] VariableValues
        {
            get { return this._VariableValues; }
        }

        public int VariablesCount
        {
            get { return VariableValues.Length; }
        }

        /// <summary>
        /// Текущий индекс найденного в весь массив объекта.
        /// </summary>
        public int CurrentIndex { get; private set; }
        /// <summary>
        /// Сбрасываем текущий индекс на нулевое значение. Нужен при отправке запроса на этапе получения значения.
        /// </summary>
        public void ResetCurrentIndex() { CurrentIndex = 0; }
        /// <summary>
        /// Проверяем, превышают ли данные размер PDU USer Info. Если превышают, то использовать Блочную передачу с помощью LastDataBlock.
        /// Если не превышает, то записываем Blocking = 0 и отправляем запрос на получение значений.
        /// </summary>
        public bool CheckIfUseBlockTransfer(ushort maxPDUSize, bool multipleReferences, bool ciphered, bool authentized)
        {
            // Measures one write request holding every value. True means the full set exceeds
            // maxPDUSize and has to be sent in parts.
            return maxPDUSize < DlmsFramesLength.LengthOfWriteReq(VariableValues, ciphered, authentized);
        }
        /// <summary>
        /// Получаем объекты для записи значений, так чтобы они помещались в пределах MaxPDUSize USer Info. Если превышают, то использовать Блочную передачу с помощью LastDataBlock.
        /// </summary>
        public CosemVariableValue[] GetNextVariablesForWriteRequest(ushort maxPDUSize, bool multipleReferences, bool ciphered, bool authentized)
        {
            System.Collections.Generic.List<CosemVariableValue> _CurrentValues = new System.Collections.Generic.List<CosemVariableValue>();

            // Without multiple references, only the first value is ever taken. Once CurrentIndex
            // reaches 1, later calls return an empty array until ResetCurrentIndex is called.
            int count = multipleReferences ? VariableValues.Length : 1;

            while (CurrentIndex < count)
            {
                _CurrentValues.Add(VariableValues[CurrentIndex]);
                // Sizes the batch with the new value included and drops that value if the batch no
                // longer fits. With a limit of 100 and request lengths of 40, 90 and 130 for one,
                // two and three values, the call returns two values and leaves CurrentIndex at 2.
                // If a single value alone exceeds the limit, the result is empty and the cursor
                // stays put.
                if (DlmsFramesLength.LengthOfWriteReq(_CurrentValues.ToArray(), ciphered, authentized) > maxPDUSize)
                {
                    _CurrentValues.RemoveAt(_CurrentValues.Count - 1);
                    break;
                }
                else
                    CurrentIndex++;
            }
            return _CurrentValues.ToArray();
        }
    }
}
