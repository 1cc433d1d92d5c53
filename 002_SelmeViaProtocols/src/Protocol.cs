using System;
using SelmeVia.Communication;

namespace SelmeVia.Protocols
{
    /// <summary>
    /// Protocols define the "rules" for transferring data in/out of communication streams.
    /// </summary>
    public class Protocol
    {
        private Communicator _Com;
        public Communicator Com
        {
            // Reading Com before a communicator is assigned throws instead of returning null, so
            // subclasses can use Com without null checks.
            get => _Com == null
                    ? throw new NullReferenceException("Communicator not assingned.")
                    : _Com;
            set => _Com = value;
        }

        public ShowStrProc OnProtocolStatus;
        protected void showStatus( string msg )
        {
            // With no subscribers the message is silently dropped.
            OnProtocolStatus?.Invoke( msg );
        }
    }
}
