using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// CHIPONWIEGANDFULLWACT (0x39): a full RFID chip read after an activity button was pressed;
    /// activity is the button's wiegandid, 0xFF for none.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChipOnWiegandFullWAct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] gate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] chipid;
        public byte chipidlength;
        public float meanDt;
        public float bitStd;
        public byte activity;
    }
}
