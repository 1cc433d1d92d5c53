/*
 * Turns a decoded generic array into a list of DlmsTypeObjectDefinition items, converting each
 * element through that type's structure constructor, and exposes them through a typed indexer.
 */
using SelmeVia.Protocols.DLMS;
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeObjectDefinitionList : DlmsTypeArray
    {
        public DlmsTypeObjectDefinitionList()
        { }

        /// <summary>
        /// The result has the same length and order as source. A null element passes the type check
        /// here but then reaches the element constructor, which throws its own Source-is-null
        /// exception.
        /// </summary>
        public DlmsTypeObjectDefinitionList(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectDefinitionList: Source is null.");

            values = new DlmsType[source.Count];
            for (int x = 0; x < source.Count; x++)
            {
                if (source[x] != null && !(source[x] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectDefinitionList: Invalid type of item in Source.");
                values[x] = new DlmsTypeObjectDefinition((DlmsTypeStructure)source[x]);
            }
        }

        /// <summary>
        /// The cast holds for lists built by the converting constructor, since every slot there is
        /// filled with a DlmsTypeObjectDefinition.
        /// </summary>
        public DlmsTypeObjectDefinition this[Int32 index]
        {
            get
            {
                return ((DlmsTypeObjectDefinition)ValueAsArray[index]);
            }
        }
    }
}
