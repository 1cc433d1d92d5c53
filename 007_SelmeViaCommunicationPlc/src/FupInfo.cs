namespace SelmeVia.Communication.Plc
{
    // Structure FupInfo
    public class FupInfo
    {
        /// <summary>
        /// Both fields are plain public fields with no validation applied here.
        /// </summary>
        public ulong Eui48; // MAC adresa
        public ushort PageSize; // Velikost stranky pro upgrade FW
        public string FileName;
    }
}
