using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// TIMESYNC (0x85): the server's local time as whole seconds since 2000-01-01 and milliseconds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TimeSyncPacket
    {
        public uint current_time;
        public uint fraction_ms;
    }
}
