/*
 * Holds a list of PLC network nodes, each found by its MAC, by its LNID+SID pair and, once a meter
 * has registered, by a 4-32 address and serial number. Node events come in through Update,
 * DeregProcess, PromotedProcess, DemotedProcess, Reg432Process and Dereg432Process, which edit
 * entries in place. When a meter registers, the uplink interface gets MeterConnected. When a meter
 * goes away, the parent first drops the queued data requests for its address, and then
 * MeterDisconnected is sent. Topology is followed by matching a child's SID to its parent's LSID,
 * so deregistering or demoting a node orphans everything below it. Every changing method and both
 * address/serial queries lock the list itself; the lookup helpers take no lock, and within this
 * class they are called only while that lock is held.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelmeVia.Communication.Plc
{
    public class TableManager
    {
        /// <summary>
        /// The list doubles as the lock object for every locking method here. Entries are PrimeNode
        /// references changed in place, so a node returned by a lookup reflects later updates.
        /// </summary>
        public List<PrimeNode> NodeTable;
        /// <summary>
        /// Receives the log lines and the MeterConnected and MeterDisconnected notices.
        /// </summary>
        IPlcHeadEnd UplinkInterface;

        /// <summary>
        /// Used only to drop the queued data requests for a 4-32 address before that address's
        /// disconnect notice goes out.
        /// </summary>
        PlcManagerPrimeTi parent;

        public TableManager(IPlcHeadEnd Interface, PlcManagerPrimeTi parent)
        {
            NodeTable = new List<PrimeNode>();
            UplinkInterface = Interface;
            this.parent = parent;
        }

        /// <summary>
        /// Gives the list index of the first entry with this 4-32 address, or 65535 when there is
        /// none. Update adds entries only while the count is below 65535, so the indexes of those
        /// entries stay within 0 to 65534.
        /// </summary>
        public UInt16 AdrToPos(UInt16 adr)
        {
            int pos = NodeTable.FindIndex(x => x.cl432Adr == adr);
            if (pos == -1)
            {
                return 65535;
            }
            else
            {
                return (UInt16)pos;
            }
        }
        /// <summary>
        /// Array.Resize gives the local parameter a new array, so the caller's buffer is left
        /// unchanged, and bytes past index 16 of a longer ID are not compared. For example, ID
        /// "ABC" with len 3 matches an entry whose serNrLen is 3 and whose SerNum holds A, B, C and
        /// then 14 zero bytes.
        /// </summary>
        public PrimeNode GetNodeFromMeterId(byte[] ID, byte len)
        {
            // The length and all 17 bytes are compared; a shorter ID is padded with zeros as
            // SerNum is.
            if (ID.Length < 17) Array.Resize(ref ID, 17);
            PrimeNode node = NodeTable.Find(x => x.serNrLen == len && x.SerNum[0] == ID[0] && x.SerNum[1] == ID[1]
                                                                    && x.SerNum[2] == ID[2] && x.SerNum[3] == ID[3] && x.SerNum[4] == ID[4]
                                                                    && x.SerNum[5] == ID[5] && x.SerNum[6] == ID[6] && x.SerNum[7] == ID[7]
                                                                    && x.SerNum[8] == ID[8] && x.SerNum[9] == ID[9] && x.SerNum[10] == ID[10]
                                                                    && x.SerNum[11] == ID[11] && x.SerNum[12] == ID[12] && x.SerNum[13] == ID[13]
                                                                    && x.SerNum[14] == ID[14] && x.SerNum[15] == ID[15] && x.SerNum[16] == ID[16]);
            if (node == null)
            {
                return null;
            }
            // A length of 255 marks no serial, and it can only match here when len itself is 255.
            if (node.serNrLen == 255)
            {
                return null;
            }
            return node;
        }

        /// <summary>
        /// Looks up an entry by 4-32 address for serial queries, and reports an entry whose serial
        /// length is 255 as absent.
        /// </summary>
        public PrimeNode GetMeterIdFromAdr(UInt16 adr)
        {
            PrimeNode node = NodeTable.Find(x => x.cl432Adr == adr);

            if (node == null)
            {
                return null;
            }
            if (node.serNrLen == 255)
            {
                return null;
            }
            return node;
        }


        /// <summary>
        /// Find returns the first entry with this MAC. A lookup for UInt64.MaxValue always returns
        /// null, so that value works as "no MAC".
        /// </summary>
        public PrimeNode GetNodeFromMac(UInt64 mac)
        {
            PrimeNode node = NodeTable.Find(x => x.Eui48 == mac);
            if (node == null)
            {
                return null;
            }
            if (node.Eui48 == UInt64.MaxValue)
            {
                return null;
            }
            return node;
        }
        /// <summary>
        /// Looks up an entry by LNID+SID for Update. If the first entry with this pair has the MAC
        /// UInt64.MaxValue, null is returned even when a later entry would match.
        /// </summary>
        private PrimeNode GetNodeFromUniqueId(UInt16 lnid, UInt16 sid)
        {
            PrimeNode node = NodeTable.Find(x => x.LNID == lnid && x.SID == sid);
            if (node == null)
            {
                return null;
            }
            if (node.Eui48 == UInt64.MaxValue)
            {
                return null;
            }
            return node;
        }
        /// <summary>
        /// Merges a node event into the table. A match by MAC and by LNID+SID on the same entry is
        /// updated in place. Matches on different entries make the LNID+SID entry be dropped as a
        /// duplicate. Only an LNID+SID match means its MAC is overwritten by the new one. No match
        /// means the node is added.
        /// </summary>
        public void Update(PrimeNode Node)
        {
            lock (NodeTable)
            {
                // Scratch record for the LNID, SID, serial and address of an entry about to be
                // dropped, used for the notice and the log.
                PrimeNode erase_node = new PrimeNode();
                // The MID is decoded and logged only when a serial length is set, since 255 marks
                // none.
                if (Node.serNrLen != 255)
                {
                    String MID = Encoding.UTF8.GetString(Node.SerNum, 0, Node.serNrLen);
                    UplinkInterface.LogDebug($"MAC: {Node.Eui48:X}, level: {Node.Level} SID: {Node.SID}, " +
                                                $"LNID: {Node.LNID}, LSID: {Node.LSID}, MID: {MID}, 4-32: {Node.cl432Adr},");
                }

                // Both lookups run before anything changes, so each of the four cases below sees
                // the table as it was when the event arrived.
                var nodeByMac = GetNodeFromMac(Node.Eui48);
                var nodeByUID = GetNodeFromUniqueId(Node.LNID, Node.SID);

                PrimeNode n;
                if (nodeByMac != null)
                {
                    if (nodeByUID != null) // najdeny uzol na zaklade MAC aj LNID+SID
                    {
                        if (nodeByMac == nodeByUID) // najdeny uzol na zaklade MAC aj LNID+SID je ten isty uzol v tabulke
                        {
                            // len updatujem hodnoty v uzle, ktore sa mozu menit
                            n = nodeByMac;
                        }
                        else
                        {    // najdeny uzol na zaklade MAC aj LNID+SID nie je ten isty uzol v tabulke, nastala duplicita -> odstranime uzol najdeny na zaklade LNID+SID
                             // LNID+SID je unikatne id nesuce informaciu pre koncentrator o node

                            erase_node.LNID = Node.LNID; erase_node.SID = Node.SID;

                            for (byte i = 0; i < 17; ++i)
                            {
                                erase_node.SerNum[i] = nodeByUID.SerNum[i];
                            }
                            erase_node.cl432Adr = nodeByUID.cl432Adr;

                            // Only a dropped entry that had a 4-32 address gets a disconnect
                            // notice, and its queued requests are cleared first.
                            if (erase_node.cl432Adr != 65535)
                            {
                                MeterParams mp = new MeterParams();

                                // Here the meter ID is BitConverter hex text, so bytes 0x41 0x42
                                // give "41-42", unlike the UTF-8 text used by the other notices.
                                mp.Connection.MeterID = BitConverter.ToString(nodeByUID.SerNum, 0, nodeByUID.serNrLen);
                                mp.Connection.Address432 = erase_node.cl432Adr;

                                mp.PrimeParams.LNID = erase_node.LNID;
                                mp.PrimeParams.SID = erase_node.SID;
                                mp.PrimeParams.LSID = nodeByUID.LSID;
                                mp.PrimeParams.Eui48 = nodeByUID.Eui48;
                                mp.PrimeParams.Level = nodeByUID.Level;

                                parent.DataReqQue_RemoveDisconnected(mp.Connection.Address432);
                                UplinkInterface.MeterDisconnected(mp);
                            }

                            UplinkInterface.LogInfo($"MINOR_ERR_LOG  DLP-MGM  !!!previous node with same LNID and SID erase finished: LNID = {erase_node.LNID}, SID = {erase_node.SID}");
                            NodeTable.Remove(nodeByUID);
                            // nodeByMac is still in the list, so this lookup finds an entry with
                            // the event's MAC again.
                            n = GetNodeFromMac(Node.Eui48); // vyhladavame Node znovu po vymazani uzla z tabulky
                        }
                    }
                    else // uzol najdeny na zaklade MAC ale nie LNID a SID  ==> aktualizacia LNID a SID v tabulke
                    {
                        n = nodeByMac;
                    }
                }
                else
                {
                    if (nodeByUID == null)   // uzol nenajdeny na ziadnom kriteriu -> pridanie noveho uzla
                    {
                        // The table is capped at 65535 entries; once it is full, a new node is
                        // only logged.
                        if (NodeTable.Count < 65535)
                        {
                            // The event object itself is stored, with its address and serial as
                            // received. The address and serial checks further down are never
                            // reached for a new entry.
                            Node.Timestamp = System.DateTime.Now.Ticks;
                            NodeTable.Add(Node);
                        }
                        else
                        {
                            UplinkInterface.LogInfo("DLP-MGM  No free space for another node");
                        }
                        return;
                    }
                    else // uzol nie je najdeny podla MAC napriek tomu ze LNID a SID sedia ==> chyba v tabulke
                    {
                        UplinkInterface.LogInfo("DLP-MGM  Duplicity found, will overwrite older node eui");
                        n = nodeByUID;
                        // The stale MAC on the LNID+SID entry is replaced by the event's MAC.
                        n.Eui48 = Node.Eui48;
                    }
                }

                // In every matched case the topology fields and timestamp are refreshed before the
                // address checks, so they stay updated even when the 4-32 part is rejected.
                n.LNID = Node.LNID; n.SID = Node.SID; n.LSID = Node.LSID; n.Level = Node.Level;
                n.Timestamp = System.DateTime.Now.Ticks;

                // A 0 address ends the update here and leaves the stored address and serial
                // untouched.
                if (Node.cl432Adr == 0) // 4 - 32 invalidna hodnota adresy
                {
                    UplinkInterface.LogInfo("DLP-MGM  invalid 4-32 address during node update");
                    return;
                }

                // 65535 in the event means it carries no 4-32 data, so the stored address and
                // serial are kept.
                if (Node.cl432Adr != 65535)  // existuje 4 - 32 uzol
                {
                    n.cl432Adr = Node.cl432Adr;
                    // The address is already written when an over-long serial is rejected, and a
                    // length of 255 also ends up here.
                    if (Node.serNrLen > 17)
                    {
                        UplinkInterface.LogInfo("DLP-MGM  invalid 4-32 serial length during node update");
                    }
                    else
                    {
                        Array.Copy(Node.SerNum, n.SerNum, Node.serNrLen);
                        // Zero padding keeps the 17-byte comparison in GetNodeFromMeterId exact;
                        // for example, a length of 12 clears bytes 12 to 16.
                        for (byte i = (byte)Node.serNrLen; i < 17; ++i)
                        {
                            n.SerNum[i] = 0;
                        }
                        n.serNrLen = Node.serNrLen;
                    }
                }

            }// lock
        }
        /// <summary>
        /// Handles a node leaving the network: it orphans the node's descendants, sends a
        /// disconnect for the node's own meter if it has a 4-32 address, then removes the entry.
        /// Returns false when the MAC is not in the table.
        /// </summary>
        public bool DeregProcess(PrimeNode Node)
        {
            lock (NodeTable)
            {
                PrimeNode n;
                if ((n = GetNodeFromMac(Node.Eui48)) == null)
                {
                    UplinkInterface.LogDebug("DLP-MGM  Deregistration event ignored - node not found in table");
                    return false;
                }

                // This runs while the entry still holds its LSID, because the LSID is how its
                // children are found.
                UnconnectDescendants(Node.Eui48);

                // UnconnectDescendants changes fields but never removes entries, so this second
                // lookup is expected to succeed.
                if ((n = GetNodeFromMac(Node.Eui48)) == null)
                {
                    // sem by sa nemalo dojst
                    UplinkInterface.LogInfo("DLP-MGM  MEGAERROR - node not found in table");
                    return false;
                }
                if (n.cl432Adr != 65535)  // existuje 4 - 32 uzol
                {
                    MeterParams mp = new MeterParams();

                    mp.Connection.Address432 = n.cl432Adr;
                    mp.Connection.MeterID = Encoding.UTF8.GetString(n.SerNum, 0, n.serNrLen);

                    mp.PrimeParams.Eui48 = n.Eui48;
                    mp.PrimeParams.Level = n.Level;
                    mp.PrimeParams.LNID = n.LNID;
                    mp.PrimeParams.LSID = n.LSID;
                    mp.PrimeParams.SID = n.SID;

                    parent.DataReqQue_RemoveDisconnected(mp.Connection.Address432);
                    UplinkInterface.LogDebug($"DLP-MGM  Deregistration process - node with eui48: {Node.Eui48:X}, 4-32: {Node.cl432Adr} and serial:" + mp.Connection.MeterID);
                    UplinkInterface.MeterDisconnected(mp);
                }
                NodeTable.Remove(n);
                UplinkInterface.LogDebug($"DLP-MGM  Deregistration process - node with eui48 {Node.Eui48:X} erased");

                return true;

            }//lock
        }
        /// <summary>
        /// Stores the LSID the node now serves as a switch, which UnconnectDescendants later
        /// matches against child SIDs.
        /// </summary>
        public bool PromotedProcess(PrimeNode Node)
        {
            lock (NodeTable)
            {
                PrimeNode n;
                if ((n = GetNodeFromMac(Node.Eui48)) == null)
                {
                    UplinkInterface.LogDebug("DLP-MGM  Promotion event ignored - node not found in table");
                    return false;
                }

                n.LSID = Node.LSID;
                UplinkInterface.LogDebug($"DLP-MGM  Promotion eui: {Node.Eui48:X}, lsid: {Node.LSID}");

                return true;

            }//lock
        }
        public bool DemotedProcess(PrimeNode Node)
        {
            lock (NodeTable)
            {
                PrimeNode n;
                if ((n = GetNodeFromMac(Node.Eui48)) == null)
                {
                    UplinkInterface.LogDebug("DLP -MGM  Demotion event ignored - node not found in table");
                    return false;
                }

                // Children must be orphaned before LSID is reset, because UnconnectDescendants
                // returns early when the LSID is 65535.
                UnconnectDescendants(Node.Eui48);

                n.LSID = 65535;

                return true;
            }//lock
        }
        /// <summary>
        /// Binds a 4-32 address and serial to the entry with the event's MAC and sends
        /// MeterConnected. Serial lengths outside 1 to 17 are rejected, as is a serial already held
        /// by a different entry, while the same entry registering its serial again is accepted.
        /// </summary>
        public bool Reg432Process(PrimeNode Node)
        {
            lock (NodeTable)
            {
                PrimeNode n;
                if ((n = GetNodeFromMac(Node.Eui48)) == null)
                {
                    UplinkInterface.LogDebug("DLP -MGM  432-reg event ignored - node not in table");
                    return false;
                }
                if (Node.serNrLen > 17 || Node.serNrLen == 0)
                {
                    UplinkInterface.LogInfo("DLP -MGM  invalid 4-32 ser len - no update will be performed");
                    return false;
                }
                PrimeNode isrid;

                if ((isrid = GetNodeFromMeterId(Node.SerNum, (byte)Node.serNrLen)) != null)
                {
                    if(isrid!=n)
                    {
                        UplinkInterface.LogInfo("DLP-MGM  USER ACTION NEEDED - found serial number duplicity");
                        return false; 
                    }
                    
                }
                // Copies the table's LSID into the event object; the notice below reads its
                // topology values from the table entry.
                Node.LSID = n.LSID;

                n.cl432Adr = Node.cl432Adr;
                Array.Copy(Node.SerNum, n.SerNum, Node.serNrLen);
                for (byte i = (byte)Node.serNrLen; i < 17; ++i)
                {
                    n.SerNum[i] = 0;
                }
                n.serNrLen = Node.serNrLen;


                MeterParams mp = new MeterParams();

                mp.Connection.Address432 = Node.cl432Adr;
                mp.Connection.MeterID = Encoding.UTF8.GetString(Node.SerNum, 0, Node.serNrLen);

                mp.PrimeParams.Eui48 = Node.Eui48;
                mp.PrimeParams.Level = n.Level;
                mp.PrimeParams.LNID = n.LNID;
                mp.PrimeParams.LSID = n.LSID;
                mp.PrimeParams.SID = n.SID;

                // Unlike the disconnect paths, this path leaves queued data requests alone.
                UplinkInterface.MeterConnected(mp);

                return true;
            }//lock
        }
        /// <summary>
        /// Finds the entry by serial, sends MeterDisconnected with the old address, and clears the
        /// 4-32 binding while the node itself stays in the table. Returns false when no entry holds
        /// the serial.
        /// </summary>
        public bool Dereg432Process(PrimeNode Node)
        {
            lock (NodeTable)
            {
                ASCIIEncoding ascii = new ASCIIEncoding();
                // All 17 bytes, padding included, are decoded just for this log line.
                string SerialNo = ascii.GetString(Node.SerNum);
                UplinkInterface.LogDebug($"Node with serial {SerialNo} deregistration");
                PrimeNode n;
                if ((n = GetNodeFromMeterId(Node.SerNum, (byte)Node.serNrLen)) == null)
                {
                    UplinkInterface.LogDebug("DLP -MGM  432-deregistration event ignored - node not in table");
                    return false;
                }

                // The notice is built before the fields are cleared, so it carries the old
                // address.
                MeterParams mp = new MeterParams();

                mp.Connection.Address432 = n.cl432Adr;
                mp.Connection.MeterID = Encoding.UTF8.GetString(Node.SerNum, 0, Node.serNrLen);

                mp.PrimeParams.Eui48 = n.Eui48;
                mp.PrimeParams.Level = n.Level;
                mp.PrimeParams.LNID = n.LNID;
                mp.PrimeParams.LSID = n.LSID;
                mp.PrimeParams.SID = n.SID;

                n.cl432Adr = 65535;
                // After this deregistration the length becomes 0, not the 255 that lookups treat
                // as no serial.
                n.serNrLen = 0;
                for (int i = 0; i < 17; ++i)
                {
                    n.SerNum[i] = 0;
                }
                parent.DataReqQue_RemoveDisconnected(mp.Connection.Address432);
                UplinkInterface.MeterDisconnected(mp);

                return true;
            }//lock
        }
        /// <summary>
        /// Depth-first walk over the nodes below a switch, where children are entries whose SID
        /// equals this node's LSID. Takes no lock; every caller here already holds it. For example,
        /// if A has LSID 5, B has SID 5 and LSID 9, and C has SID 9, then C is notified and cleared
        /// inside B's step, before B's LNID and SID are reset.
        /// </summary>
        private void UnconnectDescendants(UInt64 mac)
        {
            MeterParams mp = new MeterParams();
            PrimeNode n;

            if ((n = GetNodeFromMac(mac)) == null)
            {
                UplinkInterface.LogInfo($"DLP-MGM - Error Node with mac {mac:X} not found");
                return;
            }

            if (n.LSID == 65535)
            {
                UplinkInterface.LogDebug($"DLP - no children to orphanise");
                return;
            }

            // Only fields change inside the loop, never list membership, so the enumeration stays
            // valid through the recursion.
            foreach (PrimeNode Nchild in NodeTable)
            {
                if (Nchild.SID == n.LSID)
                {
                    mp.Connection.Address432 = Nchild.cl432Adr;
                    mp.Connection.MeterID = Encoding.UTF8.GetString(Nchild.SerNum, 0, Nchild.serNrLen);

                    mp.PrimeParams.Eui48 = Nchild.Eui48;
                    mp.PrimeParams.Level = Nchild.Level;
                    mp.PrimeParams.LNID = Nchild.LNID;
                    mp.PrimeParams.LSID = Nchild.LSID;
                    mp.PrimeParams.SID = Nchild.SID;

                    // A disconnect is sent only for a child that holds a 4-32 address, after that
                    // address's queued requests are dropped.
                    if (mp.Connection.Address432 != 65535)
                    {
                        parent.DataReqQue_RemoveDisconnected(mp.Connection.Address432);
                        UplinkInterface.LogDebug($"DLP -MGM  Orphan disconnect will be send with 4-32: {mp.Connection.Address432} and serial: " + mp.Connection.MeterID);
                        UplinkInterface.MeterDisconnected(mp);
                        
                    }
                    // The recursion uses the child's LSID, which is still intact at this point;
                    // resetting LNID and SID to 65535 afterwards marks the child as orphaned.
                    UnconnectDescendants(Nchild.Eui48);
                    Nchild.LNID = 65535; Nchild.SID = 65535;
                    UplinkInterface.LogDebug("DLP -MGM  Orphan created");

                }
            }
        }
        private void AddNode(PrimeNode node)
        {
            lock (NodeTable)
            {
                NodeTable.Add(node);
            }
        }
        private void EraseNode(PrimeNode node)
        {
            lock (NodeTable)
            {
                NodeTable.Remove(node);
            }
        }
        /// <summary>
        /// Empties the table under its lock, and no disconnect notices are sent for the meters
        /// removed.
        /// </summary>
        public void Clear()
        {
            lock (NodeTable)
            {
                NodeTable.Clear();
            }
        }
        /// <summary>
        /// Returns the 4-32 address for a serial, or null when no entry has it or the address is
        /// 65535. The string becomes ASCII bytes whose count, cast to byte, must equal the stored
        /// serial length; for example, a 12-character serial matches only an entry with serNrLen
        /// 12.
        /// </summary>
        public UInt16? Get432Address(string serialNo)
        {
            byte[] array = Encoding.ASCII.GetBytes(serialNo);
            UplinkInterface.LogDebug("DLP-MGM Get address called");
            try
            {
                lock (NodeTable)
                {
                    UplinkInterface.LogDebug("DLP-MGM Get address monitor entered");
                    var node = GetNodeFromMeterId(array, (byte)array.Length);
                    if (node == null)
                    {
                        return null;
                    }

                    if (node.cl432Adr == 65535)
                    {
                        return null;
                    }

                    return node.cl432Adr;
                }
            }
            finally
            {
                // This runs after the lock is released, on every return path.
                UplinkInterface.LogDebug("DLP-MGM Get address end");
            }
        }
        /// <summary>
        /// Returns the serial stored for a 4-32 address as ASCII text of serNrLen bytes, or null
        /// when no entry has that address.
        /// </summary>
        public string GetSerialNo(UInt16 address432)
        {
            UplinkInterface.LogDebug("DLP-MGM Get serial No called");
            try
            {
                lock (NodeTable)
                {
                    UplinkInterface.LogDebug("DLP-MGM Get serial No monitor entered");
                    var node = GetMeterIdFromAdr(address432);


                    if (node == null) return null;

                    if (node.serNrLen == 255) return null;

                    return Encoding.ASCII.GetString(node.SerNum, 0, node.serNrLen);
                }
            }
            finally
            {
                UplinkInterface.LogDebug("DLP-MGM Get serial No end");
            }
        }
    }
}
