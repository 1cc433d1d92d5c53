namespace SelmeVia.Communication.Hdlc;

/// <summary>
/// Method is informed when a next information is received.
/// </summary>
/// <param name="data">Received payload.</param>
public delegate void HdlcNextInformationAdded(ByteBuffer data);
