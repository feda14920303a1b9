using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// HEARTBEAT (0x30): type holds the HBTYPE_* flags (reset, has data, SD state, MIVEZO reader).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HeartBeatReq
    {
        public byte type;
    }
}
