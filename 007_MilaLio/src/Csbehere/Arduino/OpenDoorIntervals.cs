using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// SETDOORINTERVALS (0x87): the periods in which the controller holds its door open by itself,
    /// from..to in seconds since 2000-01-01; the first count of the slots are used.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OpenDoorIntervals
    {
        public byte count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] from;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] to;
    }
}
