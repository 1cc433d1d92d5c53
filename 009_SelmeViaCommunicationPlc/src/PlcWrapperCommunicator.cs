/*
 * Wraps outgoing DLMS data in PLC frames addressed by SAP and address pairs, sends them through
 * the inner communicator, and unwraps the reply before passing it upward. Connection parameters
 * are kept as strings at the indexes given by the constants and parsed again on every property
 * read. sendDataAndWait resets communicationDone, then either waits a fixed broadcast time or runs
 * the exchange with retries. While the inner layer receives, wrapperWaitingTerminate sets
 * communicationDone, and PduWaitingProc reports that flag to WaitForPdu. _FirstRequest is cleared
 * after the first exchange and decides whether a timeout on that first request is retried.
 */
using System;
using SelmeVia;
using SelmeVia.Communication;
using SelmeVia.Protocols.DLMS;
using System.Resources;
using SelmeVia.Communication.Plc;
using System.Threading;

namespace SelmeVia.Communication.Plc
{
  public class PlcWrapperCommunicator : SecondLayerCommunicator
  {
    private static ResourceManager rm = new CompactResourceManager(typeof(PlcWrapperCommunicator));

    private static string rsDlms { get { return rm.GetString("Dlms"); } }
    private static string rsPlcWrapperLayer { get { return rm.GetString("PlcWrapperLayer"); } }
    private static string rsPlcWrapperInfo { get { return rm.GetString("PlcWrapperInfo"); } }
    private static string rsSending { get { return rm.GetString("Sending"); } }
    private static string rsReceived { get { return rm.GetString("Received"); } }
    private static string rsMeterDisconnected { get { return rm.GetString("MeterDisconnected"); } }

    /// <summary>
    /// Indexes into both PlcWrapperParamNames and DefaultParamValues, so all three must keep the
    /// same order.
    /// </summary>
    public const int PlcWrapperClientSap = 0;
    public const int PlcWrapperServerSap = 1;
    public const int PlcWrapperClientAddress = 2;
    public const int PlcWrapperServerAddress = 3;
    public const int PlcWrapperMaxNumberOfRepeats = 4;
    public const int PlcWrapperRepeatFirstRequest = 5;
    public const int PlcWrapperBroadcastTimeout = 6;
    public const int PlcWrapperSerialNo = 7;
    public static string[] PlcWrapperParamNames = { "ClientSap", "ServerSap", "ClientAddress", "ServerAddress", "MaxNumberOfRepeats", "RepeatFirstRequest", "BroadcastTimeout", "SerialNo" };

    /// <summary>
    /// Parallel to PlcWrapperParamNames: for example, ClientSap defaults to "16" and
    /// BroadcastTimeout to "10000", which is the value handed to WaitForTime.
    /// </summary>
    public static string[] DefaultParamValues = { "16", "1", "0", "0", "1", "false", "10000", "" };

    private bool communicationDone;

    /// <summary>
    /// Stays true if sendDataAndWait throws, because it is cleared only at the end of that method.
    /// </summary>
    private bool _FirstRequest;

    public PlcWrapperCommunicator()
    {
      DeviceName = rsDlms;
      _FirstRequest = true;
    }

    public bool FirstRequest { get { return _FirstRequest; } set { _FirstRequest = value; } }

    public Byte ClientSap
    {
      get
      {
        // Parsed on each read, so a bad value throws FormatException or OverflowException only
        // when the property is used.
        return Byte.Parse(ConnectionParams[PlcWrapperClientSap]);
      }
    }

    public Byte ServerSap
    {
      get
      {
        return Byte.Parse(ConnectionParams[PlcWrapperServerSap]);
      }
    }

    public UInt16 ClientAddress
    {
      get
      {
        return UInt16.Parse(ConnectionParams[PlcWrapperClientAddress]);
      }
    }

    public UInt16 ServerAddress
    {
      get
      {
        return UInt16.Parse(ConnectionParams[PlcWrapperServerAddress]);
      }
    }

    public Byte MaxNumberOfRepeats
    {
      get
      {
        return Byte.Parse(ConnectionParams[PlcWrapperMaxNumberOfRepeats]);
      }
    }

    public Boolean RepeatFirstRequest
    {
      get
      {
        return Boolean.Parse(ConnectionParams[PlcWrapperRepeatFirstRequest]);
      }
    }

    public Int32 BroadcastTimeout
    {
      get
      {
        return Int32.Parse(ConnectionParams[PlcWrapperBroadcastTimeout]);
      }
    }

    public Boolean IsBroadcast
    {
      get
      {
        // Either condition alone selects the broadcast path, e.g. ServerAddress 16383 with any
        // ServerSap.
        return ServerAddress == 16383 || ServerSap == 255;
      }
    }

    public String SerialNo
    {
      get
      {
        return ConnectionParams[PlcWrapperSerialNo];
      }
    }

    public void WaitForPdu(ByteBuffer data, System.Threading.CancellationToken cancelToken)
    {
      WaitFor(data, PduWaitingProc, cancelToken);
    }

    /// <summary>
    /// Ignores data and returns the flag set by wrapperWaitingTerminate or by the broadcast branch.
    /// </summary>
    public bool PduWaitingProc(ByteBuffer data)
    {
      return communicationDone;
    }

    protected override string getName()
    {
      return String.Format(rsPlcWrapperLayer, InnerCommunicator.Name);
    }


    protected override string getParamsInfo()
    {
      return rsPlcWrapperInfo;
    }

    protected override string getParamsDetailedInfo()
    {
      string s = InnerCommunicator.GetParamsDetailedInfo();
      // Wrapper parameters follow the inner layer's details, with ", " inserted only when text
      // already precedes them.
      foreach (string name in ConnectionParams.AllKeys)
      {
        if (s.Length > 0) s += ", ";
        s += getParamCaption(name) + ": " + ConnectionParams[name];
      }
      return s;
    }

    protected override string getParamCaption(string name)
    {
      return rm.GetString(name);
    }


    protected override void sendData(ByteBuffer data, System.Threading.CancellationToken cancelToken)
    {
      ByteBuffer wrapped = new ByteBuffer();
      // Empty data is passed on as an empty, unwrapped buffer.
      if (data.Count > 0)
      {
        wrapped = PlcFrameWrapper.Wrap(ServerSap, ClientSap, ServerAddress, data);
      }
      InnerCommunicator.Send(wrapped, cancelToken);
    }

    protected override void sendDataAndWait(ByteBuffer data, System.Threading.CancellationToken cancelToken)
    {
      ByteBuffer resultPdu = new ByteBuffer();
      beginWaiting();
      // Reset before sending, so a true left over from the previous exchange cannot end WaitForPdu
      // early.
      communicationDone = false;
      ByteBuffer wrapped = new ByteBuffer();
      if (data.Count > 0)
      {
        wrapped = PlcFrameWrapper.Wrap(ServerSap, ClientSap, ServerAddress, data);
        ShowProgress(String.Format(rsSending, PlcFrameWrapper.CreateAddressStr(ClientSap, ClientAddress), PlcFrameWrapper.CreateAddressStr(ServerSap, ServerAddress)));
      }

      if (IsBroadcast)
      {
        // Broadcasts wait a fixed time and parse no reply; nothing is dispatched and no progress
        // is shown for received data.
        InnerCommunicator.WaitForTime(wrapped, BroadcastTimeout, cancelToken);
        communicationDone = true;
      }
      else
      {
        // The bound is inclusive, so MaxNumberOfRepeats of 1 gives two attempts.
        for (int i = 0; i <= MaxNumberOfRepeats; i++)
        {
          cancelToken.ThrowIfCancellationRequested();
          try
          {
            ByteBuffer d = new ByteBuffer(wrapped);
            InnerCommunicator.WaitFor(d, wrapperWaitingTerminate, cancelToken);
            // After WaitFor returns, d holds the received bytes, from which foreign frames are
            // skipped before the DLMS PDU is extracted.
            d = PlcFrameWrapper.SkipUnrequestedData(d, ClientSap, ServerSap, ClientAddress, ServerAddress);
            resultPdu = PlcFrameWrapper.ExtractDlms(d);
          }
          catch (DlmsException e)
          {
            // Decode errors are retried; only the last attempt turns them into a WrongReceivedData
            // ComException.
            if (i == MaxNumberOfRepeats)
              RaiseComException(e.Message, ComException.ComExceptionKind.WrongReceivedData, e);
            continue;
          }
          catch (OperationCanceledException)
          {
            throw;
          }
          catch (ComException e)
          {
            // Timeouts are retried unless this is the last attempt, or it is the first request and
            // RepeatFirstRequest is false; other ComException kinds propagate at once.
            if (e.Kind == ComException.ComExceptionKind.TimeoutWithData || e.Kind == ComException.ComExceptionKind.TimeoutWithoutData)
            {
              if (i == MaxNumberOfRepeats || (_FirstRequest && !RepeatFirstRequest))
                throw;
            }
            else
              throw;
            continue;
          }
          break;
        }

        ShowProgress(String.Format(rsReceived, PlcFrameWrapper.CreateAddressStr(ServerSap, ServerAddress), PlcFrameWrapper.CreateAddressStr(ClientSap, ClientAddress)));

        // Only with a PlcCommunicator inside: the manager's address for SerialNo must still equal
        // ServerAddress, or the meter is reported disconnected.
        if (InnerCommunicator is PlcCommunicator && ((PlcCommunicator)InnerCommunicator).Manager.Get432Address(SerialNo) != ServerAddress)
          RaiseComException(rsMeterDisconnected);

        // Passes the unwrapped PDU, not the PLC frame, to the upper layer.
        Dispatch(resultPdu, resultPdu.Count, cancelToken);
        DisplayReceivedBytes(cancelToken);
      }
      _FirstRequest = false;
    }

    protected override void openChannel(System.Threading.CancellationToken cancelToken)
    {
      base.openChannel(cancelToken);
    }

    protected override void closeChannel()
    {
      base.closeChannel();
    }

    protected override void fillConnectionParamsWithDefaultValues()
    {
      // Adds name and value pairs in index order, so lookups by the constants line up with the
      // names.
      for (int i = 0; i < PlcWrapperParamNames.Length; i++)
        ConnectionParams.Add(PlcWrapperParamNames[i], DefaultParamValues[i]);
    }

    private bool wrapperWaitingTerminate(ByteBuffer data)
    {
      // Reassigns only the local parameter, so the buffer being filled by the inner layer keeps
      // all received bytes.
      data = PlcFrameWrapper.SkipUnrequestedData(data, ClientSap, ServerSap, ClientAddress, ServerAddress);
      bool result =  PlcFrameWrapper.IsPduComplete(data);
      communicationDone = result;
      // communicationDone follows frame completeness alone; the wait ends only if terminateWaiting
      // also accepts the extracted PDU.
      return result && terminateWaiting(PlcFrameWrapper.ExtractDlms(data));
    }
  }
}
