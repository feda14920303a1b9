using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// One chip a controller lets through a gate while it cannot reach the server (SETOFFLINEAUTH,
    /// 0x84): kind is the function code of the reading (CHIPONWIEGAND26, CHIPONVIS, CHIPONWIEGANDFULL),
    /// the first keylength bytes of key the chip as that reading delivers it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OfflineAuthRecord
    {
        public byte gate;
        public byte kind;
        public byte keylength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] key;
    }
}
