/*
 * Receives data through transport-specific subclasses, logs it, and hands it to the registered
 * communicators whose source matches, then to an optional additional handler that may send a
 * reply. Subclasses supply opening, closing, activity checks, source matching and parameter
 * defaults, and Start and ShutDown wrap these with logging. Configuration is read and written as
 * XML through the base type: encodings are stored as code pages, separators as hex strings and
 * listener parameters as a positional value array. Registration and dispatch share one
 * semaphore-guarded communicator list. Log writes share one lock and daily files under LogDir,
 * which is not part of the XML and must be set on the object after Load.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Runtime.Loader;

using SelmeVia;

namespace SelmeVia.Communication
{
  [ XmlInclude(typeof(Tcp.TcpListener))  // because new generic parameterless derived types MUST be known to their ancestors for deserialization
  , XmlInclude(typeof(Plc.PlcListener))  // because new generic parameterless derived types MUST be known to their ancestors for deserialization
  ]
  public abstract class Listener: IDisposable
  {
    #region private fields
    
    // NOT TO BE SERIALZIED:
    private string _LogDir = null; // recommendation is: do NOT Serialize; logDir is configured in Manager for this listener but stored in different file (this makes Listener-Xml-files equal on different machines/configurations)
    
    // privates SERIALIZED BY PROPERTIES WITH XmlElement ATTRIBUTE
    private int _ID = 0;
    private string _Name = null;
    
    /// <summary>
    /// When true, dispatch also writes every received and sent byte block as data lines and logs
    /// each accept or reject decision; addDebugLogLine writes only while it is set.
    /// </summary>
    private bool _Debug = false;
    private bool _DisableEvents = false;
    
    // event windows-callbacks - NOT SERIALIZED!!
    [XmlIgnoreAttribute]
    public DispatchData AdditionalDispatch = null;
    [XmlIgnoreAttribute]
    public AddLogLine LogLineAdded = null;
    [XmlIgnoreAttribute]
    public NotifyMessage OnStartup = null;
    [XmlIgnoreAttribute]
    public NotifyMessage OnShutdown = null;
    [XmlIgnoreAttribute]
    public ListenerFailure OnFailure = null;
    [XmlIgnoreAttribute]
    public ListenerConnection OnConnected = null;
    [XmlIgnoreAttribute]
    public ListenerConnection OnDisconnected = null;
    [XmlIgnoreAttribute]
    public GetCurrentTimeProc OnGetCurrentTime = null;
    [XmlIgnoreAttribute]
    public BuildExceptionMessage OnBuildExceptionMessage = null;
    
    private NameValueCollection _ListenerParams = null; // <ListenerParams> -> because obselete - but not used for TcpListener (has direct member fields!)
    /// <summary>
    /// Picks how createLogDataLineMessage renders bytes: None, Lines, Chars, Hex or Dec.
    /// </summary>
    private Communicator.ByteDisplayModes _ByteDisplayMode = Communicator.ByteDisplayModes.Hex;
    /// <summary>
    /// Used to turn received bytes into text in Chars and Lines display modes; _OutputEncoding does
    /// the same for replies.
    /// </summary>
    private Encoding _InputEncoding = Encoding.ASCII;
    private Encoding _OutputEncoding = Encoding.ASCII;
    
    /// <summary>
    /// When true, characters below space are shown as '#' plus their hex code; when false they are
    /// dropped from Chars and Lines output.
    /// </summary>
    private bool _DisplaySystemChars = true;
    /// <summary>
    /// Split point for received data in Lines display mode; _OutputLineSeparator splits replies.
    /// </summary>
    private ByteBuffer _InputLineSeparator = (ByteBuffer)(new byte[] { 13, 10 }); // CR LF
    private ByteBuffer _OutputLineSeparator = (ByteBuffer)(new byte[] { 13, 10 }); // CR LF
    
    /// <summary>
    /// Chunk size in bytes for the Chars, Hex and Dec data lines. It is ignored in Lines mode, which
    /// splits at the line separators.
    /// </summary>
    private int _DisplayBytesLength = 16;
    
    /// <summary>
    /// Only stored and loaded here; nothing in this class reads it to decide whether to start.
    /// </summary>
    private bool _ActiveOnStartup = true;
    
    private bool _UpdateWatchdogFile = false;

    
    // privates NOT SERIALIZED:
    private List<Communicator> registeredCommunicators;
    /// <summary>
    /// Guards registeredCommunicators with a count of one, so registration, unregistration and the
    /// snapshot copies in dispatch and error run one at a time.
    /// </summary>
    private SemaphoreSlim comRegistrationSemaphore;
    /// <summary>
    /// Serializes appends to the daily log file across threads in storeLogLines.
    /// </summary>
    private object logSyncObj = null;
    
    #endregion private fields
  
    #region construction and disposal

    /// <summary>
    /// The body sets the same defaults as the field initializers. The abstract
    /// addListenerParamsWithDefaultValues runs here, before any derived constructor body, so an
    /// override must not depend on fields that a derived constructor sets.
    /// </summary>
    public Listener()
    {
      _ID = 0;
      _Name = null;
      _Debug = false;
      _LogDir = null;

      AdditionalDispatch = null;
      LogLineAdded = null;
      OnStartup = null;
      OnShutdown = null;
      OnFailure = null;
      OnConnected = null;
      OnDisconnected = null;
      OnBuildExceptionMessage = null;

      _ListenerParams = new NameValueCollection();  // dynamic free style
      addListenerParamsWithDefaultValues(); // but suggest some parameters here

      _ByteDisplayMode = Communicator.ByteDisplayModes.Hex;
      _InputEncoding = Encoding.ASCII;
      _OutputEncoding = Encoding.ASCII;

      _DisplaySystemChars = true;

      _InputLineSeparator = (ByteBuffer)(new byte[] { 13, 10 }); // CR LF
      _OutputLineSeparator = (ByteBuffer)(new byte[] { 13, 10 }); // CR LF

      _DisplayBytesLength = 16;

      _ActiveOnStartup = true;

      _DisableEvents = false;

      _UpdateWatchdogFile = false;

      registeredCommunicators = new List<Communicator>();
      comRegistrationSemaphore = new SemaphoreSlim(1, 1);
      logSyncObj = new object();
    }
    
    /// <summary>
    /// Finalizer path: passes false so the semaphore is not disposed from the garbage collector
    /// thread, and it only drops references.
    /// </summary>
    ~Listener()
    {
      try { dispose(false); } catch { /* don't care about exceptions within garbage collector CleanUp */ }
    }
    
    public void Dispose()
    {
      try { dispose(true);  GC.SuppressFinalize(this); } catch { /* don't care about exceptions within Dispose */ }
    }
    
    /// <summary>
    /// Runs its cleanup once, guarded by disposed. The semaphore is disposed only on the explicit
    /// Dispose path. Every reference, including the handlers and the communicator list, is then set
    /// to null.
    /// </summary>
    protected virtual void dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          if (comRegistrationSemaphore != null) comRegistrationSemaphore.Dispose();
        }

        _LogDir = null;
        _Name = null;
        _ListenerParams = null;
        _InputEncoding = null;
        _OutputEncoding = null;
        _InputLineSeparator = null;
        _OutputLineSeparator = null;
        AdditionalDispatch = null;
        LogLineAdded = null;
        OnStartup = null;
        OnShutdown = null;
        OnFailure = null;
        OnConnected = null;
        OnDisconnected = null;
        OnGetCurrentTime = null;
        OnBuildExceptionMessage = null;
        registeredCommunicators = null;
        comRegistrationSemaphore = null;
        logSyncObj = null;
      }
      disposed = true;
    }
    protected bool disposed = false;

    #endregion construction and disposal

    #region public properties

    // NOT TO BE SERIALZIED:
    [XmlIgnoreAttribute]public string LogDir // NOT SERIALIZED - this property is set by Manager only and not by creation, load or store
    {
      get { return _LogDir; }
      set { _LogDir = value; }
    }

    // these parameters ARE SERIALIZED:
    
    [XmlAttribute] public int ID
    {
      get { return _ID; }
      set { _ID = value; }
    }
    
    [XmlAttribute]
    public string Name
    {
      get { return _Name; }
      set { _Name = value; }
    }

    [XmlElement]
    public bool Debug
    {
      get { return _Debug; }
      set { _Debug = value; }
    }
    
    [XmlElement]
    public bool DisableEvents
    {
      get { return _DisableEvents; }
      set { _DisableEvents = value; }
    }

    /// <summary>
    /// Working parameter collection; it is hidden from XML because ListenerParamValues serializes
    /// its values.
    /// </summary>
    [ XmlIgnoreAttribute ] public NameValueCollection ListenerParams  // <ListenerParams> -> because obselete - but not used for TcpListener (has direct member fields!)
    {
      get { return _ListenerParams; }
      set { _ListenerParams = value; }
    }
    
    /// <summary>
    /// Only the values go to XML, in key order. On load the setter rebuilds the keys from
    /// addListenerParamsWithDefaultValues and assigns the values by position. For example, default
    /// keys A and B with stored values x and y give A=x and B=y, so the default key order must stay
    /// stable between store and load.
    /// </summary>
    [XmlArray("ListenerParams")]
    public string [] ListenerParamValues  // listener-specific param values
    {
      get
      {
        var list = new List<string>();
        foreach (var name in ListenerParams.AllKeys)
          list.Add(ListenerParams[name]);
        return list.ToArray();
      }
      set 
      { 
        ListenerParams = new NameValueCollection(); 
        addListenerParamsWithDefaultValues();
        for (int i = 0; i < ListenerParams.Count; i++)
          // this approach keeps the listener-dependent parameter names and assigns new values
          ListenerParams[ListenerParams.Keys[i]] = value[i];
      }
    }

    public Communicator.ByteDisplayModes ByteDisplayMode
    {
      get { return _ByteDisplayMode; }
      set { _ByteDisplayMode = value; }
    }
    [XmlIgnoreAttribute] public Encoding InputEncoding
    {
      get { return _InputEncoding; }
      set { _InputEncoding = value; }
    }
    /// <summary>
    /// Stores the encoding as its code page number, and Encoding.GetEncoding rebuilds it on load.
    /// The getter reads through InputEncoding, so it needs a non-null encoding.
    /// </summary>
    [XmlElement("InputEncoding")]
    public int InputEncodingCodePage
    {
      get { return InputEncoding.CodePage; }
      set { _InputEncoding = Encoding.GetEncoding(value); }
    }
    [XmlIgnoreAttribute]
    public Encoding OutputEncoding
    {
      get { return _OutputEncoding; }
      set { _OutputEncoding = value; }
    }
    [XmlElement("OutputEncoding")]
    public int OutputEncodingCodePage
    {
      get { return OutputEncoding.CodePage; }
      set { _OutputEncoding = Encoding.GetEncoding(value); }
    }

    public bool DisplaySystemChars
    {
      get { return _DisplaySystemChars; }
      set { _DisplaySystemChars = value; }
    }
    [XmlIgnoreAttribute]
    public ByteBuffer InputLineSeparator
    {
      get { return _InputLineSeparator; }
      set { _InputLineSeparator = value; }
    }
    /// <summary>
    /// Serializes the separator as a hex string through ByteBuffer.AsHexStringLSB. The setter
    /// creates a fresh buffer before assigning the string, so it does not change a buffer shared
    /// with another instance.
    /// </summary>
    [XmlElement("InputLineSeparator")]
    public string InputLineSeparatorStr
    {
      get { return InputLineSeparator.AsHexStringLSB; }
      set { _InputLineSeparator = new ByteBuffer(); _InputLineSeparator.AsHexStringLSB = value; }
    }
    [XmlIgnoreAttribute]
    public ByteBuffer OutputLineSeparator
    {
      get { return _OutputLineSeparator; }
      set { _OutputLineSeparator = value; }
    }
    [XmlElement("OutputLineSeparator")]
    public string OutputLineSeparatorStr
    {
      get { return OutputLineSeparator.AsHexStringLSB; }
      set { _OutputLineSeparator = new ByteBuffer(); _OutputLineSeparator.AsHexStringLSB = value; }
    }

    public int DisplayBytesLength
    {
      get { return _DisplayBytesLength; }
      set { _DisplayBytesLength = value; }
    }

    public bool ActiveOnStartup
    {
      get { return _ActiveOnStartup; }
      set { _ActiveOnStartup = value; }
    }
    
    // NOT SERIALIZED RUNTIME PROPERTIES:

    [XmlIgnoreAttribute]public bool Active { get { return isActive(); } }

    [XmlIgnoreAttribute]public bool IsNotResponding { get { return isNotResponding(); } }
    
    [XmlIgnoreAttribute]public string Info { get { return getParamsInfo(); } }
    
    [XmlIgnoreAttribute]public string Setup { get { return getParamsDetailedInfo(); } }

    [XmlIgnoreAttribute]public string InterfaceName { get { return getInterfaceName(); } }

    // "elements-style" because of keeping compatibility with existing config-files
    [XmlElement]public bool UpdateWatchdogFile { get { return _UpdateWatchdogFile; } set { _UpdateWatchdogFile = value; } }
    #endregion public properties

    #region public static methods

    /// <summary>
    /// Deserializes through the base type, and the XmlInclude attributes let the XML name a derived
    /// listener. Default parameter set-up is then applied again to the loaded object. LogDir stays
    /// null until the caller sets it, so nothing is logged before then.
    /// </summary>
    public static Listener Load(string fileName)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(Listener));

      using (StreamReader stream = new StreamReader(fileName))
      {
        var l = (Listener)serializer.Deserialize(stream);
        l.addListenerParamsWithDefaultValues();
        return l;
      }
    }
    #endregion public static methods

    #region protected methods

    /// <summary>
    /// Called from the constructor, from the ListenerParamValues setter and from Load, so it fixes
    /// both the parameter names and their order.
    /// </summary>
    protected abstract void addListenerParamsWithDefaultValues();

    /// <summary>
    /// Used only when AdditionalDispatch returns a non-empty reply and a source stream was given;
    /// the base version discards the reply.
    /// </summary>
    protected virtual void sendReply(Stream sourceStream, ByteBuffer data)
    {
      // default nothing, because read-only Listeners MUST NOT be called
    }
    
    protected virtual string getParamCaption(string name)
    {
      return name;
    }
    
    protected abstract void openListener();
    
    protected abstract void closeListener();
    
    protected abstract bool isActive();
    
    protected virtual bool isNotResponding()
    {
      return false;
    }
    
    protected abstract string getSourceParamsInfo(NameValueCollection sourceParams);

    protected abstract bool isCommunicatorForSource(Communicator communicator, NameValueCollection sourceParams);

    protected abstract string getInterfaceName();

    /// <summary>
    /// Builds "caption: value" pairs joined by ", ", for example "Port: 5000, Host: x". An empty
    /// collection gives an empty string.
    /// </summary>
    protected virtual string getParamsDetailedInfo()
    {
      string s = "";
      foreach (var name in ListenerParams.AllKeys)
      {
        if (s.Length > 0) s += ", ";
        s += getParamCaption(name) + ": " + ListenerParams[name];
      }
      return s;
    }
    
    protected abstract string getParamsInfo();

    /// <summary>
    /// Level prefixes in the log are C for communication, E for error and P for protocol lines from
    /// AdditionalDispatch; the level is the first character of each stored line.
    /// </summary>
    protected void addLogMessageLine(string message)
    {
      storeLogLines(new string[] { message }, "C");  // don't care when blocked - don't block inside try...catch;
    }

    protected void addLogErrorLine(string message)
    {
      storeLogLines(new string[] { message }, "E");  // don't care when blocked - don't block inside try...catch;
    }

    protected void addLogProtocolLine(string message)
    {
      storeLogLines(new string[] { message }, "P");  // don't care when blocked - don't block inside try...catch;
    }

    protected void addDebugLogLine(string message)
    {
      if (Debug) storeDebugLogLine(message); // don't care when blocked - don't block inside try...catch;
    }

    /// <summary>
    /// Order: log the receipt, copy the communicator list, call each matching communicator, then
    /// AdditionalDispatch. Cancellation is rethrown. Every other exception is only logged, and the
    /// remaining communicators are skipped. The communicators get data from dispatchedCount on: the
    /// bytes before it were dispatched to them earlier.
    /// </summary>
    protected void dispatch(string clientDescription, ByteBuffer data, Stream sourceStream
                          , NameValueCollection sourceParams, out bool keepConnection, CancellationToken cancelToken, int dispatchedCount = 0)
    {
      // Stays false unless AdditionalDispatch runs and sets it, and also stays false when an
      // exception is caught before that point.
      keepConnection = false;

      try
      {
        // The receipt log and the data dump cover all of data, not just the part from
        // dispatchedCount on.
        addLogMessageLine(String.Format(rsReceivingFrom, data.Count, getSourceParamsInfo(sourceParams)));
        if (Debug) addLogDataLines(Communicator.ByteFlowDirection.Input, data);

        List<Communicator> lst = new List<Communicator>();
        // Only the copy is made under the semaphore. Communicator.Dispatch then runs without
        // holding it, so a communicator can register or unregister during dispatch without
        // deadlock, and the loop does not see list changes.
        comRegistrationSemaphore.Wait(cancelToken); // wait eventually until another thread has finished registration - don't care when blocked - don't block inside try...catch;
        try
        {
          lst = new List<Communicator>(registeredCommunicators);
        }
        finally { comRegistrationSemaphore.Release(); }

        foreach (var communicator in lst)
        {
          // Checked before each communicator, so cancellation stops the loop between communicators
          // and is rethrown by the OperationCanceledException catch below.
          cancelToken.ThrowIfCancellationRequested(); // cancelToken == CancellationToken.None at dispose-time !!!

          if (this.isCommunicatorForSource(communicator, sourceParams))
          {
            communicator.ShowProgress(String.Format(rsDispatchListener, Name, data.Count));
            // Passes the undispatched tail. For example, with 100 bytes and dispatchedCount 60,
            // each matching communicator gets the 40 bytes from index 60, while AdditionalDispatch
            // below still receives all 100.
            communicator.Dispatch(data.GetRange(dispatchedCount), data.Count - dispatchedCount, cancelToken);
            if (Debug) addLogMessageLine(String.Format(rsDispatchedCommunicator, communicator.GetParamsInfo()));
          }
          else
          {
            if (Debug) addLogMessageLine(String.Format(rsRejectedCommunicator, communicator.GetParamsInfo()));
          }
        }
        
        if (AdditionalDispatch != null)
        {
          var pars = new DispatchDataParams();
          pars.Listener = this;
          pars.ClientDescription = clientDescription;
          pars.SourceParams = sourceParams;
          pars.Data = data;
          // Lines that the handler logs through this delegate are stored with the P prefix.
          pars.AddLogLine = new AddDispatchMessage(addLogProtocolLine);
          
          ByteBuffer reply = AdditionalDispatch(pars, out keepConnection, cancelToken);
          
          // With a null sourceStream, as in the four-argument overload, a reply is computed but
          // never sent.
          if ((reply != null) && (reply.Count > 0) && (sourceStream != null))
          {
            addLogMessageLine(String.Format(rsSendingTo, reply.Count, getSourceParamsInfo(sourceParams)));
            if (Debug) addLogDataLines(Communicator.ByteFlowDirection.Output, reply);
            sendReply(sourceStream, reply);
          }
          if (Debug) addLogMessageLine(rsDispatchedAdditional);
        }
      }
      catch (OperationCanceledException) { throw; }
      catch (Exception e) { addLogErrorLine(buildExceptionMessage(rsDispatchError, e)); }
    }
    /// <summary>
    /// Overload for sources that cannot be answered: no reply stream, the keepConnection result is
    /// discarded, and all of data is dispatched.
    /// </summary>
    protected void dispatch(string clientDescription, ByteBuffer data, NameValueCollection sourceParams, CancellationToken cancelToken)
    {
      bool keepConnection;
      dispatch(clientDescription, data, null, sourceParams, out keepConnection, cancelToken);
    }

    /// <summary>
    /// Reports a communication error to the log and ends the wait of every communicator that
    /// matches the source, passing it the message. It uses the same snapshot-under-semaphore
    /// pattern as dispatch.
    /// </summary>
    protected void error(string message, NameValueCollection sourceParams, CancellationToken cancelToken)
    {
      try
      {
        addLogMessageLine(String.Format(rsErrorInCommunicationWith, getSourceParamsInfo(sourceParams)) + ": " + message);

        List<Communicator> lst = new List<Communicator>();

        comRegistrationSemaphore.Wait(cancelToken); // wait eventually until another thread has finished registration - don't care when blocked - don't block inside try...catch;
        try
        {
          lst = new List<Communicator>(registeredCommunicators);
        }
        finally { comRegistrationSemaphore.Release(); }
        
        foreach (var communicator in lst)
        {
          if (this.isCommunicatorForSource(communicator, sourceParams))
          {
            communicator.EndWaiting(message);
          }
        }
      }
      catch (OperationCanceledException) { throw; }
      catch (Exception e) { addLogErrorLine(buildExceptionMessage(rsDispatchError, e)); }
    }

    /// <summary>
    /// Every log timestamp and log file name comes from this, so a host can supply its own clock
    /// through OnGetCurrentTime.
    /// </summary>
    protected DateTime getCurrentTime()
    {
      if (OnGetCurrentTime != null)
        return OnGetCurrentTime();
      else
        return DateTime.Now;
    }
    #endregion protected methods

    #region public methods

    /// <summary>
    /// Serializes through the base type, so the derived type is written with its type marker and
    /// Load can restore it. An existing file is overwritten.
    /// </summary>
    public void Store(string fileName)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(Listener));

      using (StreamWriter stream = new StreamWriter(fileName))
      {
        serializer.Serialize(stream, this);
      }
    }

    /// <summary>read-only dispatchers register themselves</summary>
    public void RegisterCommunicator(Communicator communicator, CancellationToken cancelToken)
    {
      try
      {
        comRegistrationSemaphore.Wait(cancelToken); // wait eventually until another thread has finished registration
        try
        {
          registeredCommunicators.Add(communicator);
        }
        finally { comRegistrationSemaphore.Release(); }
        if (Debug) addLogMessageLine(String.Format(rsRegistered, communicator.GetParamsInfo()));
      }
      catch (OperationCanceledException) { throw; }
      catch (Exception e)
      {
        addLogErrorLine(buildExceptionMessage(String.Format(rsRegisterError, communicator.GetParamsInfo()), e));
      }
    }

    /// <summary>
    /// Waits without a token, so unregistration cannot be cancelled. Removing a communicator that
    /// is not in the list changes nothing, and the unregistered line is still logged.
    /// </summary>
    public void UnregisterCommunicator(Communicator communicator)
    {
      try
      {
        comRegistrationSemaphore.Wait(); // wait eventually until another thread has finished registration
        try
        {
          registeredCommunicators.Remove(communicator);
        }
        finally { comRegistrationSemaphore.Release(); }
        addLogMessageLine(String.Format(rsUnregistered, communicator.GetParamsInfo()));
      }
      catch (Exception e)
      {
        addLogErrorLine(buildExceptionMessage(String.Format(rsUnregisterError, communicator.GetParamsInfo()), e));
      }
    }
    
    /// <summary>
    /// Failures from openListener are only logged, not rethrown; the caller can check Active
    /// afterwards.
    /// </summary>
    public void Start()
    {
      try
      {
        addLogMessageLine(rsStarting);
        addLogMessageLine(String.Format(rsCurrentSetup, Name, getParamsDetailedInfo()));
        openListener();
        addLogMessageLine(rsStarted);
      }
      catch (Exception e)
      {
        addLogErrorLine(buildExceptionMessage(rsStartError, e));
      }
    }

    /// <summary>
    /// Does nothing when the subclass reports inactive, so calling it twice is harmless; failures
    /// are only logged.
    /// </summary>
    public void ShutDown()
    {
      try
      {
        if (isActive())
        {
          addLogMessageLine(rsStopping);
          closeListener();
          addLogMessageLine(rsStopped);
        }
      }
      catch (Exception e)
      {
        addLogErrorLine(buildExceptionMessage(rsShutDownError, e));
      }
    }
    
    public string[] LoadLog(DateTime dtFrom)
    {
      return LoadLog(LogDir, Name, dtFrom, getCurrentTime());
    }
    
    /// <summary>
    /// Reads whole daily files for each calendar day from dtFrom.Date through dtTo.Date inclusive;
    /// times within a day are not filtered. For example, from 23:00 one day to 01:00 the next reads
    /// both days' files completely. An empty logDir or missing files give fewer or no lines.
    /// </summary>
    public static string[] LoadLog(string logDir, string name, DateTime dtFrom, DateTime dtTo)
    {
      List<string> lines = new List<string>();
      if (!String.IsNullOrEmpty(logDir))
      {
        for (DateTime dt = dtFrom.Date; dt <= dtTo.Date; dt = dt.AddDays(1.0))
        {
          string fileName = getLogFileName(logDir, name, dt);
        
          if (File.Exists(fileName))
          {
            using (StreamReader r = new StreamReader(fileName) )
            {
              while (!r.EndOfStream)
              {
                lines.Add(r.ReadLine());
                // Sleep(0) yields the thread after each line and each day, so reading large logs
                // does not hog the CPU.
                System.Threading.Thread.Sleep(0);
              }
            }
          }
          System.Threading.Thread.Sleep(0);
        }
      }
      return lines.ToArray();
    }

    public static bool ParseLogMessageLine(string line, out DateTime timeStamp, out string message, out char levelPrefix)
    {
      return parseLogMessageLine(line, out timeStamp, out message, out levelPrefix);
    }

    public string [] CreateLogDataLines(Communicator.ByteFlowDirection flowDirection, ByteBuffer data)
    {
      return createLogDataLines(flowDirection, data);
    }

    public bool IsCommunicatorForSource(Communicator communicator, NameValueCollection sourceParams)
    {
      return isCommunicatorForSource(communicator, sourceParams);
    }

    #endregion public methods

    #region private methods
    /// <summary>
    /// All lines in one call share one timestamp and one daily file. LogLineAdded gets the raw
    /// message, not the formatted line, and it is called inside the lock before each write. Any
    /// exception, including one from the handler, ends the batch and is swallowed.
    /// </summary>
    private void storeLogLines(string[] lines, string levelPrefix)
    {
      try
      {
        if (!String.IsNullOrEmpty(LogDir))
        {
          DateTime now = getCurrentTime();
          System.Threading.Monitor.Enter(logSyncObj);
          try
          {
            if (!Directory.Exists(LogDir)) Directory.CreateDirectory(LogDir);
            using (StreamWriter w = new StreamWriter(getLogFileName(now), true))
            {
              foreach (var messageLine in lines)
              {
                string newText = createLogMessageLine(now, messageLine, levelPrefix);
                if (LogLineAdded != null) LogLineAdded(ID, now, levelPrefix, messageLine);
                w.WriteLine(newText);
              }
            }
          }
          finally { System.Threading.Monitor.Exit(logSyncObj); }
        }

      }
      catch { /* don't care while logging - blocking is bad - but dispatching error messages (informing notification etc.) to listeners only */ }
    }
    
    private string getLogFileName(DateTime dateTime)
    {
      return getLogFileName(LogDir, Name, dateTime);
    }
    
    private static string getLogFileName(string logDir, string name, DateTime dateTime)
    {
      // One file per listener name per day: the name followed by an eight-digit year-month-day
      // stamp and ".log".
      return Path.Combine(logDir, name + dateTime.ToString("yyyyMMdd") + ".log");
    }
    
    /// <summary>
    /// Writes the line as is, with no prefix, timestamp or lock, into an hourly file.
    /// </summary>
    private void storeDebugLogLine(string line)
    {
      try
      {
        if (!String.IsNullOrEmpty(LogDir))
        {
          if (!Directory.Exists(LogDir)) Directory.CreateDirectory(LogDir);
          using (StreamWriter w = new StreamWriter(getDebugLogFileName(LogDir, getCurrentTime()), true))
          {
            w.WriteLine(line);
          }
        }
      }
      catch { /* don't care while logging - blocking is bad - but dispatching error messages (informing notification etc.) to listeners only */ }
    }
    
    private string getDebugLogFileName(string logDir, DateTime dateTime)
    {
      // One file per hour: the name followed by a ten-digit stamp ending in the hour and
      // ".debug.log".
      return Path.Combine(logDir, Name + dateTime.ToString("yyyyMMddHH") + ".debug.log");
    }
    
    private string createLogMessageLine(DateTime timeStamp, string message, string levelPrefix)
    {
      // Layout parsed by parseLogMessageLine: prefix at index 0, a space, a 23-character timestamp
      // at indexes 2 to 24, a colon at 25, then a space and the message.
      string ret = levelPrefix + " " + timeStamp.ToString(@"yyyy-MM-dd HH:mm:ss.fff") + ": " + message;
      return ret;
    }
  
    /// <summary>
    /// Returns false for a line that is too short or has a bad timestamp. levelPrefix is still set
    /// from the first character when one exists, and it defaults to C.
    /// </summary>
    private static bool parseLogMessageLine(string line, out DateTime timeStamp, out string message, out char levelPrefix)
    {
      timeStamp = DateTime.MinValue;
      message = "";
      levelPrefix = 'C';
      if (line == null) line = "";
      if (line.Length < 1) return false;
      levelPrefix = line[0];
      if (line.Length < 25) return false;
      if (!System.DateTime.TryParse(line.Substring(2, 23), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out timeStamp)) return false;
      if (line.Length < 26) return false;
      // Substring(26) starts at the space after the colon; Trim removes it and any trailing
      // blanks.
      message = line.Substring(26).Trim();
      return true;
    }
    
    /// <summary>
    /// None mode gives no lines. Lines splits at the separator for the given direction, with the
    /// separator flag set to true. The other modes cut the data into DisplayBytesLength pieces.
    /// Empty data gives no lines.
    /// </summary>
    private string[] createLogDataLines(Communicator.ByteFlowDirection flowDirection, ByteBuffer data)
    {
      string[] lines = new string[0];
      if (ByteDisplayMode != Communicator.ByteDisplayModes.None)
      {
        ByteBuffer[] items = new ByteBuffer[0];
        if (data.Count > 0)
        {
          if (ByteDisplayMode == Communicator.ByteDisplayModes.Lines)
          {
            if (flowDirection == Communicator.ByteFlowDirection.Input)
              items = data.Split(InputLineSeparator, true);
            else
              items = data.Split(OutputLineSeparator, true);
          }
          else
          {
            // Chars, Hex and Dec all split into fixed-size pieces, each rendered by
            // createLogDataLineMessage.
            items = data.Split(DisplayBytesLength);
          }
        }
        if (items.Length > 0)
        {
          lines = new string[items.Length];
          for (int i = 0; i < items.Length; i++)
          {
            lines[i] = createLogDataLineMessage(flowDirection, items[i]);
          }
        }
      }
      return lines;
    }

    /// <summary>
    /// Data lines are stored with the C prefix and only when at least one line was produced.
    /// </summary>
    private void addLogDataLines(Communicator.ByteFlowDirection flowDirection, ByteBuffer data)
    {
      var lines = createLogDataLines(flowDirection, data);
      if (lines.Length > 0)
        storeLogLines(lines, "C");
    }

    /// <summary>
    /// Input lines start with "&gt;&gt; " and output lines with "&lt;&lt; ". In Hex mode bytes 13
    /// and 65 give "&gt;&gt; 0D|41"; in Dec mode they give "&gt;&gt; 013|065". In Chars or Lines
    /// mode with a single-byte encoding, a carriage return becomes "#0D", and with a multi-byte
    /// encoding it becomes "#000D".
    /// </summary>
    private string createLogDataLineMessage(Communicator.ByteFlowDirection flowDirection, ByteBuffer data)
    {
      string result;
      if (flowDirection == Communicator.ByteFlowDirection.Input)
        result = ">> ";
      else
        result = "<< ";

      if ((ByteDisplayMode == Communicator.ByteDisplayModes.Chars) || (ByteDisplayMode == Communicator.ByteDisplayModes.Lines))
      {
        Encoding enc = (flowDirection == Communicator.ByteFlowDirection.Input)? InputEncoding : OutputEncoding;
        // This decodes the whole piece at once. A multi-byte character split across two fixed-size
        // pieces therefore decodes differently from the same bytes kept together.
        string s = enc.GetString(data, 0, data.Count);
        for (int i = 0; i < s.Length; i ++)
        {
          if (s[i] < ' ')
          {
            if (DisplaySystemChars) 
              if (enc.IsSingleByte) 
                result += "#" + ((int)s[i]).ToString("X2");
              else
                result += "#" + ((int)s[i]).ToString("X4");
          }
          else
            result += s[i].ToString();
        }
      }
      
      else if ((ByteDisplayMode == Communicator.ByteDisplayModes.Hex) || (ByteDisplayMode == Communicator.ByteDisplayModes.Dec))
      {
        for (int i = 0; i < data.Count; i++)
        {
          if (i > 0) result += "|";
          if (ByteDisplayMode == Communicator.ByteDisplayModes.Hex)
            result += data[i].ToString("X2");
          else
            result += data[i].ToString().PadLeft(3, '0');
        }
      }

      return result;
    }

    /// <summary>
    /// Gives "message. details", where the details come from OnBuildExceptionMessage when it is set
    /// and otherwise from the exception's Message.
    /// </summary>
    protected string buildExceptionMessage(string message, Exception e)
    {
      string s = message;
      if (OnBuildExceptionMessage != null)
        s += ". " + OnBuildExceptionMessage(e);
      else
        s += ". " + e.Message;
      return s;
    }

    /// <summary>
    /// Raises a listener notification; a failing handler does not stop the listener.
    /// </summary>
    protected void raise(NotifyMessage handler, string message)
    {
      if (handler != null)
        try { handler(message); } catch { }
    }

    /// <summary>
    /// Same rule as the notification overload: a missing handler is skipped, and an exception from
    /// it is swallowed.
    /// </summary>
    protected void raise(ListenerConnection handler, string clientDescription, NameValueCollection sourceParams)
    {
      if (handler != null)
        try { handler(clientDescription, sourceParams); } catch { }
    }
    
    #endregion private methods
      
    #region resources
    private static string rsRegistered { get { return rm.GetString("Registered"); } }
    private static string rsRegisterError { get { return rm.GetString("RegisterError"); } }
    private static string rsUnregistered { get { return rm.GetString("Unregistered"); } }
    private static string rsUnregisterError { get { return rm.GetString("UnregisterError"); } }
    private static string rsStarting { get { return rm.GetString("Starting"); } }
    private static string rsCurrentSetup { get { return rm.GetString("CurrentSetup"); } }
    private static string rsStarted { get { return rm.GetString("Started"); } }
    private static string rsStartError { get { return rm.GetString("StartError"); } }
    private static string rsStopping { get { return rm.GetString("Stopping"); } }
    private static string rsStopped { get { return rm.GetString("Stopped"); } }
    private static string rsShutDownError { get { return rm.GetString("ShutDownError"); } }
    private static string rsReceivingFrom { get { return rm.GetString("ReceivingFrom"); } }
    private static string rsSendingTo { get { return rm.GetString("SendingTo"); } }
    private static string rsDispatchedCommunicator { get { return rm.GetString("DispatchedCommunicator"); } }
    private static string rsRejectedCommunicator { get { return rm.GetString("RejectedCommunicator"); } }
    private static string rsDispatchedAdditional { get { return rm.GetString("DispatchedAdditional"); } }
    private static string rsDispatchError { get { return rm.GetString("DispatchError"); } }
    private static string rsDispatchListener { get { return rm.GetString("DispatchListener"); } }
    private static string rsErrorInCommunicationWith { get { return rm.GetString("ErrorInCommunicationWith"); } }
    /// <summary>
    /// Each rs property looks its string up by key on every access, with no caching in this class.
    /// </summary>
    private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(Listener));
    #endregion resources
  }
  
}
