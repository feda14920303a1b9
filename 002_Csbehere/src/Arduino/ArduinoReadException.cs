using System;

namespace Csbehere.Arduino
{
    /// <summary>
    /// A frame from the Arduino could not be read; RawBytes holds what arrived.
    /// </summary>
    public class ArduinoReadException : Exception
    {
        public ArduinoReadException(string message, byte[] rawBytesRead) : base(message)
        {
            RawBytes = rawBytesRead;
        }

        public byte[] RawBytes { get; }
    }
}
