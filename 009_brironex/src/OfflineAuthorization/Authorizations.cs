/*
 * Synchronizes a controller's offline data over one short TCP connection per call. For the upload,
 * OfflineRecords builds a deduplicated, sorted list from the database, which is flattened into
 * bytes, hashed with SHA-1 and sent after its digest. For the download, the controller's log is
 * cut into fixed-size entries, each written as an access through WriteAccess, and the log is then
 * acknowledged. Send and Request share ci.Nonce.srv_tcp: each message raises it, and Request
 * accepts only a reply that carries the current value.
 */
using brironex;
using Csbehere.Arduino;
using Csbehere.Utils;
using CSBeHereEFModel;
using MilaLio.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace csbeheresrv.OfflineAuthorization
{
    /// <summary>
    /// What a controller decides by itself while it cannot reach the server: the chips each of its
    /// gates lets through (uploaded to it), and the readings it decided so (downloaded from its SD
    /// card and written as accesses). Both go over TCP to the address and port the controller sends
    /// its datagrams from, as messages of the same header, digest and nonce (srv_tcp counting the
    /// requests; a reply repeats it).
    /// </summary>
    static class Authorizations
    {
        /// <summary>
        /// Uploads the chips of the people who may pass the controller's readers now. With
        /// onlyIfDifferent nothing is sent when the controller already holds the same list (by its
        /// SHA-1); returns whether it was sent.
        /// </summary>
        public static bool ForControllerSynchronized(ControllerInfo ci, bool onlyIfDifferent)
        {
            // The records are joined back to back into one array, and the digest covers exactly
            // these bytes, so the order OfflineRecords returns decides the digest.
            var records = OfflineRecords(ci).SelectMany(NativeUtils.StructureToByteArray).ToArray();
            byte[] digest;
            using (var sha = SHA1.Create())
                digest = sha.ComputeHash(records);
            using var tcp = Connect(ci);
            var stream = tcp.GetStream();
            // The connection is opened before the comparison so that the digest query and the
            // upload share it; the query sends an empty payload.
            if (onlyIfDifferent && Request(stream, ci, USFUN.GETOFFLINEAUTHDIGEST, new byte[0]).SequenceEqual(digest))
                return false;
            // The payload is the 20-byte SHA-1 digest followed by the records, so three records of
            // n bytes make 20 + 3n bytes; Request throws unless the controller confirms.
            Request(stream, ci, USFUN.SETOFFLINEAUTH, digest.Concat(records).ToArray());
            return true;
        }

        /// <summary>
        /// Writes the readings the controller decided offline, then tells it to drop them. A
        /// failure is remembered in lastFailedSdDataDownload (the heartbeat waits before trying
        /// again).
        /// </summary>
        public static void FromControllerSynchronized(ControllerInfo ci)
        {
            try
            {
                using var tcp = Connect(ci);
                var stream = tcp.GetStream();
                var log = Request(stream, ci, USFUN.GETOFFLINELOG, new byte[0]);
                // Only whole entries are read: with a 16-byte entry and a 40-byte log, entries
                // start at 0 and 16, and the last 8 bytes are ignored.
                int size = Marshal.SizeOf<OfflineLogEntry>();
                using (var db = new CsbehereDbContext())
                    for (int i = 0; i + size <= log.Length; i += size)
                        WriteAccess(db, ci.serialnr, NativeUtils.ByteArrayToStructure<OfflineLogEntry>(log.Skip(i).Take(size).ToArray()));
                // The acknowledgement goes out only after every entry is written; Send waits for
                // no reply, and Code 1 is the value Request treats as success.
                Send(stream, ci, USFUN.RESP_RETCODE, NativeUtils.StructureToByteArray(new ResultCodes { Operation = USFUN.GETOFFLINELOG, Code = 1 }));
                ci.hasdata = false;
            }
            catch
            {
                // The time is recorded and the exception is rethrown, so the caller still sees the
                // failure.
                ci.lastFailedSdDataDownload = DateTime.Now;
                throw;
            }
        }

        static IEnumerable<OfflineAuthRecord> OfflineRecords(ControllerInfo ci)
        {
            using var db = new CsbehereDbContext();
            // An unknown controller throws here, before any list is built or sent.
            var controllerid = ci.FindController(db)?.controllerid ?? throw new ApplicationException($"Controller {BitConverter.ToString(ci.serialnr)} is not in the database.");
            // Only this controller's WIEGAND_26 devices take part, and the last byte of each
            // device's keybinarydata1 becomes the gate number.
            var devices = db.authentdevices.Where(d => d.controllerid == controllerid && d.devicetechid == DeviceTechId.WIEGAND_26).ToList();
            // Keys without a person are left out; all keys are loaded once and grouped per person
            // below.
            var keys = db.personkeys.Where(k => k.personid != null).ToList();
            var records = new List<OfflineAuthRecord>();
            foreach (var device in devices)
                foreach (var person in keys.GroupBy(k => k.personid.Value))
                    if (db.canaccessnow(device.authentdeviceid, person.Key))
                        foreach (var key in person)
                        {
                            // A null code adds nothing; a shorter code is padded with zeros to 10
                            // bytes, so a 3-byte code gives keylength 3 and 7 trailing zeros.
                            void add(byte kind, byte[] code)
                            {
                                if (code != null)
                                    records.Add(new OfflineAuthRecord { gate = device.keybinarydata1.Last(), kind = kind, keylength = (byte)code.Length, key = code.Concat(new byte[10]).Take(10).ToArray() });
                            }
                            add(UCFUN.CHIPONWIEGAND26, key.wiegand26);
                            add(UCFUN.CHIPONVIS, key.viscode);
                            add(UCFUN.CHIPONWIEGANDFULL, key.fullem);
                            // Descriptor and MIFARE UID keys are also sent as full Wiegand codes
                            // taken from keybinarydata1.
                            if (key.keytechid == KeyTechId.descriptor || key.keytechid == KeyTechId.mifareuid)
                                add(UCFUN.CHIPONWIEGANDFULL, key.keybinarydata1);
                        }
            // Records with the same gate, kind and significant bytes collapse into one, even when
            // several keys give them. Sorting then fixes the order, so the same content always
            // yields the same digest.
            return records.GroupBy(r => (r.gate, r.kind, BitConverter.ToString(r.key, 0, r.keylength))).Select(g => g.First())
                .OrderBy(r => r.gate).ThenBy(r => r.kind).ThenBy(r => BitConverter.ToString(r.key)).ToList();
        }

        static void WriteAccess(CsbehereDbContext db, byte[] serial, OfflineLogEntry entry)
        {
            // The reader's address is the controller serial with the gate byte appended.
            var device = serial.Concat(new[] { entry.gate }).ToArray();
            // The zero padding past keylength is dropped.
            var code = entry.key.Take(entry.keylength).ToArray();
            // entry.time counts seconds from ClockEpoch, so 86400 is 2 January 2000, 00:00.
            var time = OfflineConstants.ClockEpoch.AddSeconds(entry.time);
            switch (entry.kind)
            {
                case UCFUN.CHIPONWIEGAND26:
                    AuthenticationMethods.WriteWiegand26AccessAndNotify(db, DeviceTechId.WIEGAND_26, serial, device, code, time, time, entry.accepted, 0, 0, null, null, false, false);
                    break;
                case UCFUN.CHIPONVIS:
                    // The bytes are reversed before BitConverter reads them on a little-endian
                    // machine: 00 00 01 02 becomes 258. A code shorter than 4 bytes throws.
                    AuthenticationMethods.WriteMIVEZOAccessAndNotify(db, DeviceTechId.WIEGAND_26, serial, device, BitConverter.ToUInt32(code.Reverse().ToArray(), 0), time, time, entry.accepted, false, false);
                    break;
                case UCFUN.CHIPONWIEGANDFULL:
                    AuthenticationMethods.WriteWiegandFullAccessAndNotify(db, DeviceTechId.WIEGAND_26, serial, device, code, time, time, entry.accepted, 0, 0, null, null, false, false, false, null, null, false, null);
                    break;
                default:
                    // The exception stops FromControllerSynchronized before the acknowledgement is
                    // sent.
                    throw new ArduinoCommunicationException($"Unknown kind {entry.kind} of an offline reading of {BitConverter.ToString(serial)}.");
            }
        }

        static TcpClient Connect(ControllerInfo ci)
        {
            // ci.ip stays null until the controller has sent a datagram.
            var endpoint = ci.ip ?? throw new ControllerNotConnectedException("Controller currently not (yet) connected to server.");
            // With 5-second timeouts, a stalled controller makes reads and writes throw instead of
            // blocking.
            var tcp = new TcpClient { ReceiveTimeout = 5000, SendTimeout = 5000 };
            tcp.Connect(endpoint);
            return tcp;
        }

        static void Send(NetworkStream stream, ControllerInfo ci, byte func, byte[] payload)
        {
            // The counter is raised before the header is built, and Request then compares the
            // reply against this new value.
            ci.Nonce.srv_tcp++;
            // Convert.ToUInt16 throws OverflowException for a payload over 65535 bytes.
            var header = new UDPHeader { Nonce = ci.Nonce, serialnr = ci.serialnr, Func = func, Length = Convert.ToUInt16(payload.Length) };
            var message = NativeUtils.StructureToByteArray(header).Concat(payload).ToArray();
            // The digest of the whole message overwrites its first HashLength bytes.
            Array.Copy(LantavexCommunicationUtils.ComputeDigestForBytes(message), message, UDPHeader.HashLength);
            stream.Write(message);
        }

        /// <summary>
        /// The payload of the controller's reply: a message of the request's function, or RETCODE
        /// with code 1 (worked).
        /// </summary>
        static byte[] Request(NetworkStream stream, ControllerInfo ci, byte func, byte[] payload)
        {
            Send(stream, ci, func, payload);
            var reader = new BinaryReader(stream);
            // The header is read first because it holds the length of the payload that follows.
            var message = reader.ReadBytes(LantavexCommunicationUtils.HeaderLength);
            if (!LantavexCommunicationUtils.TryParseMessage(message, out var header, out _))
                throw new ArduinoCommunicationException($"No answer to {func:x} from {BitConverter.ToString(ci.serialnr)}.");
            // header.Length more bytes are read, and the message is then parsed again as a whole.
            message = message.Concat(reader.ReadBytes(header.Length)).ToArray();
            LantavexCommunicationUtils.TryParseMessage(message, out header, out var reply);
            // A reply must pass validation, name this controller and echo the counter this request
            // used.
            if (LantavexCommunicationUtils.ValidateMessage(message, header, reply) != MessageState.OK || !header.serialnr.SequenceEqual(ci.serialnr) || header.Nonce.srv_tcp != ci.Nonce.srv_tcp)
                throw new ArduinoCommunicationException($"Invalid answer to {func:x} from {BitConverter.ToString(ci.serialnr)}.");
            if (header.Func == func)
                return reply;
            // A result code counts as success only when it names this request's function with Code
            // 1; the bytes of the result structure are then returned.
            if (header.Func == USFUN.RESP_RETCODE)
            {
                var result = NativeUtils.ByteArrayToStructure<ResultCodeResp>(reply);
                if (result.Func == func && result.Code == 1)
                    return reply;
            }
            throw new ArduinoCommunicationException($"{func:x} on {BitConverter.ToString(ci.serialnr)} did not succeed.");
        }
    }
}
