/*
 * Parses a two-item DLMS structure holding two ring counts into typed slots, one count for inside
 * a window and one for outside it. The constructor checks that there are exactly two items, each
 * an unsigned value or null. ValueAsString joins both items with a comma once neither is null.
 */
using System.Linq;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeAutoAnswerNumberOfRings : DlmsTypeStructure
    {
        const int NUM_ITEMS = 2;

        public DlmsTypeAutoAnswerNumberOfRings()
        {
            values = new DlmsTypeSimple[NUM_ITEMS];
        }
        public DlmsTypeAutoAnswerNumberOfRings(DlmsTypeStructure source)
            : this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAutoAnswerNumberOfRings)}: Source is null.");
            if (source.Count != NUM_ITEMS)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAutoAnswerNumberOfRings)}: Invalid count in items in Source, expecting {NUM_ITEMS}.");

            // Null items pass the type check and are stored, which leaves the matching property
            // null and makes ValueAsString use the base text.
            if (source[0] != null && !(source[0] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAutoAnswerNumberOfRings)}: Invalid type of RingsInWindow in Source.");
            values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAutoAnswerNumberOfRings)}: Invalid type of RingsOutOfWindow in Source.");
            values[1] = source[1];
        }

        public override string ValueAsString
        {
            get
            {
                if (values.Any(x => x == null))
                    return base.ValueAsString;

                // For example, counts of 3 and 5 give their two strings separated by a comma with
                // no space.
                return string.Join(',', values.Select(x => x.ValueAsString));
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned RingsInWindow
        {
            // A direct cast, so a slot holding another type throws InvalidCastException here
            // rather than reading as null.
            get { return (DlmsTypeUnsigned)values[0]; }
            set { values[0] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned RingsOutOfWindow
        {
            get { return (DlmsTypeUnsigned)values[1]; }
            set { values[1] = value; }
        }
    }
}
