using System;

namespace SelmeVia.Communication.Plc
{
    /// <summary>
    /// A value of 0xFFFF or 0xFF in every field means the field is not yet known. Only SerNum[0] is
    /// cleared, which marks the serial number as empty.
    /// </summary>
    public class PrimeNode
    {
        public ushort LNID = 65535;   //OxFFFF; 
        public ushort SID = 65535;     //0xFFFF; 
        public ushort LSID = 65535;    //0xFFFF;
        public byte Level = 255;        //0xFF;
        public UInt64 Eui48 = UInt64.MaxValue; //0xFFFFFFFFFFFF;
        public byte[] SerNum = new byte[17];
        public UInt16 cl432Adr = 65535; //  0xffff;
        public UInt16 serNrLen = 255;   // 0xff;
        public long Timestamp = 0;

        public PrimeNode()
        {
            Eui48 = UInt64.MaxValue; //0xFFFFFFFFFFFF;
            cl432Adr = 65535; //  0xffff;
            Level = 255;        //0xFF;
            LNID = 65535;   //OxFFFF;
            serNrLen = 255;   // 0xff;
            SID = 65535;     //0xFFFF;
            LSID = 65535;    //0xFFFF;
            SerNum[0] = 0;
            Timestamp = 0;
        }
    }

    /// <summary>
    /// FSM takes the file name of an upgrade event, up to 42 bytes; COMM is 21 bytes. The first
    /// byte is set to 0 so each one starts out empty.
    /// </summary>
    public class PrimeFupEvent
    {
        public uint cnt = 0;
        public byte[] FSM = new byte[42];
        public byte[] COMM = new byte[21];
        public ulong eui48 = 0;

        public PrimeFupEvent()
        {
            cnt = 0;
            FSM[0] = 0;
            COMM[0] = 0;
            eui48 = 0;
        }
    }
}
