using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// Answer to GETSDSTATEEEPROM (0x86): how many authentications and door states the controller
    /// could not write to its SD card, and the first and last such time (seconds since 2000-01-01).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SdStateData
    {
        public uint auth_failcount;
        public uint auth_firsttimefail;
        public uint auth_lasttimefail;
        public uint door_failcount;
        public uint door_firsttimefail;
        public uint door_lasttimefail;
    }
}
