using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// OPENDOOR (0x80) for one gate: open it for time ms.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OpenDoorExtReq
    {
        public ushort time;
        public byte gate;
    }
}
