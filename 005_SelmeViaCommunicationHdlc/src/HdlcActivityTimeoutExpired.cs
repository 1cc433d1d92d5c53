namespace SelmeVia.Communication.Hdlc;

/// <summary>
/// Method called when Hdlc entity detect activity timeout expires.
/// </summary>
public delegate void HdlcActivityTimeoutExpired();
