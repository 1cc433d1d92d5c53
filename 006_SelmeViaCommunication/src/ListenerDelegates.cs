using System;
using System.Collections.Specialized;
using System.Threading;

using SelmeVia;

namespace SelmeVia.Communication
{
  /// <summary>
  /// Listener.AdditionalDispatch: the reply goes back to the source; keepConnection asks the
  /// listener to keep the connection and to go on collecting its data.
  /// </summary>
  public delegate ByteBuffer DispatchData(DispatchDataParams p, out bool keepConnection, CancellationToken cancelToken);
  /// <summary>
  /// Listener.LogLineAdded: one line of the listener's log, levelPrefix "C", "E" or "P".
  /// </summary>
  public delegate void AddLogLine(int listenerId, DateTime timeStamp, string levelPrefix, string message);
  public delegate string BuildExceptionMessage(Exception e);
  public delegate void AddDispatchMessage(string message);
  /// <summary>
  /// Listener.OnStartup and OnShutdown.
  /// </summary>
  public delegate void NotifyMessage(string message);
  /// <summary>
  /// Listener.OnFailure: the listener stopped working because of this exception.
  /// </summary>
  public delegate void ListenerFailure(Exception exception);
  /// <summary>
  /// Listener.OnConnected and OnDisconnected: a client or meter came or left; sourceParams as in
  /// the listener's dispatch.
  /// </summary>
  public delegate void ListenerConnection(string clientDescription, NameValueCollection sourceParams);
}
