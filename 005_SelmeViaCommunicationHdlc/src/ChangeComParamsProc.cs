using System.Threading;

namespace SelmeVia.Communication.Hdlc;

/// <summary>
/// Method to change the communication parameters.
/// </summary>
/// <param name="baud">New baudrate to be applied (null if there is no change).</param>
/// <param name="parity">New parity to be applied (null if there is no change).</param>
/// <param name="dataBitsCount">New data bits count to be applied (null if there is no change).</param>
/// <param name="stopBits">New stop bits to be applied (null if there is no change).</param>
/// <param name="cancelToken">Operation cancel token.</param>
public delegate void ChangeComParamsProc(int? baud, string? parity, int? dataBitsCount, string? stopBits, CancellationToken cancelToken);
