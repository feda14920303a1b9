using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// OPENDOOR (0x80): open the door for timeout ms.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OpenDoorReq
    {
        public ushort timeout;
    }
}
