/*
 * Runs a TCP server for meters that push data: openListener binds to Address and Port and starts a
 * background accept thread, and each accepted client gets its own background thread that reads the
 * stream and hands the growing data to the base class's dispatch, with replies written back
 * through sendReply. The accept thread and the client threads share the clients list, touched only
 * under its lock, and the token of cancelSource, which closeListener cancels before it stops the
 * server and closes every client so that the exceptions those steps cause are not logged as
 * failures. A client thread ends when the client closes, when dispatch stops keeping the
 * connection, or when a read fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Threading;
using System.Xml.Serialization;

namespace SelmeVia.Communication.Tcp
{
  /// <summary>
  /// Accepts the TCP connections of meters that push data and dispatches what each one sends. The
  /// settings are the serialized members Address and Port; ListenerParams stays empty. The data of
  /// a connection that dispatch keeps open accumulates for AdditionalDispatch until a dispatch no
  /// longer keeps it, then the connection is closed; registered communicators get each read once.
  /// </summary>
  public class TcpListener: Listener
  {
    #region private fields

    private string _Address = "";
    private int _Port = 4059;

    private System.Net.Sockets.TcpListener server = null;
    private Thread acceptThread = null;
    private CancellationTokenSource cancelSource = null;
    /// <summary>
    /// Clients being served; closeListener closes them all so that their blocked reads end.
    /// </summary>
    private List<TcpClient> clients = new List<TcpClient>();

    /// <summary>
    /// Bytes taken per Read call; a longer message arrives over several reads and accumulates in
    /// serveClient.
    /// </summary>
    private const int bufferSize = 4096;

    #endregion private fields

    #region construction and disposal

    public TcpListener()
    {
    }

    protected override void dispose(bool disposing)
    {
      // Closes only a listener whose accept thread is still running, since closeListener relies on
      // the server and cancelSource that openListener created.
      if (!disposed && disposing && isActive())
        closeListener();
      base.dispose(disposing);
    }

    #endregion construction and disposal

    #region public properties

    /// <summary>
    /// Local address to listen on; empty listens on every interface.
    /// </summary>
    [XmlElement]
    public string Address
    {
      get { return _Address; }
      set { _Address = value; }
    }

    [XmlElement]
    public int Port
    {
      get { return _Port; }
      set { _Port = value; }
    }

    #endregion public properties

    #region Listener implementation

    protected override void addListenerParamsWithDefaultValues()
    {
      // none: the settings are serialized members
    }

    protected override void openListener()
    {
      // IPAddress.Parse throws FormatException for text that is not an IP address, before anything
      // is started.
      IPAddress address = String.IsNullOrEmpty(Address) ? IPAddress.Any : IPAddress.Parse(Address);
      server = new System.Net.Sockets.TcpListener(address, Port);
      server.Start();
      // A new source for each open, since a cancelled one stays cancelled.
      cancelSource = new CancellationTokenSource();
      acceptThread = new Thread(acceptLoop);
      acceptThread.IsBackground = true;
      acceptThread.Start();
      raise(OnStartup, String.Format(rsListening, getParamsInfo()));
    }

    protected override void closeListener()
    {
      // Cancel first, so that the accept and client threads already see the request when Stop and
      // Close make their blocking calls throw.
      cancelSource.Cancel();
      server.Stop();
      lock (clients)
      {
        foreach (var client in clients)
          client.Close();
      }
      // Waits only for the accept thread; client threads end on their own once their sockets are
      // closed.
      acceptThread.Join();
      server = null;
      raise(OnShutdown, String.Format(rsNotListening, getParamsInfo()));
    }

    protected override bool isActive()
    {
      return (acceptThread != null) && acceptThread.IsAlive;
    }

    protected override void sendReply(Stream sourceStream, ByteBuffer data)
    {
      byte[] bytes = data;
      sourceStream.Write(bytes, 0, bytes.Length);
    }

    protected override string getSourceParamsInfo(NameValueCollection sourceParams)
    {
      return sourceParams[addressName] + ":" + sourceParams[portName];
    }

    /// <summary>
    /// A communicator waits for this source when its Address connection parameter names the
    /// remote address.
    /// </summary>
    protected override bool isCommunicatorForSource(Communicator communicator, NameValueCollection sourceParams)
    {
      string address = communicator.ConnectionParams[addressName];
      // Only the remote address is compared, case-insensitively; the remote port is ignored, and a
      // communicator without an Address parameter never matches.
      return (address != null) && String.Equals(address, sourceParams[addressName], StringComparison.OrdinalIgnoreCase);
    }

    protected override string getInterfaceName()
    {
      return rsInterfaceName;
    }

    protected override string getParamsInfo()
    {
      return String.Format(rsParamsInfo, String.IsNullOrEmpty(Address) ? IPAddress.Any.ToString() : Address, Port);
    }

    protected override string getParamsDetailedInfo()
    {
      return addressName + ": " + Address + ", " + portName + ": " + Port;
    }

    #endregion Listener implementation

    #region private methods

    /// <summary>
    /// The same parameter names as TcpCommunicator, so source parameters and communicator
    /// parameters share one set of keys.
    /// </summary>
    private static string addressName { get { return TcpCommunicator.TcpParamNames[TcpCommunicator.TcpAddress]; } }
    private static string portName { get { return TcpCommunicator.TcpParamNames[TcpCommunicator.TcpPort]; } }

    private void acceptLoop()
    {
      CancellationToken cancelToken = cancelSource.Token;
      try
      {
        while (true)
        {
          // Blocks until a client connects; after server.Stop it throws, which ends the loop.
          TcpClient client = server.AcceptTcpClient();
          lock (clients) clients.Add(client);
          Thread clientThread = new Thread(() => serveClient(client, cancelToken));
          clientThread.IsBackground = true;
          clientThread.Start();
        }
      }
      catch (Exception e)
      {
        // Stop ends AcceptTcpClient with an exception; only an unrequested end is a failure.
        if (!cancelToken.IsCancellationRequested)
        {
          addLogErrorLine(buildExceptionMessage(rsAcceptError, e));
          if (OnFailure != null)
            try { OnFailure(e); } catch { }
        }
      }
    }

    private void serveClient(TcpClient client, CancellationToken cancelToken)
    {
      IPEndPoint remote = (IPEndPoint)client.Client.RemoteEndPoint;
      NameValueCollection sourceParams = new NameValueCollection();
      sourceParams.Add(addressName, remote.Address.ToString());
      sourceParams.Add(portName, remote.Port.ToString());
      string clientDescription = getSourceParamsInfo(sourceParams);
      try
      {
        addLogMessageLine(String.Format(rsClientConnected, clientDescription));
        raise(OnConnected, clientDescription, sourceParams);
        NetworkStream stream = client.GetStream();
        ByteBuffer data = new ByteBuffer();
        byte[] buffer = new byte[bufferSize];
        bool keepConnection = true;
        while (keepConnection)
        {
          // Blocks until bytes arrive; returns 0 once the client has closed its side, and throws
          // after closeListener closes the client.
          int count = stream.Read(buffer, 0, buffer.Length);
          if (count == 0) break; // closed by the client
          data.Add(buffer, 0, count);
          // The last argument is where this read's bytes begin in data: 10 bytes kept from earlier
          // reads plus 6 new ones give Count 16 and offset 10.
          dispatch(clientDescription, data, stream, sourceParams, out keepConnection, cancelToken, data.Count - count);
        }
      }
      catch (Exception e)
      {
        if (!cancelToken.IsCancellationRequested)
          addLogErrorLine(buildExceptionMessage(String.Format(rsClientError, clientDescription), e));
      }
      finally
      {
        // Runs however the loop ends, so a finished client never stays in the list that
        // closeListener walks.
        lock (clients) clients.Remove(client);
        client.Close();
        addLogMessageLine(String.Format(rsClientDisconnected, clientDescription));
        raise(OnDisconnected, clientDescription, sourceParams);
      }
    }

    #endregion private methods

    #region resources
    private static string rsInterfaceName { get { return rm.GetString("InterfaceName"); } }
    private static string rsParamsInfo { get { return rm.GetString("ParamsInfo"); } }
    private static string rsListening { get { return rm.GetString("Listening"); } }
    private static string rsNotListening { get { return rm.GetString("NotListening"); } }
    private static string rsAcceptError { get { return rm.GetString("AcceptError"); } }
    private static string rsClientConnected { get { return rm.GetString("ClientConnected"); } }
    private static string rsClientDisconnected { get { return rm.GetString("ClientDisconnected"); } }
    private static string rsClientError { get { return rm.GetString("ClientError"); } }
    /// <summary>
    /// Reads the texts embedded for this class; the rs properties above look them up on each
    /// access.
    /// </summary>
    private static ResourceManager rm = new CompactResourceManager(typeof(TcpListener));
    #endregion resources
  }
}
