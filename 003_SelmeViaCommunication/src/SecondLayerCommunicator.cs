/*
 * Base for a communicator that runs on top of another Communicator. When AutoConnectInnerLayer is
 * set, it passes channel open and close through to the inner layer. It also merges the inner
 * layer's last-request failure into its own. Opening, closing and the last-request queries all go
 * through the InnerCommunicator getter, so an inner communicator must be assigned before they run.
 * Disposal only clears the reference held here.
 */
using System;
using System.Text;
using System.Threading;
using System.Resources;

namespace SelmeVia.Communication
{
    public abstract class SecondLayerCommunicator : Communicator
    {
        private Communicator _InnerCommunicator;
        public Communicator InnerCommunicator
        {
            get
            {
                // Throws rather than returning null, so each use in this class fails at once when
                // no inner layer is set.
                if (_InnerCommunicator == null)
                    throw new NullReferenceException("InnerCommunicator is not assigned.");
                return _InnerCommunicator;
            }
            set 
            {
                _InnerCommunicator = value; 
            }
        }

        // Tells whether InnerCommunicator is assigned, without the getter's exception.
        internal bool HasInnerCommunicator => _InnerCommunicator != null;

        //Dispose
        protected override void dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                }
                // Cleared whether called with disposing true or false, so this object stops
                // holding the inner layer.
                _InnerCommunicator = null;
            }
            base.dispose(disposing);
        }

        //ストリームのオープン/クローズ
        protected override void openChannel(CancellationToken cancelToken)
        {
            // With auto-connect off, nothing happens and the getter is never reached, because &&
            // short-circuits. With it on, only a disconnected inner layer gets connected, so
            // repeated opens do not reconnect.
            if (AutoConnectInnerLayer && !InnerCommunicator.Connected)
                InnerCommunicator.Connect(rsInnerConnecting, cancelToken);
        }

        protected override void closeChannel()
        {
            // This mirrors openChannel, but the inner layer is disconnected only while it is
            // connected.
            if (AutoConnectInnerLayer && InnerCommunicator.Connected)
                InnerCommunicator.Disconnect(rsInnerDisconnecting);
        }

        //LastRequestの処理
        protected override bool getLastRequestFailed()
        {
            // Either layer failing counts as a failure of this layer.
            return  base.getLastRequestFailed() || InnerCommunicator.LastRequestFailed;
        }
        protected override ComException.ComExceptionKind getLastError()
        {
            // This layer's own failure takes precedence: if both failed, its error kind is
            // reported, and Unknown is returned when neither failed.
            if (base.getLastRequestFailed())
                return base.getLastError();
            else if(InnerCommunicator.LastRequestFailed)
                return InnerCommunicator.LastError;
            else
                return ComException.ComExceptionKind.Unknown;
        }

        //--------------------
        //リソースアクセス
        private static ResourceManager rm = new CompactResourceManager(typeof(SecondLayerCommunicator));
        private static string rsInnerConnecting { get { return rm.GetString("InnerConnecting");} }
        private static string rsInnerDisconnecting { get { return rm.GetString("InnerDisconnecting"); } }

        //--------------------
        //状態変数
        /// <summary>
        /// InnerCommunicatorが切断されていた場合、自動接続するかどうか設定する。
        /// </summary>
        public bool AutoConnectInnerLayer = false;
    }
}
