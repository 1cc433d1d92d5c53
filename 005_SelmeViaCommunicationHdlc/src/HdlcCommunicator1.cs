using SelmeVia.Protocols.Hdlc;
using System;
using System.Threading;

namespace SelmeVia.Communication.Hdlc;

/// <summary>
/// Client side of the HDLC link of IEC 62056-46 over an inner communicator (TCP, serial port).
/// Connect sends SNRM and takes the negotiated parameters from the UA, each request is carried
/// transparently (LLC header included) as the information of I-frames, and Disconnect sends DISC.
/// </summary>
public class HdlcCommunicator1 : SecondLayerCommunicator
{
    #region Overrides
    protected override string getName()
    {
        return String.Format(rsHdlcLayer, InnerCommunicator.Name);
    }

    protected override string getParamsInfo()
    {
        return rsHdlcInfo;
    }

    protected override string getParamsDetailedInfo()
    {
        string result = InnerCommunicator.GetParamsDetailedInfo();
        foreach (string name in ConnectionParams.AllKeys)
        {
            if (result.Length > 0)
                result += ", ";
            result += getParamCaption(name) + ": " + ConnectionParams[name];
        }
        return result;
    }

    protected override string getParamCaption(string name)
    {
        return rm.GetString(name);
    }

    protected override void sendData(ByteBuffer data, CancellationToken cancelToken)
    {
        ByteBuffer frame = new ByteBuffer();
        // An empty payload is passed on as an empty buffer without a frame around it.
        if (data.Count > 0)
            frame = sendLeadingSegments(data, cancelToken);
        InnerCommunicator.Send(frame, cancelToken);
    }

    protected override void sendDataAndWait(ByteBuffer data, CancellationToken cancelToken)
    {
        beginWaiting();
        _communicationDone = false;
        _received = new ByteBuffer();

        ByteBuffer request = new ByteBuffer();
        if (data.Count > 0)
        {
            ShowProgress(String.Format(rsSending, ClientAddress, ServerAddress));
            request = sendLeadingSegments(data, cancelToken);
        }

        // Each segment of the reply but the last is asked for with RR; the segmentation bit of
        // the format field tells which one is last.
        bool segmentation = true;
        while (segmentation)
        {
            byte controlField;
            ByteBuffer information = exchangeFrame(request, out controlField, out segmentation, cancelToken);
            if (!HdlcControlField.Check_I(controlField))
                RaiseComException(String.Format(rsUnexpectedFrame, HdlcControlField.DisplayFrameType(controlField)));

            byte receiveNo;
            bool final;
            byte sendNo;
            HdlcControlField.Parse_I(controlField, out receiveNo, out final, out sendNo);
            if (sendNo != _receiveNo)
                RaiseComException(String.Format(rsWrongSequenceNumber, sendNo, _receiveNo));
            _receiveNo = (byte)((_receiveNo + 1) & 0x07);

            if (information is not null)
                _received.Add(information);
            if (segmentation)
                request = HdlcFrame.Create_RR(ServerHdlcAddress, ClientHdlcAddress, true, _receiveNo);
        }
        ShowProgress(String.Format(rsReceived, ServerAddress, ClientAddress));
        Dispatch(_received, _received.Count, cancelToken);
        DisplayReceivedBytes(cancelToken);
    }

    protected override void openChannel(CancellationToken cancelToken)
    {
        base.openChannel(cancelToken);

        byte controlField;
        bool segmentation;
        ByteBuffer request = HdlcFrame.Create_SRNM(ServerHdlcAddress, ClientHdlcAddress,
            HdlcParameters.CreateNegotiationRequest(MaxInfoLengthTx, MaxInfoLengthRx, WindowSize, WindowSize));
        ByteBuffer information = exchangeFrame(request, out controlField, out segmentation, cancelToken);
        if (!HdlcControlField.Check_UA(controlField))
            RaiseComException(String.Format(rsConnectionRefused, HdlcControlField.DisplayFrameType(controlField)), ComException.ComExceptionKind.CanNotOpenChannel);

        // The UA gives the negotiated values from the server's point of view, so what the server
        // receives is what this side may transmit. A UA without information keeps the defaults of
        // the standard (128 bytes, window 1).
        HdlcParameters negotiated = (information is null) ? new HdlcParameters(128, 128, 1, 1) : new HdlcParameters(information);
        _InformationSizeTx = negotiated.InformationSizeRx;
        _sendNo = 0;
        _receiveNo = 0;
    }

    protected override void closeChannel()
    {
        try
        {
            // A line that is already down cannot carry the DISC.
            if (InnerCommunicator.Connected)
            {
                byte controlField;
                bool segmentation;
                exchangeFrame(HdlcFrame.Create_DISC(ServerHdlcAddress, ClientHdlcAddress), out controlField, out segmentation, CancellationToken.None);
                // UA confirms the disconnection; DM says the server was disconnected already.
                if (!HdlcControlField.Check_UA(controlField) && !HdlcControlField.Check_DM(controlField))
                    RaiseComException(String.Format(rsUnexpectedFrame, HdlcControlField.DisplayFrameType(controlField)), ComException.ComExceptionKind.CanNotCloseChannel);
            }
        }
        finally
        {
            base.closeChannel();
        }
    }

    protected override void fillConnectionParamsWithDefaultValues()
    {
        for (int i = 0; i < HdlcParamNames.Length; i++)
            ConnectionParams.Add(HdlcParamNames[i], DefaultParamValues[i]);
    }
    #endregion

    /// <summary>
    /// Sends every segment of data but the last, each acknowledged by RR, and returns the I-frame
    /// of the last segment for the caller to send.
    /// </summary>
    private ByteBuffer sendLeadingSegments(ByteBuffer data, CancellationToken cancelToken)
    {
        ByteBuffer[] segments = data.Split(_InformationSizeTx);
        for (int i = 0; i < segments.Length - 1; i++)
        {
            byte controlField;
            bool segmentation;
            exchangeFrame(createIFrame(segments[i], true), out controlField, out segmentation, cancelToken);
            if (!HdlcControlField.Check_RR(controlField))
                RaiseComException(String.Format(rsUnexpectedFrame, HdlcControlField.DisplayFrameType(controlField)));
        }
        return createIFrame(segments[segments.Length - 1], false);
    }

    /// <summary>
    /// Every frame is sent with the poll bit, so the server answers each one.
    /// </summary>
    private ByteBuffer createIFrame(ByteBuffer information, bool segmentation)
    {
        ByteBuffer frame = HdlcFrame.Create_I(ServerHdlcAddress, ClientHdlcAddress, information, segmentation, true, _receiveNo, _sendNo);
        _sendNo = (byte)((_sendNo + 1) & 0x07);
        return frame;
    }

    /// <summary>
    /// Sends request and waits for one whole frame; returns its information (null if none).
    /// </summary>
    private ByteBuffer exchangeFrame(ByteBuffer request, out byte controlField, out bool segmentation, CancellationToken cancelToken)
    {
        uint repeats = 0;
        // Total attempts are 1 + MaxNumberOfRepeats; a repeat sends the same frame again.
        while (true)
        {
            cancelToken.ThrowIfCancellationRequested();
            try
            {
                ByteBuffer buffer = new ByteBuffer(request);
                InnerCommunicator.WaitFor(buffer, new WaitingTerminateProc(hdlcWaitingTerminate), cancelToken);
                ByteBuffer frame = HdlcFrame.GetNext(buffer);
                if (frame is null)
                    throw new HdlcException(HdlcExceptionKind.InvalidResponse, rsInvalidFrame);
                ByteBuffer information = parseFrame(frame, out controlField, out segmentation);
                _FirstRequest = false;
                return information;
            }
            // errors allowing repeat
            catch (HdlcException e)
            {
                if (repeats == MaxNumberOfRepeats)
                    RaiseComException(e.Message, e);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (ComException e)
            {
                // Only timeouts are repeated. They are rethrown on the last attempt, and also on
                // the first request of the session when RepeatFirstRequest is false.
                if (!e.TimedOut || (repeats == MaxNumberOfRepeats) || (_FirstRequest && !RepeatFirstRequest))
                    throw;
            }
            repeats++;
        }
    }

    /// <summary>
    /// Checks HCS and FCS and returns the information of the frame (null if none).
    /// </summary>
    private static ByteBuffer parseFrame(ByteBuffer frame, out byte controlField, out bool segmentation)
    {
        ByteBuffer format;
        HdlcAddress destination;
        HdlcAddress source;
        ByteBuffer hcs;
        ByteBuffer information;
        ByteBuffer fcs;
        ushort length;
        HdlcFrame.Parse(new ByteBuffer(frame), out format, out destination, out source, out controlField, out hcs, out information, out fcs);
        HdlcFrameFormatField.Parse_Type3(format, out segmentation, out length);

        // HCS covers format, addresses and control; FCS covers everything before it. Both start
        // after the opening flag.
        int headerLength = 2 + (int)destination.Scheme + (int)source.Scheme + 1;
        if (!HdlcCheckSum.Compute(frame.GetRange(1, headerLength)).Equals(hcs))
            throw new HdlcException(HdlcExceptionKind.InvalidResponse, rsInvalidCheckSum);
        if (fcs is not null && !HdlcCheckSum.Compute(frame.GetRange(1, length - 2)).Equals(fcs))
            throw new HdlcException(HdlcExceptionKind.InvalidResponse, rsInvalidCheckSum);
        return information;
    }

    private bool hdlcWaitingTerminate(ByteBuffer data)
    {
        ByteBuffer frame = HdlcFrame.GetNext(data);
        // Waits on until one whole frame has arrived.
        if (frame is null)
            return false;

        byte controlField;
        bool segmentation;
        ByteBuffer information;
        try
        {
            information = parseFrame(frame, out controlField, out segmentation);
        }
        catch (HdlcException)
        {
            // The bad frame ends the wait and is reported by exchangeFrame.
            return true;
        }
        // Any frame but the last segment of a reply is handled by the caller of the wait.
        if (!HdlcControlField.Check_I(controlField) || segmentation)
            return true;
        // The flag is set before terminateWaiting so HdlcWaitingProc sees completion.
        _communicationDone = true;
        return terminateWaiting(_received + (information ?? new ByteBuffer()));
    }

    /// <summary>
    /// These indexes must match the positions in HdlcParamNames and DefaultParamValues.
    /// </summary>
    public const int HdlcClientAddress = 0;
    public const int HdlcServerAddress = 1;
    public const int HdlcServerPhysicalAddress = 2;
    public const int HdlcServerAddressSize = 3;
    public const int HdlcMaxInfoLengthTx = 4;
    public const int HdlcMaxInfoLengthRx = 5;
    public const int HdlcMaxNumberOfRepeats = 6;
    public const int HdlcRepeatFirstRequest = 7;

    public static string[] HdlcParamNames = { "ClientAddress", "ServerAddress", "ServerPhysicalAddress",
        "ServerAddressSize", "MaxInfoLengthTx", "MaxInfoLengthRx", "MaxNumberOfRepeats", "RepeatFirstRequest" };

    /// <summary>
    /// In the same order as HdlcParamNames: public client 16, management logical device 1 with a
    /// one-byte server address, the default information length of the standard.
    /// </summary>
    public static string[] DefaultParamValues = { "16", "1", "0", "1", "128", "128", "1", "false" };

    /// <summary>
    /// Frames go one at a time, each with the poll bit, so a window of one is asked for.
    /// </summary>
    private const uint WindowSize = 1;

    #region Communication parameters
    public ushort ClientAddress
    {
        get { return UInt16.Parse(ConnectionParams[HdlcClientAddress]); }
    }

    /// <summary>
    /// Upper HDLC address: the logical device.
    /// </summary>
    public ushort ServerAddress
    {
        get { return UInt16.Parse(ConnectionParams[HdlcServerAddress]); }
    }

    /// <summary>
    /// Lower HDLC address; sent only with a server address size of 2 or 4.
    /// </summary>
    public ushort ServerPhysicalAddress
    {
        get { return UInt16.Parse(ConnectionParams[HdlcServerPhysicalAddress]); }
    }

    public HdlcAddressingScheme ServerAddressScheme
    {
        // The size in bytes is the value of the scheme (1, 2 or 4).
        get { return (HdlcAddressingScheme)byte.Parse(ConnectionParams[HdlcServerAddressSize]); }
    }

    public ushort MaxInfoLengthTx
    {
        get { return UInt16.Parse(ConnectionParams[HdlcMaxInfoLengthTx]); }
    }

    public ushort MaxInfoLengthRx
    {
        get { return UInt16.Parse(ConnectionParams[HdlcMaxInfoLengthRx]); }
    }

    public byte MaxNumberOfRepeats
    {
        get { return byte.Parse(ConnectionParams[HdlcMaxNumberOfRepeats]); }
    }

    public bool RepeatFirstRequest
    {
        get { return Boolean.Parse(ConnectionParams[HdlcRepeatFirstRequest]); }
    }

    private HdlcAddress ServerHdlcAddress
    {
        get { return new HdlcAddress(ServerAddressScheme, ServerAddress, ServerPhysicalAddress); }
    }

    private HdlcAddress ClientHdlcAddress
    {
        get { return new HdlcAddress(HdlcAddressingScheme.OneByte, ClientAddress, 0); }
    }
    #endregion

    #region Fields
    private bool _FirstRequest;
    private bool _communicationDone;
    private ByteBuffer _received = new ByteBuffer();
    private ushort _InformationSizeTx = 128;
    private byte _sendNo;
    private byte _receiveNo;
    #endregion

    #region Constructor
    public HdlcCommunicator1()
    {
        DeviceName = rsDlms;
        _FirstRequest = true;
    }
    #endregion Constructor

    public bool HdlcWaitingProc(ByteBuffer data)
    {
        // This reports completion set by hdlcWaitingTerminate when the last segment arrived.
        return _communicationDone;
    }

    #region Resource strings
    static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(HdlcCommunicator1));

    static string rsHdlcLayer { get { return rm.GetString("HdlcLayer"); } }
    static string rsDlms { get { return rm.GetString("Dlms"); } }
    static string rsHdlcInfo { get { return rm.GetString("HdlcInfo"); } }

    static string rsSending { get { return rm.GetString("Sending"); } }
    static string rsReceived { get { return rm.GetString("Received"); } }
    static string rsConnectionRefused { get { return rm.GetString("ConnectionRefused"); } }
    static string rsUnexpectedFrame { get { return rm.GetString("UnexpectedFrame"); } }
    static string rsWrongSequenceNumber { get { return rm.GetString("WrongSequenceNumber"); } }
    static string rsInvalidFrame { get { return rm.GetString("InvalidFrame"); } }
    static string rsInvalidCheckSum { get { return rm.GetString("InvalidCheckSum"); } }
    #endregion
}
