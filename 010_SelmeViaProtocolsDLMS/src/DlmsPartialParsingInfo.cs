/*
 * Forwards parsed items to a callback while skipping those already delivered, so re-parsing a
 * growing buffer from its start reports each item once. BeginParseData resets the position but
 * keeps the delivered count: after a pass that delivered 3 items, the next pass calls back only
 * from the fourth item on. Other exceptions from the callback are rethrown as DlmsException with
 * the same message.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsPartialParsingInfo
    {
        private DlmsDataParsed onDataParsed;

        private int currentItemIndex;
        private int itemsParsed;

        public DlmsPartialParsingInfo(DlmsDataParsed onDataParsed)
        {
            if (onDataParsed == null)
                throw new DlmsException(DlmsExceptionKind.None, "DlmsPartialParsingInfo: OnDataParsed is null.");

            this.onDataParsed = onDataParsed;
        }

        public void BeginParseData()
        {
            currentItemIndex = 0;
        }

        public void NextDataParsed(DlmsType data)
        {
            try
            {
                if (currentItemIndex == itemsParsed)
                {
                    onDataParsed(data);
                    itemsParsed++;
                }
                currentItemIndex++;
            }
            catch (DlmsException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new DlmsException(exc.Message);
            }
        }
    }
}
