/*
 * Typed array of scripts: the source constructor turns each structure item into a script, whose
 * own constructor checks the identifier and actions, and the indexer returns the scripts cast.
 * CS1591 documentation warnings are turned off for the rest of the file.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Array in which every item is converted to a script on construction.
    /// </summary>
    public class DlmsTypeScriptsArray : DlmsTypeArray
    {
        public DlmsTypeScriptsArray() { }

        public DlmsTypeScriptsArray(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                $"{GetType().Name}: Source is null.");

            // Sized to the source, so an empty source gives an empty scripts array.
            values = new DlmsType[source.Count];
            for (int ak = 0; ak < source.Count; ak++)
            {
                // Only structures are accepted, and any other item type throws before conversion.
                // The script constructor then throws for a structure with the wrong count or item
                // types.
                if (source[ak] != null && !(source[ak] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        $"{GetType().Name}: Invalid type of item in Source.");

                values[ak] = new DlmsTypeScriptStructure((DlmsTypeStructure)source[ak]);
            }
        }

        public DlmsTypeScriptStructure this[int index]
        {
            get { return (DlmsTypeScriptStructure)ValueAsArray[index]; }
        }
    }
}
