using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// CHIPONWIEGAND26_RAW (0x3A): the reading with the bits the reader dropped and the first
    /// rawdatacount raw bit times.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChipOnWiegand26Raw
    {
        public ChipOnWiegand26 basedata;
        public byte discardedbits;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public ushort[] rawdata;
        public byte rawdatacount;
    }
}
