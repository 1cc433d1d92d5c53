using System.Threading;

namespace SelmeVia.Communication.Hdlc;

/// <summary>
/// Method to change the baudrate.
/// </summary>
/// <param name="baud">New baudrate to be applied.</param>
/// <param name="cancelToken">Operation cancel token.</param>
/// <returns>True if the baudrate is applied, otherwise false.</returns>
public delegate bool ChangeBaudrateProc(int baud, CancellationToken cancelToken);
