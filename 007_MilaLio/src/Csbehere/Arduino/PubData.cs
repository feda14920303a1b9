using Csbehere.Utils;
using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// The controller's public EEPROM (GETPUBEEPROM 0x81, SETPUBEEPROM 0x82): whether it holds
    /// valid settings, and the buzzer signal played for a granted, rejected, corrupted and unknown
    /// chip.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PubData
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BuzzerSignals
        {
            public byte allowedsignal;
            public byte rejectedsignal;
            public byte corruptedsignal;
            public byte unknownsignal;
        }

        [MarshalAs(UnmanagedType.U1)]
        public bool valid;
        public BuzzerSignals Buzzer;

        public static PubData FromBytes(byte[] bytes) => NativeUtils.ByteArrayToStructure<PubData>(bytes);
    }
}
