using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// Payload of RETCODE (0x33) from a controller: the function of the server's request it answers
    /// and its code (0 unknown, 1 worked, 2 failed).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ResultCodeResp
    {
        public byte Func;
        public byte Code;
    }
}
