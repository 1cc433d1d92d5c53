namespace SelmeVia.Communication.Hdlc;

/// <summary>
/// Defines operations that can be handled by <see cref="HdlcEntity"/> instance
/// </summary>
public enum HdlcOperation
{
    /// <summary>
    /// SetNormalResponseModeCommand operation
    /// </summary>
    SetNormalResponseMode,
    
    /// <summary>
    /// Disconnect operation
    /// </summary>
    Disconnect,
    
    /// <summary>
    /// Confirmed data transfer operation
    /// </summary>
    ConfirmedDataTransfer,
    
    /// <summary>
    /// Test operation
    /// </summary>
    Test,
    
    /// <summary>
    /// Broadcast data transfer operation
    /// </summary>
    BroadcastDataTransfer
}
