namespace SelmeVia.Protocols.Flag1
{
    using System;
    using System.Collections;

    using SelmeVia;

    /// <summary>
    /// One address(value*unit) item as sent in command frames; building and parsing use the same
    /// delimiters.
    /// </summary>
    public class DataSet
    {
        /// <summary>
        /// The character that signals the start of the value, following the address.
        /// </summary>
        private const char VALUE_BEGIN_DELIMITER = '(';

        /// <summary>
        /// The character that signals the end of the value and line.
        /// </summary>
        private const char VALUE_END_DELIMITER = ')';

        /// <summary>
        /// The character that signals the end of the value, preceding the unit.
        /// </summary>
        private const char VALUE_UNIT_DELIMITER = '*';
        
        /// <summary>
        /// Gets or sets the address part of the data.
        /// </summary>
        public string Address { get; set; }
        
        /// <summary>
        /// Gets or sets the value part of the data.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the unit part of the data.
        /// </summary>
        public string Unit { get; set; }
        
        /// <summary>
        /// Initializes a new empty DataSet.
        /// </summary>
        public DataSet()
        {
            Address = "";
            Value = "";
            Unit = "";
        }
        
        /// <summary>
        /// Create CursorData according to the value set.
        /// </summary>
        /// <returns>Formatted string of info.</returns>
        public string Create()
        {
            string CursorData = string.Empty;

            // An all-empty set yields an empty string so the command frame carries no STX data
            // part.
            if (string.IsNullOrEmpty(Address) && string.IsNullOrEmpty(Value) && string.IsNullOrEmpty(Unit))
                return CursorData;

            if (!string.IsNullOrEmpty(Address))
                CursorData = Address;

            CursorData += VALUE_BEGIN_DELIMITER;

            if (!string.IsNullOrEmpty(Value))
                CursorData += Value;

            if (!string.IsNullOrEmpty(Unit))
                CursorData += VALUE_UNIT_DELIMITER + Unit;

            return CursorData + VALUE_END_DELIMITER;
        }

        /// <summary>
        /// Must match the length of Create(): the two brackets plus one for '*' when a unit is
        /// present, e.g. "1.8.0", "5", "kWh" gives 5+1+4+2 = 12.
        /// </summary>
        public int GetLength()
        {
            int Result = string.IsNullOrEmpty(Address) ? 0 : Address.Length;
            if (!string.IsNullOrEmpty(Value))
                Result += Value.Length;
            if (!string.IsNullOrEmpty(Unit))
                Result += Unit.Length + 1;
            return Result + 2;  // for Delimeters
        }

        /// <summary>
        /// Splits address, value and unit character by character over as many sets as needed so
        /// each set's GetLength() stays within maxMsgLength.
        /// </summary>
        public static DataSet[] Create(string address, string value, string unit, Int32 maxMsgLength = Int32.MaxValue)
        {
            ArrayList Result = new ArrayList();

            DataSet DS = new DataSet();
            Result.Add(DS);

            if (!string.IsNullOrEmpty(address))
            {
                for (int Idx = 0; Idx < address.Length; Idx++)
                {
                    // The check uses the length before adding, so a set may also be cut in the
                    // middle of a field; the next set continues the same field.
                    if (DS.GetLength() + 1 <= maxMsgLength)  // +1 for next char
                        DS.Address += address[Idx];
                    else
                    {
                        DS = new DataSet();
                        Result.Add(DS);
                        DS.Address += address[Idx];
                    }
                }
            }
            if (!string.IsNullOrEmpty(value))
            {
                for (int Idx = 0; Idx < value.Length; Idx++)
                {
                    if (DS.GetLength() + 1 <= maxMsgLength)  // +1 for next char
                        DS.Value += value[Idx];
                    else
                    {
                        DS = new DataSet();
                        Result.Add(DS);
                        DS.Value += value[Idx];
                    }
                }
            }
            if (!string.IsNullOrEmpty(unit))
            {
                for (int Idx = 0; Idx < unit.Length; Idx++)
                {
                    if (DS.GetLength() + (string.IsNullOrEmpty(DS.Unit) ? 2 : 1) <= maxMsgLength)  // +1 for next char, +1 for '*' before the first
                        DS.Unit += unit[Idx];
                    else
                    {
                        DS = new DataSet();
                        Result.Add(DS);
                        DS.Unit += unit[Idx];
                    }
                }
            }


            return (DataSet[])Result.ToArray(typeof(DataSet));
        }

        /// <summary>
        /// Each ')' ends an item; fragments with no '(' (such as trailing text) are skipped.
        /// </summary>
        public static DataSet[] Parse(string data)
        {
            var items = data.Split(')');
            var result = new System.Collections.Generic.List<DataSet>();
            foreach (var item in items)
            {
                int index = item.IndexOf('(');
                if (index < 0)
                    continue;

                var dataSet = new DataSet
                {
                    Address = item.Substring(0, index)
                };

                var strValue = item.Substring(index + 1).TrimEnd(')');
                index = strValue.IndexOf('*');
                if (index < 0)
                    dataSet.Value = strValue;
                else
                {
                    dataSet.Value = strValue.Substring(0, index);
                    // Only the first '*' separates value and unit; later ones stay in the unit.
                    dataSet.Unit = strValue.Substring(index + 1);
                }
                result.Add(dataSet);
            }

            return result.ToArray();
        }
    }
}
