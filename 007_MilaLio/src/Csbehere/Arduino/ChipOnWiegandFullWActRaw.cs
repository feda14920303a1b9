using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// CHIPONWIEGANDFULL_W_ACT_RAW (0x3B): the reading with the bits the reader dropped and the first
    /// rawdatacount raw bit times.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChipOnWiegandFullWActRaw
    {
        public ChipOnWiegandFullWAct basedata;
        public byte discardedbits;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public ushort[] rawdata;
        public byte rawdatacount;
    }
}
