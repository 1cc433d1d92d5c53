namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Array or compact array of structures.
    /// </summary>
    public class DlmsTypeStructureList : DlmsTypeComplex
    {
        /// <summary>
        /// The default name is used only by the parameterless constructor. The source constructor
        /// replaces it with the source's own type name.
        /// </summary>
        private string typeName = "structure-list";

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeStructureList"/> class.
        /// Creates the instance.
        /// </summary>
        public DlmsTypeStructureList()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeStructureList"/> class.
        /// Creates instance from compact array.
        /// </summary>
        /// <param name="source">Compact array.</param>
        /// <exception cref="DlmsException">Invalid data format.</exception>
        public DlmsTypeStructureList(DlmsTypeComplex source)
        {
            if (source == null)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeStructureList: Source is null.");
            }

            // Both a plain array and a compact array are accepted, so the list can stand for
            // either encoding.
            if (!(source is DlmsTypeArray) && !(source is DlmsTypeCompactArray))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeStructureList: Invalid type of Source.");
            }

            // The source's type name is copied, so TypeName shows which encoding the list came
            // from.
            this.typeName = source.TypeName;
            this.values = new DlmsType[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                if (source[i] != null && !(source[i] is DlmsTypeStructure))
                {
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeStructureList: Invalid type of item in Source.");
                }

                // Structures are stored by reference and are not wrapped in a typed class, so any
                // field layout is allowed.
                this.values[i] = source[i];
            }
        }

        /// <summary>
        /// Gets type name.
        /// </summary>
        public override string TypeName
        {
            get
            {
                return this.typeName;
            }
        }

        /// <summary>
        /// Gets specifed structure.
        /// </summary>
        /// <param name="index">Required index.</param>
        /// <returns>Structure.</returns>
        public DlmsTypeStructure this[int index]
        {
            get
            {
                // A null item returns null. Items are always structures or null.
                return (DlmsTypeStructure)this.ValueAsArray[index];
            }
        }
    }
}
