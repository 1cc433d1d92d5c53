using System;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// What went wrong, so callers can tell bad data, bad requests and refused associations apart
    /// without reading the message.
    /// </summary>
    public enum DlmsExceptionKind
    {
        None,
        InvalidDataFormat,
        InvalidResponse,
        InvalidRequest,
        InvalidSecuritySettings,
        AssociationError,
        AuthenticationFailure,
        ServiceError,
        DifferentApplicationNameContextId,
        ARGUMENT_ERROR,
        COMMUNICATION_FAULT,
        DATA_ACCESS_ERROR,
        CONFIRMED_SERVICE_ERROR,
        NOT_AUTHENTIZED,
        GENERAL_ERROR
    }

    /// <summary>
    /// Carries a kind next to the message.
    /// </summary>
    public class DlmsException : Exception
    {
        private DlmsExceptionKind _Kind;

        public DlmsExceptionKind Kind
        {
            get { return (_Kind); }
        }

        /// <summary>
        /// Uses the kind None.
        /// </summary>
        public DlmsException(string message)
            : this(DlmsExceptionKind.None, message)
        {
        }

        public DlmsException(DlmsExceptionKind kind, string message)
            : base(message)
        {
            _Kind = kind;
        }
    }
}
