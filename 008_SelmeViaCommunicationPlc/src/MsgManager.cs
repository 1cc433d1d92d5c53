/*
 * Provides big-endian conversion between integers and byte buffers, builds 4-byte message and TLV
 * headers, searches a buffer for a TLV of a given type, and sends and receives on sockets with
 * timeouts. Receive is the core reader: PollMsg uses it to read a 4-byte header and then the body
 * into the same buffer at offset 4, and FlushLongBuf uses it to discard bodies too large to keep.
 * Send, Receive and PollMsg return byte counts on success or negative codes: -1 for a null
 * argument, -2 for a timeout, -3 for another socket error and -4 for a disposed socket. Receive
 * also returns -666 when it hits its iteration cap, and PollMsg returns -4 for an oversized body.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace SelmeVia.Communication.Plc
{
    internal static class MsgManager
    {
        /// <summary>
        /// Reads four bytes at offset as a big-endian unsigned value, so bytes 01 02 03 04 give
        /// 0x01020304; offset + 3 must lie inside buff.
        /// </summary>
        public static uint Ntohl(ushort offset, byte[] buff)
        {
            uint loc;
            uint locl;

            loc = buff[offset];
            loc = loc << 24 & 0xff000000;
            locl = loc;

            loc = buff[offset + 1];
            loc = loc << 16 & 0x00ff0000;
            locl = locl | loc;

            loc = buff[offset + 2];
            loc = loc << 8 & 0x0000ff00;
            locl = locl | loc;

            locl = locl | buff[offset + 3];
            return locl;
        }
        /// <summary>
        /// Reads two bytes as big-endian, so 0x12 then 0x34 give 0x1234.
        /// </summary>
        public static ushort Ntohs(ushort offset, byte[] buff)
        {
            ushort loc;
            loc = buff[offset];
            loc = (ushort)(loc << 8 | buff[offset + 1]);
            return loc;

        }

        /// <summary>
        /// Writes val most significant byte first and returns the count written, so callers can
        /// advance their offset.
        /// </summary>
        public static byte Htons(ushort offset, ushort val, byte[] buf)
        {
            buf[offset] = (byte)(val >> 8 & 0xff);
            buf[offset + 1] = (byte)(val & 0xff);

            return 2;

        }
        public static byte Htonl(ushort offset, uint val, byte[] buf)
        {

            buf[offset] = (byte)(val >> 24 & 0xff);
            buf[offset + 1] = (byte)(val >> 16 & 0xff);
            buf[offset + 2] = (byte)(val >> 8 & 0xff);
            buf[offset + 3] = (byte)(val & 0xff);

            return 4;

        }

        /// <summary>
        /// Writes all eight bytes of val most significant first and returns 8.
        /// </summary>
        public static byte Htonlong(ushort offset, ulong val, byte[] buf)
        {

            buf[offset] = (byte)(val >> 56 & 0xff);
            buf[offset + 1] = (byte)(val >> 48 & 0xff);
            buf[offset + 2] = (byte)(val >> 40 & 0xff);
            buf[offset + 3] = (byte)(val >> 32 & 0xff);
            buf[offset + 4] = (byte)(val >> 24 & 0xff);
            buf[offset + 5] = (byte)(val >> 16 & 0xff);
            buf[offset + 6] = (byte)(val >> 8 & 0xff);
            buf[offset + 7] = (byte)(val & 0xff);

            return 8;

        }

        /// <summary>
        /// Reads the 2-byte type and 2-byte length of the TLV header at index. Returns the length
        /// when the type matches and the negated length otherwise, so a zero length gives 0 either
        /// way and the sign cannot tell the two cases apart.
        /// </summary>
        static public int checkTlvType(byte[] buff_p, ushort index, int tlvType)
        {

            ushort type;
            ushort length;
            type = buff_p[index];
            length = buff_p[index + 2];

            type = (ushort)(type << 8 | buff_p[index + 1]);
            length = (ushort)(length << 8 | buff_p[index + 3]);

            if (type == tlvType)
                return length;

            return -length;
        }

        /// <summary>
        /// Always writes at the start of buf: the type byte, a flags byte with its top two bits set
        /// (0xC0), then Len big-endian. Returns the header size.
        /// </summary>
        static public byte BuildHdr(byte Type, ushort Len, byte[] buf)
        {
            buf[0] = Type;
            byte flags;
            flags = (byte)(0x80);
            flags |= (0x40);
            buf[1] = flags;

            buf[2] = (byte)(Len >> 8 & 0xff);
            buf[3] = (byte)(Len & 0xff);

            return 4;

        }



        /// <summary>
        /// The len passed in counts the 4-byte header, so the stored length is len - 4; len 10
        /// stores 6. When len is below 4, nothing is written and 0 is returned.
        /// </summary>
        static public ushort BuildTlvHdr(ushort offset, ushort type, ushort len, byte[] buf)
        {
            if (len < 4)
            {
                return 0;
            }

            len -= 4;
            buf[offset] = (byte)(type >> 8 & 0xff);
            buf[offset + 1] = (byte)(type & 0xff);

            buf[offset + 2] = (byte)(len >> 8 & 0xff);
            buf[offset + 2 + 1] = (byte)(len & 0xff);
            return 4;// 4 TLV header

        }

        /// <summary>
        /// Walks TLVs from index, stepping over each non-matching one by 4 plus its length. On a
        /// match whose value fits in both buffLen and buf, it sets tlvValLen and tlvValIndex to the
        /// value and returns 1. Otherwise it returns 0 and leaves tlvValIndex unchanged.
        /// </summary>
        static public int GetTlv(ushort index, byte[] buf, int buffLen, int tlvType, ref ushort tlvValLen, ref ushort tlvValIndex)
        {
            tlvValLen = 0;
            if (buf == null)
            {
                return(0);
            }
            if (buffLen == 0)
            {
                return(0);
            }


            int m;   
            while (buffLen >= 4 && index + 4 <= buf.Length)
            {

                // Each TLV examined costs at least 1 ms.
                Thread.Sleep(1);

                // A negative m means another type. A zero m is ambiguous, so the type is compared
                // directly.
                if ((m = checkTlvType(buf, index, tlvType)) < 0 || (m == 0 && Ntohs(index, buf) != tlvType))
                {
                    // next tlv format
                    int next = index + 4 - m;
                    // Stops rather than let the ushort index wrap around.
                    if (next > ushort.MaxValue)
                    {
                        return (0);
                    }
                    index = (ushort)next;
                    buffLen -= 4 - m;
                }
                else
                {
                    //m = TLV length :)
                    if (m > buffLen - 4 || index + 4 + m > buf.Length)
                    {
                        return (0);
                    }
                    tlvValLen = (ushort)m;
                    tlvValIndex = (ushort)(index + 4);
                    return 1;
                }
            }
            return (0);
        }

        /// <summary>
        /// Switches to non-blocking and sends zero bytes. Success, or native error 10035, counts as
        /// usable. The finally block restores the caller's blocking mode on every path.
        /// </summary>
        public static bool CheckSocket(Socket Sok)
        {
            var bl = Sok.Blocking;
            try
            {
                Sok.Blocking = false;
                Sok.Send(new byte[1], 0, SocketFlags.None);
                return (true);
            }
            catch (SocketException e)
            {
                if (e.NativeErrorCode.Equals((int)10035))
                    return (true);

                return (false);
            }
            finally
            {
                Sok.Blocking = bl;
            }
        }
        public static int Send(int MsTim, int len, byte[] buf, Socket Sok)
        {
            int res = 0;
            // A timeout of 0 means 1000 ms.
            if (MsTim == 0)
            {
                MsTim = 1000;
            }

            try
            {
                Sok.SendTimeout = MsTim;
                res = Sok.Send(buf, len, SocketFlags.None);
            }
            catch (System.ArgumentNullException)
            {
                res = -1;
            }
            catch (SocketException SE)
            {
                switch (SE.SocketErrorCode)
                {
                    case SocketError.TimedOut:
                        res = -2;
                        break;

                    default:
                        res = -3;
                        break;
                }

            }
            catch (ObjectDisposedException)//Sck closed
            {
                res = -4;
            }

            return res;

        }
        /// <summary>
        /// Reads until len bytes have been stored into pokus starting at offset. ReceiveTimeout
        /// bounds each single call, while interTim counts loop passes, each of which sleeps 1 ms,
        /// and caps them at MsTim + 100.
        /// </summary>
        public static int Receive(int MsTim, int offset, int len, byte[] pokus, Socket Sok)
        {
            int interTim = 0;
            int total = 0;
            int res;

            if (MsTim == 0) { MsTim = 1000; }

            Sok.ReceiveTimeout = MsTim;
            Sok.Blocking = true;
            
            while (total < len && interTim < (MsTim + 100))
            {
                Thread.Sleep(1);
                interTim++;
                try
                {
                    res = Sok.Receive(pokus, offset, len - total, SocketFlags.None);

                    // A zero-byte read adds nothing, and the loop keeps going until the byte count
                    // or the pass cap is reached.
                    if (res != 0)
                    {
                        total += res;
                        offset += res;
                    }
                }
                catch (ArgumentNullException)
                {
                    total = -1;
                    return -1;
                }
                catch (SocketException e)
                {
                    switch (e.SocketErrorCode)
                    {
                        case SocketError.TimedOut:
                            return -2;
                           
                        case SocketError.WouldBlock:
                            return -2;

                        default:
                            Console.WriteLine("Socket rec exception: {0},error code: {1}, Sck error code: {2}", e.ToString(), e.ErrorCode.ToString(), e.SocketErrorCode.ToString());
                            return -3;
                    }
                }
                catch (ObjectDisposedException)
                {
                    return -4;
                }
            }

            // Any run that reaches the pass cap reports -666 instead of a count.
            if (interTim >= (MsTim+100))
            {
                return (-666);
            }

            return total;
        }

        /// <summary>
        /// Discards len bytes in chunks of up to 100 into a scratch buffer. For 250 bytes it reads
        /// 100, then 100, then 50 after the loop. A non-positive read sets the remainder to 0, so
        /// the tail read is skipped.
        /// </summary>
        public static void FlushLongBuf(int len, Socket Sok)
        {
            int totalToGo = 0;
            int resRec;
            byte[] flusbuf = new byte[100];

            totalToGo = len;

            while (totalToGo > 100)
            {
                Thread.Sleep(1);
                if ((resRec = Receive(0, 0, 100, flusbuf, Sok)) > 0)
                {
                    totalToGo -= resRec;
                }
                else
                    totalToGo = 0;
            }
            if (totalToGo > 0)
            {
                Receive(0, 0, totalToGo, flusbuf, Sok);
            }
        }

        /// <summary>
        /// Reads the header with the caller's timeout and the body with a fixed 200 ms. Returns the
        /// body read result, 4 for an empty body, or the header read's error code.
        /// </summary>
        static public int PollMsg(ushort timeout, byte[] buf, ref ProcessedHeader Hdr, Socket Sck, ushort MaxLen)
        {

            int ress = 1;

            ress = Receive(timeout, 0, 4, buf, Sck);
            if (ress == 4)
            {
                Hdr.Len = buf[2];
                Hdr.Len = (ushort)(Hdr.Len << 8 | buf[3]);
                Hdr.Type = buf[0];
                Hdr.flags = buf[1];

                if (Hdr.Len > 0)
                {
                    // The body must fit MaxLen and the space after the 4-byte header. Otherwise it
                    // is drained from the socket so the next header read starts at a message
                    // boundary.
                    if (Hdr.Len > MaxLen || Hdr.Len > buf.Length - 4)
                    {
                        FlushLongBuf(Hdr.Len, Sck);
                        ress = -4;
                    }

                    else
                        ress = Receive(200, 4, Hdr.Len, buf, Sck);
                }

            }

            return (ress);
        }

    }
}
