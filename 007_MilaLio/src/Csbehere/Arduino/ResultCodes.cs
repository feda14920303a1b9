using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// Payload of RETCODE (0x33) from the server: the answered function and its code
    /// (0 unknown/denied, 1 worked/granted, 2 failed, 3 signal only).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ResultCodes
    {
        public byte Operation;
        public byte Code;
    }
}
