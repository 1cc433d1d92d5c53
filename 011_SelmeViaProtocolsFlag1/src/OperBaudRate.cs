/*
 * Wraps a baud rate integer, with implicit conversions to and from int, a check against the
 * supported rates, and the digit or letter codes used in identification strings.
 */
using System;

namespace SelmeVia.Protocols.Flag1
{
	public struct OperBaudRate
	{
		public const int ByMeterReply = 0;
		public const int Bd300 = 300;
		public const int Bd600 = 600;
		public const int Bd1200 = 1200;
		public const int Bd2400 = 2400;
		public const int Bd4800 = 4800;
		public const int Bd9600 = 9600;
		public const int Bd19200 = 19200;

		private int _Value;

		public static implicit operator int(OperBaudRate aValue)
		{
			return aValue._Value;
		}
		public static implicit operator OperBaudRate(int aValue)
		{
			return new OperBaudRate(aValue);
		}

		/// <summary>
		/// Only throws; the constructor and the implicit conversion do not call it, so values
		/// outside this list can still be stored.
		/// </summary>
		public static void Check(int aValue)
		{
			switch (aValue)
			{
				case ByMeterReply:
				case Bd300:
				case Bd600:
				case Bd1200:
				case Bd2400:
				case Bd4800:
				case Bd9600:
				case Bd19200:
					break;
				default:
					throw new Exception("Invalid baudrate: " + aValue.ToString() + ".");
			}
		}

		public OperBaudRate(int aValue)
		{
			_Value = aValue;
		}

		public char AsChar
		{
			get
			{
				// Reverses the digit branch of FlagIdentification.GetOperBaudRate, except that 300
				// and unknown rates both give '0'.
				switch (_Value)
				{
					case Bd600: return '1';
					case Bd1200: return '2';
					case Bd2400: return '3';
					case Bd4800: return '4';
					case Bd9600: return '5';
					case Bd19200: return '6';
					default: return '0';
				}
			}
		}
		public char AsLetter
		{
			get
			{
				// Letters A-F match the letter branch of GetOperBaudRate; 300 has no letter and
				// falls to '0'.
				switch (_Value)
				{
					case Bd600: return 'A';
					case Bd1200: return 'B';
					case Bd2400: return 'C';
					case Bd4800: return 'D';
					case Bd9600: return 'E';
					case Bd19200: return 'F';
					default: return '0';
				}
			}
		}

		public static OperBaudRate[] List = new OperBaudRate[]{
			ByMeterReply,
			Bd300,
			Bd600,
			Bd1200,
			Bd2400,
			Bd4800,
			Bd9600,
			Bd19200
		};

		public override string ToString()
		{
			// Other rates print as letter plus number, e.g. 9600 gives "E (9600)".
			if (_Value == ByMeterReply)
				return "ByMeterReply";
			else
				return AsLetter.ToString() + " (" + _Value.ToString() + ")";
		}
	}
}
