/*
 * Connects to a device over TCP, optionally wrapped in an SslStream, and plugs into the
 * Communicator base class through overridden open, close, send, wait and connection-test hooks.
 * Settings live in ConnectionParams, where the integer constants give the positions that match
 * TcpParamNames and DefaultParamValues. Opening and closing start asynchronous connect and
 * disconnect calls. Their callbacks store any error message through Interlocked and set a
 * ManualResetEventSlim, while the calling thread polls that event in SleepTime steps until the
 * configured timeout runs out. Received bytes go into one shared 256-byte buffer and are handed to
 * Dispatch, and a new read is started until Dispatch returns true.
 */
using System;
using System.Net.Sockets;
using System.Net.Security;
using System.Net.NetworkInformation;
using System.Threading;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SelmeVia.Communication.Tcp
{
  /// <summary>
  /// TCP 接続を介してデバイスと通信する <see cref="TcpCommunicator"/> クラスを提供します。
  /// </summary>
  public class TcpCommunicator: Communicator, IHttpService
  {
    #region Public Constants

    /// <summary>
    /// デバイスのアドレスを示す名称を提供する。
    /// </summary>
    public const int TcpAddress = 0;

    /// <summary>
    /// ポート番号を示す名称を提供する。
    /// </summary>
    public const int TcpPort = 1;

    /// <summary>
    /// 接続直後の通信禁止時間を示す名称を提供する。
    /// </summary>
    public const int TcpInitDelay = 2;

    /// <summary>
    /// 切断直後の通信禁止時間を示す名称を提供する。
    /// </summary>
    public const int TcpDoneDelay = 3;

    /// <summary>
    /// 接続エラーを特定するためのタイムアウト時間を示す名称を提供する。
    /// </summary>
    public const int TcpConnectionTimeout = 4;

    /// <summary>
    /// 切断エラーを特定するためのタイムアウト時間を示す名称を提供する。
    /// </summary>
    public const int TcpDisconnectionTimeout = 5;

    /// <summary>
    /// Ping の使用有無を示す名称を提供する。
    /// </summary>
    public const int UsePingForConnectionTest = 6;

    /// <summary>
    /// SSL の使用有無を示す名称を提供する。
    /// </summary>
    public const int TcpSsl = 7;

    /// <summary>
    /// 無効なサーバー証明書を許可するかどうかを示す名称を提供する。
    /// </summary>
    public const int TcpAcceptInvalidCertificate = 8;

    /// <summary>
    /// パラメータ名の配列
    /// </summary>
    public static string[] TcpParamNames = new string[] {
      "Address",
      "Port",
      "InitDelay",
      "DoneDelay",
      "ConnectionTimeout",
      "DisconnectionTimeout",
      "UsePingForConnectionTest",
      "Ssl",
      "AcceptInvalidCertificate"};
    /// <summary>
    /// デフォルト値の配列
    /// </summary>
    public static string[] DefaultParamValues = new string[] {
      "",
      "80",
      "0",
      "500",
      "10000",
      "10000",
      "false",
      "false",
      "false"};

    #endregion Public Constants
    #region Constructor, Destructor

    /// <summary>
    /// <see cref="TcpCommunicator"/> クラスの新しいインスタンスを初期化する。
    /// </summary>
    public TcpCommunicator()
    {
      // Both events start unsignalled; openChannel and closeChannel reset them before each
      // asynchronous call so that a signal left from an earlier attempt cannot end a new wait.
      connectEvent = new ManualResetEventSlim(false);
      disconnectEvent = new ManualResetEventSlim(false);
      // This one receive buffer is reused by every BeginRead started in waitForData and
      // dataReceived.
      buffer = new byte[bufferSize];

      _ConverterSerialParams = new SerialPortParams();
    }

    #endregion Constructor, Destructor
    #region パブリック プロパティ．

    /// <summary>
    /// Created once in the constructor; UpdateConverterParams overwrites its members rather than
    /// replacing the object, so the reference returned by the property stays valid.
    /// </summary>
    private SerialPortParams _ConverterSerialParams;
    /// <summary>
    /// アダプタのパラメータを取得する。
    /// </summary>
    public SerialPortParams ConverterSerialParams
    {
      get
      {
        return _ConverterSerialParams;
      }
    }

    /// <summary>
    /// Reads the Ssl parameter again on each access, so bool.Parse throws FormatException if the
    /// stored text is anything other than true or false.
    /// </summary>
    public bool Secure
    {
      get
      {
        return bool.Parse(ConnectionParams[TcpSsl]);
      }
    }

    #endregion パブリック プロパティ．
    #region パブリック メソッド．

    /// <summary>
    /// The host is built from the current Address, Port and Ssl values, so later parameter changes
    /// are picked up on the next call.
    /// </summary>
    public string CreateHttpHost()
    {
      return HttpMethods.CreateHttpHost(ConnectionParams[TcpAddress], ConnectionParams[TcpPort], Secure);
    }

    /// <summary>
    /// Merges member by member: only non-null members of the argument overwrite stored values, so a
    /// partial update keeps earlier settings, and a null argument changes nothing.
    /// </summary>
    public void UpdateConverterParams(SerialPortParams converterSerialParams)
    {
      // 空パラメータは更新しない。
      if (converterSerialParams != null)
      {
        if (converterSerialParams.Baudrate != null) _ConverterSerialParams.Baudrate = converterSerialParams.Baudrate;
        if (converterSerialParams.Parity != null) _ConverterSerialParams.Parity = converterSerialParams.Parity;
        if (converterSerialParams.DataBits != null) _ConverterSerialParams.DataBits = converterSerialParams.DataBits;
        if (converterSerialParams.StopBits != null) _ConverterSerialParams.StopBits = converterSerialParams.StopBits;
      }
    }
    #endregion パブリック メソッド．

    #region パブリック メソッドの独自実装．

    /// <summary>
    /// <see cref="Communicator"/> クラスの実装。
    /// </summary>
    protected override void dispose(bool disposing)
    {
      // The disposed guard skips the cleanup on repeated calls, but base.dispose is still called
      // every time.
      if (!disposed)
      {
        if (disposing)
        {
          // Owned objects are closed only on the disposing path; on the finalizer path the
          // references are just dropped.
          if (client != null) client.Close();
          if (connectEvent != null) connectEvent.Dispose();
          if (disconnectEvent != null) disconnectEvent.Dispose();
        }
        client = null;
        connectEvent = null;
        disconnectEvent = null;
        stream = null;
        buffer = null;
        lastOpenError = null;
        lastCloseError = null;
      }
      base.dispose(disposing);
    }

    #endregion パブリック メソッドの独自実装．
    #region リソースにあるパブリック メソッドのプロパティのみの実装．

    /// <summary>
    /// <see cref="Communicator"/> クラスの実装。
    /// </summary>
    protected override void fillConnectionParamsWithDefaultValues()
    {
      // Names and defaults are added in pairs by index, so both arrays must keep the same length
      // and order as the index constants; for example, index 4 pairs ConnectionTimeout with 10000.
      for (int i = 0; i < TcpParamNames.Length; i++)
        ConnectionParams.Add(TcpParamNames[i], DefaultParamValues[i]);
    }

    protected override void openChannel(CancellationToken cancelToken)
    {
      DeviceName = rsEthernetLine;
      try
      {
        // Any earlier client is shut down and closed before a new one is created, so reopening
        // does not keep the old socket alive.
        if (client != null)
        {
          if (client.Connected) client.Client.Shutdown(SocketShutdown.Both);
          client.Close();
        }
        client = new TcpClient(AddressFamily.InterNetwork);
        // Lingering is turned off so that Close returns at once instead of blocking on unsent
        // data.
        client.LingerState = new LingerOption(false, 0);

        // Timeout budget in the same units as SleepTime; each unsignalled wait subtracts
        // SleepTime, and the loop gives up once the budget drops below zero.
        int counter = int.Parse(ConnectionParams[TcpConnectionTimeout]);
        // The error is cleared and the event reset before BeginConnect, so whatever the callback
        // leaves behind belongs to this attempt only.
        safeClearLastOpenError();
        connectEvent.Reset();
        client.BeginConnect(ConnectionParams[TcpAddress],
          int.Parse(ConnectionParams[TcpPort], CultureInfo.InvariantCulture),
          connectionFinished, client);
        try
        {
          while (counter >= 0)
          {
            cancelToken.ThrowIfCancellationRequested();
            // Returns true once connectionFinished sets the event, whether the connect succeeded
            // or failed; a cancelled token throws OperationCanceledException instead.
            if (connectEvent.Wait(SleepTime, cancelToken))
            {
              break;
            }
            counter -= SleepTime;
            Thread.Sleep(0);
            doEvents();
          }
          // A negative counter means the budget ran out; otherwise the event fired, and a client
          // that is still not connected means the callback failed, with lastOpenError holding its
          // message when one was caught.
          if (counter < 0)
            RaiseComException(String.Format(rsConnectionTimeoutExpired,
              ConnectionParams[TcpConnectionTimeout]), true, ComException.ComExceptionKind.TimeoutWithoutData);
          else if (!client.Connected)
          {
            if (lastOpenError != null)
              RaiseComException(lastOpenError, true, ComException.ComExceptionKind.TimeoutWithoutData);
            else
              RaiseComException(rsErrorSocketConnecting, true, ComException.ComExceptionKind.TimeoutWithoutData);
          }

          // The TLS handshake uses the Address parameter as the target host;
          // validateServerCertificate is attached only when AcceptInvalidCertificate is true, and
          // otherwise the default validation of SslStream applies.
          if (bool.Parse(ConnectionParams[TcpSsl]))
          {
            SslStream sstream;
            if (bool.Parse(ConnectionParams[TcpAcceptInvalidCertificate]))
              sstream = new SslStream(client.GetStream(), false, validateServerCertificate, null);
            else
              sstream = new SslStream(client.GetStream(), false);
            sstream.AuthenticateAsClient(ConnectionParams[TcpAddress]);
            stream = sstream;
          }
          else
            stream = client.GetStream();
        }
        catch (Exception)
        {
          // Any failure after the new client exists, including the timeout exceptions raised above
          // and handshake errors, closes it and clears client and stream before rethrowing.
          client.Close();
          client = null;
          stream = null;
          throw;
        }
      }
      catch (OperationCanceledException)
      {
        // Cancellation is rethrown at once, without the DoneDelay pause.
        throw;
      }
      catch (Exception)
      {
        // Other failures wait out DoneDelay before rethrowing, and that wait can itself be cut
        // short by the same token.
        doneDelay(cancelToken);
        throw;
      }

      // InitDelay is applied only after a successful open.
      initDelay(cancelToken);
    }

    protected override void closeChannel()
    {
      DeviceName = rsEthernetLine;
      try
      {
        if (client != null)
        {
          try
          {
            if (client.Connected)
            {
              // Both directions are shut down before BeginDisconnect(false), which does not keep
              // the socket for reuse.
              client.Client.Shutdown(SocketShutdown.Both);
              // Same countdown as in openChannel, but this wait takes no cancellation token, so a
              // close cannot be cancelled.
              int counter = int.Parse(ConnectionParams[TcpDisconnectionTimeout], System.Globalization.CultureInfo.InvariantCulture);
              safeClearLastCloseError();
              disconnectEvent.Reset();
              client.Client.BeginDisconnect(false, disconnectionFinished, client.Client);
              while (counter >= 0)
              {
                if (disconnectEvent.Wait(SleepTime))
                {
                  break;
                }
                counter -= SleepTime;
                Thread.Sleep(0);
                doEvents();
              }
              // A timeout or an error stored by disconnectionFinished raises CanNotCloseChannel,
              // and the finally block below still releases the client.
              if (counter < 0)
                RaiseComException(String.Format(rsDisconnectionTimeoutExpired,
                  ConnectionParams[TcpDisconnectionTimeout]), true, ComException.ComExceptionKind.CanNotCloseChannel);
              else if (lastCloseError != null) RaiseComException(lastCloseError, true, ComException.ComExceptionKind.CanNotCloseChannel);
            }
          }
          finally
          {
            // Runs on success and on error alike, so after closeChannel the client and stream are
            // always null.
            client.Close();
            client = null;
            stream = null;
          }
        }
      }
      finally
      {
        // DoneDelay follows every close attempt, even with no client or after an exception, and
        // uses CancellationToken.None so nothing can shorten it.
        doneDelay(CancellationToken.None);
      }
    }

    protected override bool getConnected()
    {
      try
      {
        if (client == null) return false;
        // The Ping path checks only whether the host answers within 2000 ms with a 32-byte
        // unfragmented payload; it does not look at the TCP socket itself.
        if (bool.Parse(ConnectionParams[UsePingForConnectionTest]))
        {
          Ping pingSender = new Ping();
          PingOptions options = new PingOptions();
          // 断片化を抑制
          options.DontFragment = true;
          // 送信データ
          string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
          byte[] buffer = Encoding.ASCII.GetBytes(data);
          // タイムアウト（ms）
          int timeout = 2000;
          // 送信
          PingReply reply = pingSender.Send(ConnectionParams[TcpAddress], timeout, buffer, options);
          return reply.Status == IPStatus.Success;
        }
        else
        {
          // A zero-byte non-blocking send probes the socket: success or WSAEWOULDBLOCK counts as
          // connected, any other SocketException as disconnected, and the original blocking mode
          // is restored in the finally block.
          bool blockingState = client.Client.Blocking;
          try
          {
            client.Client.Blocking = false;
            client.Client.Send(new byte[1], 0, 0);
            return true;
          }
          catch (SocketException e)
          {
            // WSAEWOULDBLOCK == 10035
            if (e.NativeErrorCode.Equals(10035))
              return true;
            else
              return false;
          }
          finally
          {
            client.Client.Blocking = blockingState;
          }
        }
      }
      catch
      {
        // Any other exception, including a parse failure of the Ping flag or a Ping error, is
        // reported as not connected.
        return false;
      }
    }

    /// <summary>
    /// Empty data is a no-op; otherwise WriteTimeout is set from StartReceiveTimeout before every
    /// write, and IOException and ObjectDisposedException are turned into ComException with their
    /// own message.
    /// </summary>
    protected override void sendData(ByteBuffer data, CancellationToken cancelToken)
    {
      if (data.Count > 0)
      {
        if (stream == null) RaiseComException(rsErrorSocketDisconnected, false, ComException.ComExceptionKind.ChannelIsNotAccesible);
        try
        {
          stream.WriteTimeout = StartReceiveTimeout;
          stream.Write((byte[])data, 0, data.Count);
        }
        catch (IOException e)
        {
          RaiseComException(e.Message);
        }
        catch (ObjectDisposedException e)
        {
          RaiseComException(e.Message);
        }
      }
    }

    protected override void waitForData(CancellationToken cancelToken)
    {
      if (stream != null)
      {
        // Only one read is started here; dataReceived continues the chain, and waitingLoop is
        // entered even when no stream exists.
        stream.BeginRead(buffer, 0, bufferSize, dataReceived, stream);
      }
      waitingLoop(cancelToken);
    }

    protected override void sendDataAndWait(ByteBuffer data, CancellationToken cancelToken)
    {
      // beginWaiting is called before the data goes out, and the read is started only after
      // sending.
      beginWaiting();
      sendData(data, cancelToken);
      waitForData(cancelToken);
    }

    protected override string getName()
    {
      return rsEthernetLine;
    }

    protected override string getParamsInfo()
    {
      // For example, Address "dev1" with the default Port gives "dev1:80".
      return String.Format("{0}:{1}", new object[] { ConnectionParams[TcpAddress], ConnectionParams[TcpPort] });
    }

    #endregion リソースにあるパブリック メソッドのプロパティのみの実装．
    #region 非公開フィールド

    /// <summary>
    /// Replaced on each open and set to null after a close or a failed open, so null means no
    /// channel is open.
    /// </summary>
    TcpClient client;
    private Stream stream;
    private ManualResetEventSlim connectEvent;
    private ManualResetEventSlim disconnectEvent;
    private byte[] buffer;
    private const int bufferSize = 256;

    /// <summary>
    /// Written by callback threads through Interlocked.Exchange and read by the opening or closing
    /// thread once the matching event has been set.
    /// </summary>
    private string lastOpenError;
    private string lastCloseError;

    #endregion // 非公開フィールド

    #region 非公開メソッド．

    protected override string getParamCaption(string name)
    {
      return rm.GetString(name);
    }

    /// <summary>
    /// Callback for BeginConnect: the event is set in the finally block so the polling loop wakes
    /// on failure as well as on success, and an EndConnect failure is kept only as its message
    /// text.
    /// </summary>
    private void connectionFinished(IAsyncResult result)
    {
      try
      {
        TcpClient c = (TcpClient)result.AsyncState;
        try
        {
          c.EndConnect(result);
        }
        catch (Exception e)
        {
          safeSetLastOpenError(e.Message);
        }
        finally
        {
          connectEvent.Set();
        }
      }
      catch
      {
        // イベント発生と同時にオブジェクトが削除されることがあるので、エラーをトラップしておく。
      }
    }

    /// <summary>
    /// Mirrors connectionFinished for BeginDisconnect, storing the failure message in
    /// lastCloseError.
    /// </summary>
    private void disconnectionFinished(IAsyncResult result)
    {
      try
      {
        Socket s = (Socket)result.AsyncState;
        try
        {
          s.EndDisconnect(result);
        }
        catch (Exception e)
        {
          safeSetLastCloseError(e.Message);
        }
        finally
        {
          disconnectEvent.Set();
        }
      }
      catch
      {
        // イベント発生と同時にオブジェクトが削除されることがあるので、エラーをトラップしておく。
      }

    }

    /// <summary>
    /// Completes one read; a size of 0 means the peer closed the stream, so no new read is started.
    /// When Dispatch returns false, more data is expected and the next read starts only after
    /// Dispatch returns, so the shared buffer is never overwritten while Dispatch is still using
    /// it.
    /// </summary>
    private void dataReceived(IAsyncResult result)
    {
      try
      {
        try
        {
          Stream s = (Stream)result.AsyncState;
          int size = s.EndRead(result);
          if (size > 0)
          {
            if (!Dispatch((byte[])buffer, size, CancellationToken.None))
              s.BeginRead(buffer, 0, bufferSize, dataReceived, s);
          }
        }
        catch (ObjectDisposedException)
        // with .NET 2.0 UniStreamAdapter can raise ObjectDisposedException
        {
        }
        catch (Exception e)
        {
          // 致命的でない例外をトラップ
          endWaiting(e.Message);
          ShowProgress(rsErrorReceivingData + ". " + e.GetType().Name + ": " + e.Message);
        }
      }
      catch
      {
        // イベント発生と同時にオブジェクトが削除されることがあるので、エラーをトラップしておく。
      }
    }

    /// <summary>
    /// Returns true for every certificate; it is used only when the AcceptInvalidCertificate
    /// parameter is true.
    /// </summary>
    private bool validateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      // すべての証明書を受け入れる。
      return true;
    }

    /// <summary>
    /// A DoneDelay of zero skips both the progress message and the wait.
    /// </summary>
    private void doneDelay(CancellationToken cancelToken)
    {
      int doneDelay = int.Parse(ConnectionParams[TcpDoneDelay], CultureInfo.InvariantCulture);
      if (doneDelay != 0)
      {
        ShowProgress(String.Format(rsDelayAfterClose, ConnectionParams[TcpDoneDelay]));
        Wait(doneDelay, cancelToken);
      }
    }

    /// <summary>
    /// Same pattern as doneDelay, using the InitDelay parameter.
    /// </summary>
    private void initDelay(CancellationToken cancelToken)
    {
      int initDelay = int.Parse(ConnectionParams[TcpInitDelay], CultureInfo.InvariantCulture);
      if (initDelay != 0)
      {
        ShowProgress(String.Format(rsDelayAfterOpen, ConnectionParams[TcpInitDelay]));
        Wait(initDelay, cancelToken);
      }
    }

    /// <summary>
    /// Interlocked.Exchange makes the reference write atomic and visible to the thread that reads
    /// it after the event.
    /// </summary>
    void safeSetLastOpenError(string message)
    {
      Interlocked.Exchange(ref lastOpenError, message);
    }

    void safeClearLastOpenError()
    {
      Interlocked.Exchange(ref lastOpenError, null);
    }

    void safeSetLastCloseError(string message)
    {
      Interlocked.Exchange(ref lastCloseError, message);
    }

    void safeClearLastCloseError()
    {
      Interlocked.Exchange(ref lastCloseError, null);
    }

    #endregion 非公開メソッド．
    #region 非公開プロパティ．

    /// <summary>
    /// Each property looks its string up in rm on every access; none of them are cached.
    /// </summary>
    static private string rsEthernetLine { get { return rm.GetString("EthernetLine"); } }
    static private string rsDelayAfterClose { get { return rm.GetString("DelayAfterClose"); } }
    static private string rsDelayAfterOpen { get { return rm.GetString("DelayAfterOpen"); } }
    static private string rsErrorSocketConnecting { get { return rm.GetString("ErrorSocketConnecting"); } }
    static private string rsConnectionTimeoutExpired { get { return rm.GetString("ConnectionTimeoutExpired"); } }
    static private string rsDisconnectionTimeoutExpired { get { return rm.GetString("DisconnectionTimeoutExpired"); } }
    static private string rsErrorReceivingData { get { return rm.GetString("ErrorReceivingData"); } }
    static private string rsErrorSocketDisconnected { get { return rm.GetString("ErrorSocketDisconnected"); } }
    /// <summary>
    /// Shared by all instances; getParamCaption also uses parameter names directly as resource
    /// keys.
    /// </summary>
    static private ResourceManager rm = new CompactResourceManager(typeof(TcpCommunicator));

    #endregion // 非公開プロパティ．
  }
}
