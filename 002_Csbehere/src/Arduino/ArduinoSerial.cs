/*
 * Talks to an Arduino over a serial port with a framed request/response protocol. Each call writes
 * one frame holding a function code and optional data, then reads frames back through a
 * byte-stuffing state machine until one is complete or the timeout passes. Frames start with 0x02,
 * end with 0x03 and use 0x19 as an escape, so none of those three values appears raw inside a
 * frame.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Linq;

namespace Csbehere.Arduino
{
    internal class ArduinoSerial : IDisposable
    {
        public const byte FUN_EEPROMRESET = 0x20;
        public const byte FUN_GETPRIVEEPROM = 0x21;
        public const byte FUN_GETFACTEEPROM = 0x22;
        public const byte FUN_SETFACTEEPROM = 0x23;
        public const byte FUN_GETPUBEEPROM = 0x24;
        public const byte FUN_SETPUBEEPROM = 0x25;
        public const byte FUN_SENDUDP = 0x26;
        public const byte FUN_TOTALRESETALL = 0xff;

        private SerialPort sp;

        public ArduinoSerial(string portname)
        {
            // Fixed at 9600 baud, 8 data bits, no parity and one stop bit. The port is opened here
            // and stays open until Dispose.
            sp = new SerialPort(portname, 9600, Parity.None, 8, StopBits.One);
            sp.Open();
        }

        public void Dispose()
        {
            sp.Close();
        }

        public void write(byte[] data)
        {
            // pouzivam byte stuffing shodne se statemachine v arduinu
            var stuffed = new List<byte>();
            // Example: data 21 02 19 is sent as 02 21 19 32 19 19 03, with each reserved byte
            // replaced by 0x19 and a second byte.
            stuffed.Add(0x02);
            foreach (var d in data)
            {
                switch (d)
                {
                    case 0x02:
                        stuffed.Add(0x19);
                        stuffed.Add(0x32);
                        break;
                    case 0x03:
                        stuffed.Add(0x19);
                        stuffed.Add(0x33);
                        break;
                    case 0x19:
                        stuffed.Add(0x19);
                        stuffed.Add(0x19);
                        break;
                    default:
                        stuffed.Add(d);
                        break;
                }
            }
            stuffed.Add(0x03);
            sp.Write(stuffed.ToArray(), 0, stuffed.Count);
        }

        private enum ReadingState
        {
            invalid = 0,
            readingnormal = 1,
            readingescape = 2,
            valid = 3
        }

        private async Task<byte> ReadByte()
        {
            var buffer = new byte[1];
            // A read that returns fewer than one byte, as at end of stream, is treated as an error
            // rather than retried.
            if (await sp.BaseStream.ReadAsync(buffer, 0, 1) != 1)
                throw new Exception("invalid number of bytes read");
            return buffer[0];
        }

        /// <summary>
        /// Reverses write: it waits for a start byte, collects data, undoes escapes and returns the
        /// payload at the end byte. Every raw byte received, including bytes it throws away, is
        /// appended to allbytes so a timeout can report them.
        /// </summary>
        public async Task<byte[]> read(List<byte> allbytes)
        {
            var bytes = new List<byte>();
            var state = ReadingState.invalid;
            while (true)
            {
                var b = await ReadByte();
                allbytes.Add(b);
                switch (state)
                {
                    case ReadingState.invalid:
                        if (b == 0x02)
                        {
                            bytes.Clear();
                            state = ReadingState.readingnormal;
                        }
                        break;
                    case ReadingState.readingnormal:
                        switch (b)
                        {
                            // A new start byte in mid-frame discards what was collected and starts
                            // the frame again.
                            case 0x02:
                                bytes.Clear();
                                break;
                            case 0x03:
                                return bytes.ToArray();
                            case 0x19:
                                state = ReadingState.readingescape;
                                break;
                            default:
                                bytes.Add(b);
                                break;
                        }
                        break;
                    case ReadingState.readingescape:
                        switch (b)
                        {
                            case 0x02:
                                bytes.Clear();
                                state = ReadingState.readingnormal;
                                break;
                            case 0x32:
                                bytes.Add(0x02);
                                state = ReadingState.readingnormal;
                                break;
                            case 0x33:
                                bytes.Add(0x03);
                                state = ReadingState.readingnormal;
                                break;
                            case 0x19:
                                bytes.Add(0x19);
                                state = ReadingState.readingnormal;
                                break;
                            // An unknown escape sequence drops the partial frame, and bytes are
                            // then ignored until the next 0x02.
                            default:
                                state = ReadingState.invalid;
                                break;
                        }
                        break;
                    default:
                        throw new Exception("unexpected state!");
                }
            }
        }

        /// <summary>
        /// In milliseconds, so 30 seconds.
        /// </summary>
        public const int DefaultTimeout = 30000;

        private async Task<byte[]> readwtimeout(int millis)
        {
            var allbytes = new List<byte>();
            var t = read(allbytes);
            // Races the read against a delay. On timeout, the raw bytes seen so far go into the
            // exception.
            if (await Task.WhenAny(t, Task.Delay(millis)) == t)
                return await t;
            else
                throw new ArduinoReadException("Timeout!", allbytes.ToArray());
        }

        public async Task<byte[]> CallFunction(byte fun, byte[] data = null, int timeout = DefaultTimeout)
        {
            if (data == null)
                write(new byte[] { fun });
            else
                write(new byte[] { fun }.Concat(data).ToArray());

            var bytes = await readwtimeout(timeout);
            // A valid reply starts with 0x01 followed by the same function code. For example,
            // calling 0x21 and receiving 01 21 AA BB returns AA BB. Any other reply, including one
            // shorter than two bytes, throws.
            if (bytes.Length >= 2 && bytes[0] == 0x01 && bytes[1] == fun)
            {
                return bytes.Skip(2).ToArray();
            }
            else
                throw new Exception("arduino call failed!");
        }
    }
}
