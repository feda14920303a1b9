using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// CHIPONVIS (0x37): a MIVEZO chip code read at a gate.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChipOnMIVEZO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] gate;
        public uint chipid;
    }
}
