using System;
using System.Collections.Specialized;


namespace SelmeVia.Communication;

/// <summary>
/// Information about a communicator and its parameters
/// </summary>
public class CommunicatorInfo
{
    /// <summary>
    /// Type of the communicator that was used in the process
    /// </summary>
    public Type CommunicatorType { get; }

    /// <summary>
    /// Name of the communicator instance that was created for the process
    /// </summary>
    public string CommunicatorName { get; }

    /// <summary>
    /// Parameters that were used to create the communicator
    /// </summary>
    public NameValueCollection? UsedParameters { get; }

    /// <summary>
    /// Information about the inner communicator that was used by this communicator
    /// </summary>
    public CommunicatorInfo? InnerCommunicatorInfo { get; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="communicator">Communicator to get information from</param>
    /// <exception cref="ArgumentNullException">The provided communicator was null</exception>
    public CommunicatorInfo(Communicator communicator)
    {
        if (communicator == null) throw new ArgumentNullException(nameof(communicator));
        
        // Stores the runtime type, so a derived communicator is recorded as itself rather than as
        // the base type.
        CommunicatorType = communicator.GetType();
        CommunicatorName = communicator.Name;

        if (communicator.ConnectionParams != null)
        {
            UsedParameters = new NameValueCollection();

            // Copies entry by entry so later changes to the communicator's parameters do not alter
            // this record. The indexer joins several values for one key with commas, so each key
            // ends up with a single combined value.
            foreach (var key in communicator.ConnectionParams.AllKeys)
                UsedParameters.Add(key, communicator.ConnectionParams[key]);
        }

        // Recurses once per layer, so a chain of wrapped communicators becomes a chain of infos.
        // It stops at the first layer with no inner communicator.
        if (communicator is SecondLayerCommunicator { HasInnerCommunicator: true } bc)
            InnerCommunicatorInfo = new CommunicatorInfo(bc.InnerCommunicator);
    }
}
