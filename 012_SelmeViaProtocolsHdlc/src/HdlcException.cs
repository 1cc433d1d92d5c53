/*
 * Exception thrown by the HDLC helpers. It carries an HdlcExceptionKind that separates bad
 * requests from bad responses, and the message-only constructor sets the kind to None.
 */
using System;

namespace SelmeVia.Protocols.Hdlc
{
    public class HdlcException : Exception
    {
        private HdlcExceptionKind _Kind;

        public HdlcExceptionKind Kind
        {
            get { return (_Kind); }
        }

        public HdlcException(string message)
            : this(HdlcExceptionKind.None, message)
        {
        }

        public HdlcException(HdlcExceptionKind kind, string message)
            : base(message)
        {
            _Kind = kind;
        }
    }
}
