/*
 * Parses one counter item of the form register(value*unit)(timestamp) into its parts and exposes
 * them as properties. The constructor does all the work in one left-to-right pass. It splits off
 * the register at the first '(' and takes a storage number after a '*' in the register. It then
 * picks the value bracket, switching to a later bracket pair when that pair holds a unit
 * delimiter, splits value from unit, and reads an optional trailing timestamp group. Every parse
 * failure surfaces as a FlagException of kind DataParsingFailed, and only Unit can change after
 * construction.
 */
namespace SelmeVia.Protocols.Flag1
{
    using System;

    public class CounterResult
    {
        private string _Register;
        private string _Value;
        private string _Unit;
        /// <summary>
        /// Null unless the register contains '*' after its first character, so register "1.8.0*03"
        /// gives 3.
        /// </summary>
        private Int32? _StorageNumber;
        /// <summary>
        /// Keeps the DateTime default when no timestamp group follows or the group is the all-zero
        /// placeholder.
        /// </summary>
        private DateTime _TimeStamp;
        /// <summary>
        /// True only when the unit was introduced by '#' rather than '*'.
        /// </summary>
        private bool _CurrentTariff;

        public CounterResult(string aData)
        {
            // Without an opening bracket there is no value, so the item cannot be parsed.
            int Index = aData.IndexOf('(');
            if (Index == -1)
                throw new FlagException(FlagExceptionKind.DataParsingFailed, FlagFrame.rsDataParsingFailed);
            _Register = aData.Substring(0, Index);
            int AmpIdx = _Register.IndexOf('*');
            // A '*' at position 0 is not treated as a storage delimiter, and the text after the
            // '*' must be an integer or parsing fails.
            if (AmpIdx > 0)  // Storage number
            {
                try
                {
                    _StorageNumber = Int32.Parse(_Register.Substring(AmpIdx + 1)); 
                }
                catch (Exception E)
                {
                    throw new FlagException(FlagExceptionKind.DataParsingFailed, FlagFrame.rsDataParsingFailed + ". " + E.Message);
                }
            }
            int ToIndex = aData.IndexOf(')', Index);
            if (ToIndex < 0)
                ToIndex = aData.Length;
            else
            {
                // Check for nested brackets
                int NBIdx = aData.IndexOf('(', ToIndex+1);
                // When a later bracket pair contains '*' or '#' before its ')', the value and unit
                // are read from that pair instead, so "X(a)(5*kWh)" gives value "5" and unit
                // "kWh".
                if (NBIdx >= 0)
                {
                    int NBToIdx = aData.IndexOf(')', NBIdx);
                    if (NBToIdx < 0)
                        throw new FlagException(FlagExceptionKind.DataParsingFailed, FlagFrame.rsDataParsingFailed);
                    int DelimIdx = aData.IndexOf('*', NBIdx);
                    if (DelimIdx == -1)
                        DelimIdx = aData.IndexOf('#', NBIdx);
                    if (DelimIdx >= 0 && DelimIdx < NBToIdx)
                    {
                        Index = NBIdx;
                        ToIndex = NBToIdx;
                    }
                }
            }

            int UnitIndex = -1;
            // An '&' anywhere after the value's '(' turns off unit splitting, so the whole bracket
            // content becomes the value.
            if (aData.IndexOf('&', Index) == -1)
            {
                UnitIndex = aData.IndexOf('*', Index);
                if (UnitIndex == -1)
                {
                    UnitIndex = aData.IndexOf('#', Index);
                    if (UnitIndex != -1)
                        _CurrentTariff = true;
                }
            }
            if (UnitIndex == -1)
                _Value = aData.Substring(Index + 1, ToIndex - Index - 1);
            else
            {
                _Value = aData.Substring(Index + 1, UnitIndex - Index - 1);
                _Unit = aData.Substring(UnitIndex + 1, ToIndex - UnitIndex - 1);
            }
            // Anything after the value bracket must start with '(' and is read as the timestamp.
            if (ToIndex < aData.Length-1)
            {
                int Idx = ToIndex+1;
                if (aData[Idx] != '(')
                    throw new FlagException(FlagExceptionKind.DataParsingFailed, FlagFrame.rsDataParsingFailed);
                ToIndex = aData.IndexOf(')', Idx);
                if (ToIndex < 0)
                    ToIndex = aData.Length;
                string s = aData.Substring(Idx+1, ToIndex-Idx-1);
                // A '-' after the first character selects the dashed form; otherwise the compact
                // ten-digit form of year, month, day, hour and minute is expected.
                if (s.IndexOf('-') > 0) // New format
                {
                    // The placeholder is skipped so TimeStamp keeps its default.
                    if (s != "00-00-00 00:00")
                    {
                        try
                        {
                            _TimeStamp = DateTime.ParseExact(s, "yy-MM-dd HH:mm",
                                System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch (Exception E)
                        {
                            throw new FlagException(FlagExceptionKind.DataParsingFailed, FlagFrame.rsDataParsingFailed + ". " + E.Message);
                        }
                    }
                }
                else
                {
                    try
                    {
                        _TimeStamp = DateTime.ParseExact(s, "yyMMddHHmm",
                            System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception E)
                    {
                        throw new FlagException(FlagExceptionKind.DataParsingFailed, FlagFrame.rsDataParsingFailed + ". " + E.Message);
                    }
                }
            }
        }

        public string Register
        {
            get
            {
                return _Register;
            }
        }

        public string Value
        {
            get
            {
                return _Value;
            }
        }
        
        public string Unit
        {
            get
            {
                return _Unit;
            }
            // Writable so that GetCounters can copy the previous item's unit onto an item that
            // carried none.
            set
            {
                _Unit = value;
            }
        }

        public Int32? StorageNumber
        {
            get
            {
                return _StorageNumber;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
        }

        public bool CurrentTariff
        {
            get
            {
                return _CurrentTariff;
            }
        }
    }
}
