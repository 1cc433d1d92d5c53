/*
 * Holds a stop flag and five data request slots. The constructor resets each slot to the same
 * starting values and gives each one its own 1024-byte payload buffer.
 */
namespace SelmeVia.Communication.Plc
{
    public class ActionRequests
    {
        public bool StopRequested;
        public DataReq[] DataRequests = new DataReq[5];

        public ActionRequests()
        {
            for (byte i = 0; i < 5; i++)
            {
                DataRequests[i].Adr = 0;
                DataRequests[i].ReceivedPid = 255;
                DataRequests[i].Session = 0xffff;
                DataRequests[i].TimeStamp = 0;
                DataRequests[i].Timeout = 60000000 * 10;
                DataRequests[i].Status = QueStatus.ST_READY;
                DataRequests[i].Payload.data = new byte[1024];
            }
        }
    }
}
