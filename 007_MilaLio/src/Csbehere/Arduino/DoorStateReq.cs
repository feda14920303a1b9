using System.Runtime.InteropServices;

namespace Csbehere.Arduino
{
    /// <summary>
    /// DOORSTATE (0x35): the door sensor's state (0 closed, 1 open) and when it changed, in seconds
    /// since 2000-01-01.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DoorStateReq
    {
        public byte state;
        public uint time;
    }
}
