using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// CORRUPTEDCHIP_RAW (0x3C): the corrupted reading with the bits the reader dropped and the first
    /// rawdatacount raw bit times.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WriteCorruptedRaw
    {
        public WriteCorrupted basedata;
        public byte discardedbits;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public ushort[] rawdata;
        public byte rawdatacount;
    }
}
