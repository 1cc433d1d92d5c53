/*
 * Defines the error categories of the flag protocol and an exception that carries one of them, so
 * callers can branch on Kind instead of on message text.
 */
namespace SelmeVia.Protocols.Flag1
{
    using System;

    public enum FlagExceptionKind
    {
        None,
        /// <summary>WrongDataFormat</summary>
        WrongDataFormat,
        /// <summary>InvalidBCC</summary>
        InvalidBCC,
        /// <summary>DataParsingFailed</summary>
        DataParsingFailed,
        /// <summary>InvalidValue</summary>
        InvalidValue,
        /// <summary>CommandFailed</summary>
        CommandFailed
    }

    public class FlagException : Exception
    {
        private FlagExceptionKind _Kind;

        public FlagExceptionKind Kind
        {
            get
            {
                return _Kind;
            }
        }

        public FlagException(string message)
            : base(message)
        {
            // Message-only errors report kind None; the two-argument constructor chains here and
            // then overwrites it.
            _Kind = FlagExceptionKind.None;
        }

        public FlagException(FlagExceptionKind kind, string message)
            : this(message)
        {
            _Kind = kind;
        }

        /// <summary>
        /// Wraps a lower-level failure, keeping it as InnerException.
        /// </summary>
        public FlagException(FlagExceptionKind kind, string message, Exception innerException)
            : base(message, innerException)
        {
            _Kind = kind;
        }


    }
}
