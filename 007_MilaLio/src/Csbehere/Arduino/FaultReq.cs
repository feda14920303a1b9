using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// FAULT (0x36): severity (0 info, 1 warning, 2 error), time in seconds since 2000-01-01 and an
    /// ASCII text that runs from byte 5 to the end of the payload; the struct holds only its first byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FaultReq
    {
        public byte type;
        public uint time;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1)]
        public string message;
    }
}
