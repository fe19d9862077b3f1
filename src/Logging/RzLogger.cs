/*
 * Writes a message to the trace listeners, prefixed with the local time to the millisecond.
 */
using System;
using System.Diagnostics;

namespace Ixtelin.Synapse3.Logging
{
    public static class RzLogger
    {
        public static void WriteLine(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message);
        }
    }
}
