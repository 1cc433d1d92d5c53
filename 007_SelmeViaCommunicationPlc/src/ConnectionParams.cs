/*
 * Holds a meter's 432 address and identifier as plain public fields.
 */
using System;

namespace SelmeVia.Communication.Plc
{
    public class ConnectionParams
    {
        public ushort Address432;
        public String MeterID;
    }
}
