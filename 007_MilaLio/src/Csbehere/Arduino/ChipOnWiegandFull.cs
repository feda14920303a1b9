using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// CHIPONWIEGANDFULL (0x38): a full RFID chip (EM descriptor or Mifare UID) at a gate; the first
    /// chipidlength bytes of chipid are the chip.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChipOnWiegandFull
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] gate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] chipid;
        public byte chipidlength;
        public float meanDt;
        public float bitStd;
    }
}
