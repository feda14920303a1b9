using System.Threading;

namespace brironex
{
    /// <summary>
    /// A request sent to a controller whose reply (function waitingforfun) the receive loop hands
    /// over through WaitEnding.
    /// </summary>
    class WaitingForReply
    {
        public readonly byte waitingforfun;
        readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        ControllerResultType resulttype;
        byte[] data;

        public WaitingForReply(byte fun)
        {
            waitingforfun = fun;
        }

        public void WaitEnding(ControllerResultType resulttype, byte[] data)
        {
            this.resulttype = resulttype;
            this.data = data;
            ended.Set();
        }

        public bool Wait(int millisecondsTimeout, out ControllerResultType resulttype, out byte[] data)
        {
            var arrived = ended.Wait(millisecondsTimeout);
            resulttype = this.resulttype;
            data = this.data;
            return arrived;
        }
    }
}
