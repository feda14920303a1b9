using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// A reading a controller decided by its offline authorizations and kept on its SD card
    /// (GETOFFLINELOG, 0x88): when (seconds since 2000-01-01), gate, kind and key as in OfflineAuthRecord,
    /// and whether it let the chip through.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OfflineLogEntry
    {
        public uint time;
        public byte gate;
        public byte kind;
        public byte keylength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] key;
        [MarshalAs(UnmanagedType.U1)]
        public bool accepted;
    }
}
