namespace SelmeVia.Protocols.Flag1
{
    /// <summary>
    /// Defines which Mode Control is followed by the managed device after the client sends the set options command frame.
    /// </summary>
    public enum EModeIdentification
    {
        /// <summary>
        /// No support for command interface.
        /// </summary>
        None,
        /// <summary>
        /// HDLC Binary Mode.
        /// </summary>
        HDLCBinaryMode = 2
    }
}
