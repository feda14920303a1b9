using System;

namespace brironex
{
    /// <summary>
    /// The controller has not sent the server a valid packet yet, so the server does not know
    /// where to reach it.
    /// </summary>
    public class ControllerNotConnectedException : Exception
    {
        public ControllerNotConnectedException(string message) : base(message)
        {
        }
    }
}
