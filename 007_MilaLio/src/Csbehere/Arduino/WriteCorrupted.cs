using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// CORRUPTEDCHIP (0x34): a reading with a wrong bit count or parity: its bits, their count, and
    /// the deviation and mean of the times between them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WriteCorrupted
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] gate;
        public ulong rawData;
        public byte bitCount;
        public float std;
        public float mean;
    }
}
