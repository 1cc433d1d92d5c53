/*
 * Wraps a generic DLMS structure as the four LTE quality-of-service values. It checks the count
 * and the type at each position against a fixed table. The parameterless constructor leaves four
 * null slots.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// LTE quality of service: signal quality, signal level, signal to noise ratio and coverage
    /// enhancement, in that order.
    /// </summary>
    public class DlmsTypeLTEQualityOfService : DlmsTypeStructure
    {
        /// <summary>
        /// Three signed integers, then one enum. The table's length sets both the slot count and
        /// the count a source must have.
        /// </summary>
        private static readonly Type[] ITEM_TYPES = {
            typeof(DlmsTypeInteger), typeof(DlmsTypeInteger), typeof(DlmsTypeInteger), typeof(DlmsTypeEnum) };

        public DlmsTypeLTEQualityOfService()
        {
            values = new DlmsType[ITEM_TYPES.Length];
        }

        public DlmsTypeLTEQualityOfService(DlmsTypeStructure source)
            : this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeLTEQualityOfService)}: Source is null.");

            // A source of 3 or 5 items is rejected here, before any item is taken.
            if (source.Count != ITEM_TYPES.Length)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeLTEQualityOfService)}: Invalid count in items in Source, expecting {ITEM_TYPES.Length}.");

            for (int i = 0; i < ITEM_TYPES.Length; i++)
            {
                // Null items pass unchecked. A non-null item must be of the type at its position,
                // or derive from it.
                if (source[i] != null && !ITEM_TYPES[i].IsInstanceOfType(source[i]))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeLTEQualityOfService)}: Invalid type of item {i} in Source.");
                values[i] = source[i];
            }
        }
    }
}
