namespace SelmeVia.Communication.Plc
{
    // Structure FupStatus
    public class FupStatus
    {
        /// <summary>
        /// Snapshot of one firmware upgrade; PageSentCount against PageCount gives progress, e.g.
        /// 30 of 120 pages sent is 25 percent.
        /// </summary>
        public ulong Eui48; // MAC adresa
        public ushort PageSize; // Velikost stranky
        public uint Crc; // CRC za aktualni obraz 
        public uint ImageSize; // Velikost aktualniho nahravaneho obrazu
        public uint PageCount; // Celkovy pocet stran
        public uint PageSentCount; // Pocet jiz odeslanych stran 
        public string FileName; // Nazev aktualniho souboru FW
        public string CommunicationState;
        public string UpgradeState;
    }
}
