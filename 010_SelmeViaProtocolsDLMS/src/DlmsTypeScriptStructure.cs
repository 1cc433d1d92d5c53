/*
 * Wraps a two-item DLMS structure as a script: a long-unsigned identifier, then its actions, which
 * are rebuilt as an action specification array.
 */
namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Two-element structure: a script identifier and the list of actions the script runs.
    /// </summary>
    public class DlmsTypeScriptStructure : DlmsTypeStructure
    {
        public DlmsTypeScriptStructure()
        {
            values = new DlmsType[2];
        }

        /// <summary>
        /// Chains to the parameterless constructor so both slots exist before they are set.
        /// </summary>
        public DlmsTypeScriptStructure(DlmsTypeStructure source):this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeScriptStructure)}: Source is null.");

            // The count is checked before any index is read, so a shorter source throws here
            // rather than failing when source[1] is read.
            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeScriptStructure)}: Invalid count in items in Source, expecting 2.");

            if (source[0] != null && !(source[0] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeScriptStructure)}: Invalid type of script_identifier in Source.");

            values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeArray))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeScriptStructure)}: Invalid type of actions in Source.");

            // The generic array is wrapped as an action specification array rather than stored as
            // it is, so readers of this slot get the typed actions.
            values[1] = new DlmsTypeActionSpecificationArray((DlmsTypeArray)source[1]);
        }
    }
}
