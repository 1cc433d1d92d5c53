/*
 * Parses the identification string a meter sends into manufacturer, mode, baud rate, E-mode and
 * meter type, using static char mappings that the parsing constructor shares. The other two
 * constructors leave the mode char unset and the baud rate at 0, and give fixed or supplied text.
 */
using System;

namespace SelmeVia.Protocols.Flag1
{
	public class FlagIdentification
	{
		private string _Manufacturer;
		private char _FlagModeChar;
		private FlagMode _FlagMode;
		private OperBaudRate _OperBaudRate;
		private char _EModeChar;
		private EModeIdentification _EMode;
		private string _MeterType;

		/// <summary>
		/// Indexed 0..6, so digits '0'..'6' and letter offsets 1..6 both land inside the array.
		/// </summary>
		private static int[] operBaudRates = new int[] { 300, 600, 1200, 2400, 4800, 9600, 19200 };

		public static FlagMode GetFlagMode(char aModeChar)
		{
			return (FlagMode)((aModeChar >= '0' && aModeChar <= '9') ? 'C' : (aModeChar >= 'A' && aModeChar <= 'I') ? 'B' : 'A');
		}

		public static OperBaudRate GetOperBaudRate(char aModeChar)
		{
			// Digits index the array directly and letters count from one past '@', e.g. '5' gives
			// 9600 and 'C' gives 2400; any other char falls back to 300.
			return ((aModeChar >= '0' && aModeChar <= '6') ? operBaudRates[(int)aModeChar - (int)'0'] : ((aModeChar >= 'A' && aModeChar <= 'F') ? operBaudRates[(int)aModeChar - (int)'@'] : 300));
		}
		public FlagIdentification()
		{
			_Manufacturer = "@@@";
			_FlagMode = (FlagMode)(char)0;
			_OperBaudRate = (OperBaudRate)0;
			_MeterType = "";
		}

		public FlagIdentification(string manufacturer, string version)
		{
			_Manufacturer = manufacturer;
			_FlagMode = (FlagMode)(char)0;
			_OperBaudRate = (OperBaudRate)0;
			_MeterType = version;
		}

		public FlagIdentification(string aIdent)
		{
			// At least five chars are needed: index 0 is skipped, 1-3 hold the manufacturer and 4
			// holds the mode/baud char.
			if (aIdent == null || aIdent.Length < 5)
				throw new FlagException(FlagExceptionKind.WrongDataFormat, FlagFrame.rsWrongDataFormat);
			_Manufacturer = aIdent.Substring(1, 3);
			_FlagModeChar = aIdent[4];
			_FlagMode = GetFlagMode(aIdent[4]);
			_OperBaudRate = GetOperBaudRate(aIdent[4]);
			// A backslash at index 5 introduces an E-mode char, so the meter type starts at 7,
			// e.g. "?ABC5\2XY" gives E-mode 2 and meter type "XY"; a non-digit E-mode char leaves
			// EMode at its default.
			if (aIdent.Length >= 7 && aIdent[5] == '\\')
			{
				_EModeChar = aIdent[6];
				if (_EModeChar >= '0' && _EModeChar <= '9')
					_EMode = (EModeIdentification)((int)_EModeChar - (int)'0');
				_MeterType = aIdent.Substring(7, aIdent.Length - 7);
			}
			else
			{
				_MeterType = aIdent.Substring(5, aIdent.Length - 5);
			}
			_MeterType = _MeterType.TrimEnd();
		}

		public string Manufacturer
		{
			get => _Manufacturer;
		}

		public char FlagModeChar
		{
			get => _FlagModeChar;
		}

		public FlagMode FlagMode
		{
			get => _FlagMode;
		}

		public OperBaudRate OperBaudRate
		{
			get => _OperBaudRate;
		}

		public char EModeChar
		{
			get => _EModeChar;
		}
		public EModeIdentification EMode
		{
			get => _EMode;
		}

		public string MeterType
		{
			get => _MeterType;
		}

		public bool IsEmpty
		{
			get => string.IsNullOrEmpty(MeterType);
		}
	}
}
