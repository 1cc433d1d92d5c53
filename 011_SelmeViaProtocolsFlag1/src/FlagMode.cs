namespace SelmeVia.Protocols.Flag1
{

    /// <summary>FlagMode.</summary>
    public struct FlagMode
    {
        /// <summary>FlagMode</summary>
        public const char ByMeterReply = '\0';
        /// <summary>FlagMode A.</summary>
        public const char A = 'A';
        /// <summary>FlagMode B.</summary>
        public const char B = 'B';
        /// <summary>FlagMode C.</summary>
        public const char C = 'C';
        /// <summary>FlagMode E.</summary>
        public const char E = 'E';

        #region Fields

        /// <summary>Private fields for all properties.</summary>
        private char _Value;

        /// <summary>Converts the specified aValue to a Char.</summary>
        /// <param name="aValue"></param>
        /// <returns>Result.</returns>
        public static implicit operator char(FlagMode aValue)
        {
            return aValue._Value;
        }

        /// <summary>Converts the specified aValue to a FlagMode.</summary>
        /// <param name="aValue"></param>
        /// <returns>Result.</returns>
        public static implicit operator FlagMode(char aValue)
        {
            return new FlagMode(aValue);
        }

        /// <summary>Check FlagMode.</summary>
        /// <param name="aValue">FlagMode.</param>
        public static void Check(char aValue)
        {
            switch (aValue)
            {
                case ByMeterReply:
                case A:
                case B:
                case C:
                case E:
                    break;
                default:
                    throw new System.Exception(
                        "Invalid flag mode: " + aValue.ToString() + ".");
            }
        }

        /// <summary>Creates an instance of the class <see cref="FlagMode"/>.</summary>
        /// <param name="aValue"></param>
        public FlagMode(char aValue)
        {
            // The constructor does not call Check, so any character can be stored.
            _Value = aValue;
        }

        /// <summary>Summary description for ToString.</summary>
        /// <returns>Result.</returns>
        public override string ToString()
        {
            // ByMeterReply is the NUL character, so it is given a readable name instead of
            // printing a control character.
            if (_Value == FlagMode.ByMeterReply)
                return "ByMeterReply";
            else
                return _Value.ToString();
        }

        #endregion
    }
}
