/*
 * Declares the callback signatures for messages, termination tests, response waiting,
 * notifications and current time.
 */
using System;

namespace SelmeVia.Communication
{
    public delegate void ShowStrProc(string msg);
    public delegate bool TestTerminateProc();
    public delegate bool WaitingTerminateProc(ByteBuffer data);
    public delegate void NotifyEvent();
    public delegate DateTime GetCurrentTimeProc();
}
