/*
 * Exception thrown by communication code, carrying a failure kind and the info of the communicator
 * that raised it, so callers can branch on Kind or TimedOut.
 */
using System;

namespace SelmeVia.Communication
{
	public class ComException : Exception
	{
		public enum ComExceptionKind { Unknown, TimeoutWithoutData, TimeoutWithData, CanNotOpenChannel, NoFileFound = 7, CanNotCloseChannel = 5, InternalError, MaxConnectionAttemptsReached = 8, ChannelIsNotAccesible, AuthenticationFailure, ErrorChangingSerialParams, Forbidden, NotFound, BadRequest, TemporaryServerError, PermanentServerError, WrongReceivedData, ReceivedZeroBytes };
		/// <summary>
		/// True for both timeout kinds, whether or not data arrived first.
		/// </summary>
		public bool TimedOut => Kind == ComExceptionKind.TimeoutWithData || Kind == ComExceptionKind.TimeoutWithoutData;

		public CommunicatorInfo SourceCommunicatorInfo { get; }
		public ComExceptionKind Kind { get; }

		/// <summary>
		/// Internal, so only this assembly creates these exceptions.
		/// </summary>
		internal ComException(string message, ComExceptionKind kind, CommunicatorInfo sourceInfo, Exception innerException) : base(message, innerException)
		{
			Kind = kind;
			SourceCommunicatorInfo = sourceInfo;
		}
	}
}
