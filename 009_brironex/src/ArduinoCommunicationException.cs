using System;

namespace brironex
{
    /// <summary>
    /// A controller did not answer a request, answered it as failed, or answered out of turn.
    /// </summary>
    public class ArduinoCommunicationException : Exception
    {
        public ArduinoCommunicationException(string message) : base(message)
        {
        }
    }
}
