/*
 * Bundles one meter's connection data and PRIME MAC data; the constructor creates both, so neither
 * starts null.
 */
namespace SelmeVia.Communication.Plc
{
    public class MeterParams
    {
        public ConnectionParams Connection;
        public PrimeMac PrimeParams;

        public MeterParams()
        {
            Connection = new ConnectionParams();
            PrimeParams = new PrimeMac();
        }
    }
}
