/*
 * Parses a two-item DLMS structure of a caller id and a call type into typed fields. Both items
 * are read through ParseSourceItem. The call type is then replaced by a
 * DlmsTypeAllowedCallerCallType carrying the same enum value.
 */
using System.Linq;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeAutoAnswerAllowedCaller : DlmsTypeStructure
    {
        const int NUM_ITEMS = 2;

        public DlmsTypeAutoAnswerAllowedCaller()
        {
            values = new DlmsTypeSimple[NUM_ITEMS];
        }
        public DlmsTypeAutoAnswerAllowedCaller(DlmsTypeStructure source)
            : this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAutoAnswerAllowedCaller)}: Source is null.");
            // Any count other than exactly two throws, so extra items are not tolerated here.
            if (source.Count != NUM_ITEMS)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAutoAnswerAllowedCaller)}: Invalid count in items in Source, expecting {NUM_ITEMS}.");

            ParseSourceItem<DlmsTypeOctetString>(source, 0, nameof(CallerId), nameof(DlmsTypeAutoAnswerAllowedCaller));
            ParseSourceItem<DlmsTypeEnum>(source, 1, nameof(CallType), nameof(DlmsTypeAutoAnswerAllowedCaller));
            // Reads values[1] back as a DlmsTypeEnum, so it relies on the call above having stored
            // the item at index 1.
            values[1] = new DlmsTypeAllowedCallerCallType(((DlmsTypeEnum)values[1]).Value);
        }

        public override string ValueAsString
        {
            get
            {
                if (values.Any(x => x == null))
                    return base.ValueAsString;

                // With both items present the text is their own strings joined by a single comma,
                // caller id first.
                return string.Join(',', values.Select(x => x.ValueAsString));
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString CallerId
        {
            // These getters use as, so an item of another type reads as null instead of throwing.
            get { return values[0] as DlmsTypeOctetString; }
            set { values[0] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeAllowedCallerCallType CallType
        {
            get { return values[1] as DlmsTypeAllowedCallerCallType; }
            set { values[1] = value; }
        }
    }
}
