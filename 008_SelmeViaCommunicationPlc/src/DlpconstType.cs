namespace SelmeVia.Communication.Plc
{
    // Data link protocol structures
    #region DATA QUE structures and types

    //---------------------------------------------
    //   DataRequestPayload
    //   DataRequestPayload is same as DataRequest but in
    //   Payload structure only user data are stored
    //   adress from higher layer
    //   DataRequest structure variable length
    //---------------------------------------------

    public struct DataRequestPayload
    {
        public byte dsap;
        public byte lsap;      // destination LSAP (Layers client)

        /// <summary>
        /// Taken from the big-endian bytes 2..3 of the request header.
        /// </summary>
        public ushort dadr;        // destination EM adress

        /// <summary>
        /// At most 1024, as checked when the header is unwrapped.
        /// </summary>
        public ushort length;      // length of data
        /// <summary>
        /// The caller copies length bytes into this array, so it must be allocated with at least
        /// 1024 bytes.
        /// </summary>
        public byte[] data;                         // constant length == longest frame
        public byte con_class;      // contention class - data confirm classifier

    }

    public struct DataIndicationPayload
    {
        public byte dsap;
        public byte lsap;        // destination LSAP

        public ushort dadr;
        public ushort sadr;
        public ushort length;
        public byte[] data; //fixed size - not need to create=> effectivity and contention handling
        public byte con_class;  // contention class
    }

    public struct DataReq
    {
        public DataRequestPayload Payload;

        public ushort Adr; //adr for comparison // address of destination EM
        /// <summary>
        /// DateTime.Now ticks at insert, send or lock. Zero when the slot is free.
        /// </summary>
        public long TimeStamp; //state TimeStamp
        /// <summary>
        /// In 100 ns ticks, compared against the time since TimeStamp. It applies to inserted and
        /// occupied slots only.
        /// </summary>
        public ulong Timeout;    //! intrinsic timeout of que slot

        public byte ReceivedPid; //PID is stored with que element to handle asynchronous event - when indication event is there EM can already deauth so error is returned instead of requested data
        /// <summary>
        /// 65535 means the slot is free.
        /// </summary>
        public ushort Session; //session for comparison //session identifier

        // optional values (for speed up)  - after processing decrease opt. to mandatory and discard opt. values
        public QueStatus Status;   // state of que slot

    }

    #endregion
}
