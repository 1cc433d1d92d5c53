/*
 * Wraps a generic DLMS structure as the nine LTE network parameters. It checks the item count and
 * each item's type against a fixed table before taking the items. The parameterless constructor
 * leaves all nine slots null.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// LTE network parameters: T3402, T3412, T3412ext2, T3324, TeDRX, TPTW, qRxlevMin,
    /// qRxlevMinCE and qRxlevMinCE1, in that order.
    /// </summary>
    public class DlmsTypeLTENetworkParameters : DlmsTypeStructure
    {
        /// <summary>
        /// Expected type at each position, in the summary's order. Its length of 9 sets both the
        /// number of slots and the count a source must have.
        /// </summary>
        private static readonly Type[] ITEM_TYPES = {
            typeof(DlmsTypeLongUnsigned), typeof(DlmsTypeLongUnsigned), typeof(DlmsTypeDoubleLongUnsigned),
            typeof(DlmsTypeLongUnsigned), typeof(DlmsTypeDoubleLongUnsigned), typeof(DlmsTypeLongUnsigned),
            typeof(DlmsTypeInteger), typeof(DlmsTypeInteger), typeof(DlmsTypeInteger) };

        public DlmsTypeLTENetworkParameters()
        {
            values = new DlmsType[ITEM_TYPES.Length];
        }

        /// <summary>
        /// Chains to the parameterless constructor so the nine-slot array exists before the loop
        /// fills it.
        /// </summary>
        public DlmsTypeLTENetworkParameters(DlmsTypeStructure source)
            : this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeLTENetworkParameters)}: Source is null.");

            if (source.Count != ITEM_TYPES.Length)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeLTENetworkParameters)}: Invalid count in items in Source, expecting {ITEM_TYPES.Length}.");

            for (int i = 0; i < ITEM_TYPES.Length; i++)
            {
                // IsInstanceOfType also accepts subclasses of the listed type, and a null item is
                // not checked and stays null. For example, a DlmsTypeLongUnsigned at position 2,
                // where a DlmsTypeDoubleLongUnsigned is due, throws with item 2 in the message.
                if (source[i] != null && !ITEM_TYPES[i].IsInstanceOfType(source[i]))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeLTENetworkParameters)}: Invalid type of item {i} in Source.");
                values[i] = source[i];
            }
        }
    }
}
