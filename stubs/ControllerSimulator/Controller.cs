// Stands in for a door controller: an Arduino-based Lantavex unit with readers at its gates
// (Wiegand-26, full RFID with activity buttons, MIVEZO), a door sensor, a buzzer, a public EEPROM
// and an SD card. It speaks the server listener's protocol through the project's own header
// (UDPHeader, Nonce), digest (LantavexCommunicationUtils) and structs (Csbehere.Arduino):
//   to the server (UDP): Heartbeat, chip readings, corrupted readings and door states (Send),
//       fault reports (Fault); every message counts up ard_msg (MessagesSent), Restart() counts up
//       restart; the datagrams sent are kept in Sent, SendRaw sends any bytes
//   from the server (UDP, digest checked, counted in MessagesReceived, kept for WaitFor):
//       TIMESYNC sets Clock, SETDOORINTERVALS sets DoorIntervals (answered with code 0 when
//       DoorIntervalsSupported is off), OPENDOOR adds to Openings, GETPUBEEPROM / SETPUBEEPROM read
//       and write PublicData, GETSDSTATEEEPROM answers SdState (cleared on the server's RETCODE)
//   from the server (TCP on the same port): GETOFFLINEAUTHDIGEST, SETOFFLINEAUTH
//       (OfflineAuthorizations), GETOFFLINELOG (OfflineLog, cleared on the server's RETCODE);
//       ReadOffline decides a reading by the offline authorizations and logs it
//
// Its command line (restart number one higher than at its last start, kept in
// ControllerSimulator-serialhex.restart of the current folder; the server's answer is printed):
//   mono ControllerSimulator.exe host:port serialhex                   a heartbeat every 10 s, until Ctrl+C
//   ... host:port serialhex w26|full|vis chiphex                       a chip read at gate 1: Wiegand-26
//                                                                     (3 bytes), full RFID, MIVEZO (4 bytes)
//   ... host:port serialhex door open|closed                           the door's state now
//   ... host:port serialhex corrupted rawhex bitcount                  a corrupted reading at gate 1
//   ... host:port serialhex fault severity text                        a fault report
using Csbehere.Arduino;
using Csbehere.Utils;
using MilaLio.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace ControllerSimulator
{
    public class Controller : IDisposable
    {
        static readonly DateTime ClockEpoch = new DateTime(2000, 1, 1);

        readonly UdpClient udp;
        readonly TcpListener tcp;
        readonly IPEndPoint server;
        readonly object sending = new object();
        readonly List<(byte func, byte[] payload)> received = new List<(byte, byte[])>();
        Nonce nonce;
        byte[] offlinedigest = new byte[UDPHeader.HashLength];

        public byte[] Serial { get; }
        public int Port { get; }
        public uint MessagesSent => nonce.ard_msg;
        int messagesreceived;
        public int MessagesReceived => messagesreceived;
        public List<byte[]> Sent { get; } = new List<byte[]>();
        public DateTime? Clock { get; private set; }
        public bool DoorIntervalsSupported { get; set; } = true;
        public OpenDoorIntervals? DoorIntervals { get; private set; }
        public List<(ushort time, byte? gate)> Openings { get; } = new List<(ushort, byte?)>();
        public PubData PublicData { get; set; } = new PubData { valid = true, Buzzer = new PubData.BuzzerSignals { allowedsignal = 1, rejectedsignal = 2, corruptedsignal = 3, unknownsignal = 4 } };
        public SdStateData SdState { get; set; }
        public List<OfflineAuthRecord> OfflineAuthorizations { get; } = new List<OfflineAuthRecord>();
        public List<OfflineLogEntry> OfflineLog { get; } = new List<OfflineLogEntry>();

        public Controller(byte[] serial, IPEndPoint server, ushort restart = 1)
        {
            Serial = serial;
            this.server = server;
            nonce.restart = restart;
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            tcp = new TcpListener(IPAddress.Loopback, Port);
            tcp.Start();
            new Thread(ReceiveUdp) { IsBackground = true }.Start();
            new Thread(AcceptTcp) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            udp.Close();
            tcp.Stop();
        }

        /// <summary>
        /// As after a reboot: the next restart number, the counters from 0.
        /// </summary>
        public void Restart()
        {
            lock (sending)
                nonce = new Nonce { restart = (ushort)(nonce.restart + 1) };
        }

        byte[] Message(byte func, byte[] payload, uint? srv_tcp = null)
        {
            nonce.ard_msg++;
            var header = new UDPHeader { digest = new byte[UDPHeader.HashLength], Nonce = nonce, serialnr = Serial, Func = func, Length = (ushort)payload.Length };
            if (srv_tcp.HasValue)
                header.Nonce.srv_tcp = srv_tcp.Value;
            var message = NativeUtils.StructureToByteArray(header).Concat(payload).ToArray();
            Array.Copy(LantavexCommunicationUtils.ComputeDigestForBytes(message), message, UDPHeader.HashLength);
            return message;
        }

        public void Send(byte func, byte[] payload)
        {
            lock (sending)
            {
                var message = Message(func, payload);
                Sent.Add(message);
                udp.Send(message, message.Length, server);
            }
        }

        public void Send<T>(byte func, T data) where T : struct => Send(func, NativeUtils.StructureToByteArray(data));

        public void SendRaw(byte[] datagram) => udp.Send(datagram, datagram.Length, server);

        public void Heartbeat(byte type = 0) => Send(UCFUN.HEARTBEAT, new HeartBeatReq { type = type });

        /// <summary>
        /// The text follows the severity and the time, as long as it is.
        /// </summary>
        public void Fault(byte severity, DateTime time, string text) =>
            Send(UCFUN.FAULT, NativeUtils.StructureToByteArray(new FaultReq { type = severity, time = Seconds(time), message = "" }).Take(5)
                .Concat(System.Text.Encoding.ASCII.GetBytes(text)).ToArray());

        public static uint Seconds(DateTime time) => (uint)(time - ClockEpoch).TotalSeconds;

        /// <summary>
        /// The payload of the next message of the server with that function not taken yet; null when
        /// none comes in time.
        /// </summary>
        public byte[] WaitFor(byte func, int millisecondsTimeout = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(millisecondsTimeout);
            lock (received)
                while (true)
                {
                    int i = received.FindIndex(r => r.func == func);
                    if (i >= 0)
                    {
                        var payload = received[i].payload;
                        received.RemoveAt(i);
                        return payload;
                    }
                    var left = until - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                        return null;
                    Monitor.Wait(received, left);
                }
        }

        public T? WaitFor<T>(byte func, int millisecondsTimeout = 5000) where T : struct
        {
            var payload = WaitFor(func, millisecondsTimeout);
            return payload == null ? (T?)null : NativeUtils.ByteArrayToStructure<T>(payload);
        }

        void Answer(byte func, byte code) => Send(UCFUN.RESP_RETCODE, new ResultCodeResp { Func = func, Code = code });

        bool TryRead(byte[] message, out UDPHeader header, out byte[] payload) =>
            LantavexCommunicationUtils.TryParseMessage(message, out header, out payload)
            && LantavexCommunicationUtils.ValidateMessage(message, header, payload) == MessageState.OK
            && header.serialnr.SequenceEqual(Serial);

        void ReceiveUdp()
        {
            while (true)
            {
                byte[] message;
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    message = udp.Receive(ref from);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                if (!TryRead(message, out var header, out var payload))
                    continue;
                Interlocked.Increment(ref messagesreceived);
                lock (sending)
                    nonce.srv_udp = Math.Max(nonce.srv_udp, header.Nonce.srv_udp);
                Handle(header.Func, payload);
                lock (received)
                {
                    received.Add((header.Func, payload));
                    Monitor.PulseAll(received);
                }
            }
        }

        void Handle(byte func, byte[] payload)
        {
            switch (func)
            {
                case USFUN.TIMESYNC:
                    var time = NativeUtils.ByteArrayToStructure<TimeSyncPacket>(payload);
                    Clock = ClockEpoch.AddSeconds(time.current_time).AddMilliseconds(time.fraction_ms);
                    break;
                case USFUN.SETDOORINTERVALS:
                    if (DoorIntervalsSupported)
                        DoorIntervals = NativeUtils.ByteArrayToStructure<OpenDoorIntervals>(payload);
                    else
                        Answer(func, 0);
                    break;
                case USFUN.OPENDOOR:
                    if (payload.Length == Marshal.SizeOf<OpenDoorExtReq>())
                    {
                        var ext = NativeUtils.ByteArrayToStructure<OpenDoorExtReq>(payload);
                        Openings.Add((ext.time, ext.gate));
                    }
                    else
                        Openings.Add((NativeUtils.ByteArrayToStructure<OpenDoorReq>(payload).timeout, null));
                    Answer(func, 1);
                    break;
                case USFUN.GETPUBEEPROM:
                    Send(func, PublicData);
                    break;
                case USFUN.SETPUBEEPROM:
                    PublicData = PubData.FromBytes(payload);
                    Answer(func, 1);
                    break;
                case USFUN.GETSDSTATEEEPROM:
                    Send(func, SdState);
                    break;
                case UCFUN.RESP_RETCODE:
                    var result = NativeUtils.ByteArrayToStructure<ResultCodes>(payload);
                    if (result.Operation == USFUN.GETSDSTATEEEPROM && result.Code == 1)
                        SdState = default;
                    break;
            }
        }

        /// <summary>
        /// A reading while the server cannot be reached: let through when the offline authorizations
        /// hold the chip for the gate; kept on the SD card either way.
        /// </summary>
        public bool ReadOffline(byte gate, byte kind, byte[] key, DateTime time)
        {
            lock (OfflineLog)
            {
                bool accepted = OfflineAuthorizations.Any(a => a.gate == gate && a.kind == kind && a.key.Take(a.keylength).SequenceEqual(key));
                OfflineLog.Add(new OfflineLogEntry { time = Seconds(time), gate = gate, kind = kind, keylength = (byte)key.Length, key = key.Concat(new byte[10]).Take(10).ToArray(), accepted = accepted });
                return accepted;
            }
        }

        void AcceptTcp()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = tcp.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                new Thread(() => Converse(client)) { IsBackground = true }.Start();
            }
        }

        void Converse(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new BinaryReader(stream);
                int sentlog = 0;
                while (true)
                {
                    var message = reader.ReadBytes(LantavexCommunicationUtils.HeaderLength);
                    if (!LantavexCommunicationUtils.TryParseMessage(message, out var header, out _))
                        return;
                    message = message.Concat(reader.ReadBytes(header.Length)).ToArray();
                    if (!TryRead(message, out header, out var payload))
                        return;
                    Interlocked.Increment(ref messagesreceived);
                    byte[] reply = null;
                    switch (header.Func)
                    {
                        case USFUN.GETOFFLINEAUTHDIGEST:
                            reply = offlinedigest;
                            break;
                        case USFUN.SETOFFLINEAUTH:
                            offlinedigest = payload.Take(UDPHeader.HashLength).ToArray();
                            int size = Marshal.SizeOf<OfflineAuthRecord>();
                            OfflineAuthorizations.Clear();
                            for (int i = UDPHeader.HashLength; i + size <= payload.Length; i += size)
                                OfflineAuthorizations.Add(NativeUtils.ByteArrayToStructure<OfflineAuthRecord>(payload.Skip(i).Take(size).ToArray()));
                            header.Func = UCFUN.RESP_RETCODE;
                            reply = NativeUtils.StructureToByteArray(new ResultCodeResp { Func = USFUN.SETOFFLINEAUTH, Code = 1 });
                            break;
                        case USFUN.GETOFFLINELOG:
                            lock (OfflineLog)
                            {
                                sentlog = OfflineLog.Count;
                                reply = OfflineLog.SelectMany(NativeUtils.StructureToByteArray).ToArray();
                            }
                            break;
                        case UCFUN.RESP_RETCODE:
                            var result = NativeUtils.ByteArrayToStructure<ResultCodes>(payload);
                            if (result.Operation == USFUN.GETOFFLINELOG && result.Code == 1)
                                lock (OfflineLog)
                                    OfflineLog.RemoveRange(0, sentlog);
                            break;
                    }
                    if (reply != null)
                    {
                        lock (sending)
                            message = Message(header.Func, reply, header.Nonce.srv_tcp);
                        stream.Write(message, 0, message.Length);
                    }
                }
            }
        }

        static void Main(string[] args)
        {
            byte[] Hex(string text) => Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(2 * i, 2), 16)).ToArray();
            var server = args[0].Split(':');
            // the restart number, kept as the controller keeps it in its EEPROM
            var restartfile = $"ControllerSimulator-{args[1]}.restart";
            var restart = (ushort)((File.Exists(restartfile) ? ushort.Parse(File.ReadAllText(restartfile)) : 0) + 1);
            File.WriteAllText(restartfile, restart.ToString());
            using (var controller = new Controller(Hex(args[1]), new IPEndPoint(IPAddress.Parse(server[0]), int.Parse(server[1])), restart))
            {
                var gate = new byte[] { 1 };
                switch (args.Length > 2 ? args[2] : null)
                {
                    case null:
                        var stop = new ManualResetEventSlim();
                        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                        Console.WriteLine($"Controller {args[1]} on 127.0.0.1:{controller.Port} sends to {args[0]}");
                        do
                        {
                            controller.Heartbeat();
                            Console.WriteLine($"sent {controller.MessagesSent}, received {controller.MessagesReceived}, door opened {controller.Openings.Count}x");
                        }
                        while (!stop.Wait(10000));
                        return;
                    case "w26":
                        controller.Send(UCFUN.CHIPONWIEGAND26, new ChipOnWiegand26 { gate = gate, chipid = Hex(args[3]), meanDt = 500, bitStd = 10 });
                        break;
                    case "full":
                        var chip = Hex(args[3]);
                        controller.Send(UCFUN.CHIPONWIEGANDFULL, new ChipOnWiegandFull { gate = gate, chipid = chip.Concat(new byte[10]).Take(10).ToArray(), chipidlength = (byte)chip.Length, meanDt = 500, bitStd = 10 });
                        break;
                    case "vis":
                        controller.Send(UCFUN.CHIPONVIS, new ChipOnMIVEZO { gate = gate, chipid = Convert.ToUInt32(args[3], 16) });
                        break;
                    case "door":
                        controller.Send(UCFUN.DOORSTATE, new DoorStateReq { state = (byte)(args[3] == "open" ? 1 : 0), time = Seconds(DateTime.Now) });
                        break;
                    case "corrupted":
                        controller.Send(UCFUN.CORRUPTEDCHIP, new WriteCorrupted { gate = gate, rawData = Convert.ToUInt64(args[3], 16), bitCount = byte.Parse(args[4]), std = float.NaN, mean = 500 });
                        break;
                    case "fault":
                        controller.Fault(byte.Parse(args[3]), DateTime.Now, args[4]);
                        break;
                }
                var answer = controller.WaitFor<ResultCodes>(UCFUN.RESP_RETCODE, 2000);
                Console.WriteLine(answer == null ? "no answer" : $"answer {answer.Value.Code}");
            }
        }
    }
}
