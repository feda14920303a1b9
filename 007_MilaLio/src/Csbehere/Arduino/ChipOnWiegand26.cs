using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// CHIPONWIEGAND26 (0x31): the 24 data bits of a Wiegand-26 reading at a gate, with the mean time
    /// between the bits and its standard deviation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChipOnWiegand26
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] gate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] chipid;
        public float meanDt;
        public float bitStd;
    }
}
