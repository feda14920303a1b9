/*
 * Receives signed UDP packets from door controllers, checks their format, digest and
 * per-controller nonce, and then dispatches on the header's function code. Heartbeats are answered
 * with a time sync and door intervals, chip reads are checked against the database and answered
 * with a result code, and door states, faults and corrupted reads are stored. Requests that need
 * an answer go through SendBytesAndWait, which registers a WaitingForReply for the controller and
 * blocks. A later ProcessData call completes that wait when a matching result-code or reply packet
 * arrives. Per-controller state and pending waits live in two concurrent dictionaries keyed by
 * serial-number bytes.
 */
using Lantavex.Base;
using Commoncs.Utils;
using Csbehere.Arduino;
using Csbehere.Utils;
using CSBeHereEFModel;
using CSEntity;
using MilaLio;
using MilaLio.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using csbeheresrv.Utils;

namespace brironex
{
    class LantavexListener
    {
        #region message fun codes
        /// <summary>
        /// Result codes carried in a RESP_RETCODE packet. ProcessData reads incoming ones the same
        /// way: 1 is success, 2 is failure and 0 is unknown.
        /// </summary>
        const byte URESP_UNKNOWN = 0;
        const byte URESP_WORKED = 1;
        const byte URESP_FAILED = 2;
        const byte URESP_SIGNAL = 3;

        /// <summary>
        /// Function codes that controllers send to the server. Each of these has its own case in
        /// ProcessData's switch, and any other code falls to the default case, which treats it as a
        /// direct reply.
        /// </summary>
        const byte URESP_DATE_RQ = UCFUN.HEARTBEAT;
        const byte URESP_WIEGAND26_RQ = UCFUN.CHIPONWIEGAND26;
        const byte URESP_RETCODE = UCFUN.RESP_RETCODE;
        const byte URESP_WRITE_CORRUPTED = UCFUN.CORRUPTEDCHIP;
        const byte URESP_DOOR_STATE = UCFUN.DOORSTATE;
        const byte URESP_FAULT_REPORT = UCFUN.FAULT;
        const byte URESP_MIVEZO_RQ = UCFUN.CHIPONVIS;
        const byte URESP_WIEGANDFULL_RQ = UCFUN.CHIPONWIEGANDFULL;
        const byte URESP_WIEGANDFULL_RQACT = UCFUN.CHIPONWIEGANDFULLWACT;
        const byte URESP_WIEGAND26RAW_RQ = UCFUN.CHIPONWIEGAND26_RAW;
        const byte URESP_WIEGANDFULLRAW_RQACT = UCFUN.CHIPONWIEGANDFULL_W_ACT_RAW;
        const byte URESP_WRITE_CORRUPTEDRAW = UCFUN.CORRUPTEDCHIP_RAW;
        /// <summary>
        /// Function codes that the server sends. Door opening, public EEPROM access and SD state go
        /// through SendBytesAndWait and expect a reply. Time sync and door intervals are sent on
        /// each heartbeat without waiting.
        /// </summary>
        const byte URESP_DOOROPEN = USFUN.OPENDOOR;
        const byte URESP_GET_PUBLICEEPROM = USFUN.GETPUBEEPROM;
        const byte URESP_SET_PUBLICEEPROM = USFUN.SETPUBEEPROM;
        const byte URESP_DATE = USFUN.TIMESYNC;
        const byte URESP_GET_SDSTATE = USFUN.GETSDSTATEEEPROM;
        const byte URESP_DOOROPEN_INTERVALS = USFUN.SETDOORINTERVALS;

        /// <summary>
        /// Bit flags OR-ed together in HeartBeatReq.type. For example, a type of 0b100010 means
        /// HASDATA and ISVIS. The two SD bits are masked together and cast to the SD-state enum.
        /// </summary>
        public const byte HBTYPE_NORMAL = 0;
        public const byte HBTYPE_RESET = 0b1;
        public const byte HBTYPE_HASDATA = 0b10;
        public const byte HBTYPE_SDFAILED = 0b100;
        public const byte HBTYPE_SDINITIALIZED = 0b1000;
        public const byte HBTYPE_SDWRITEFAILED = 0b10000;
        public const byte HBTYPE_ISVIS = 0b100000;
        #endregion

        #region private fields
        /// <summary>
        /// The single socket that both receives and sends, so replies and requests leave from the
        /// bound server endpoint.
        /// </summary>
        UdpClient listener;
        /// <summary>
        /// Per-controller state keyed by serial number. The array comparer makes lookups go by
        /// content, so a freshly parsed header array finds the existing entry. Entries are added by
        /// ProcessData or UpdateControllerInfos and are never removed here.
        /// </summary>
        ConcurrentDictionary<byte[], ControllerInfo> controllerinfos = new ConcurrentDictionary<byte[], ControllerInfo>(new ArrayEqualityComparer<byte>());
        /// <summary>
        /// Pending request/reply waits, at most one per controller serial number. SendBytesAndWait
        /// adds and removes them, and ProcessData completes them.
        /// </summary>
        ConcurrentDictionary<byte[], WaitingForReply> waitings = new ConcurrentDictionary<byte[], WaitingForReply>(new ArrayEqualityComparer<byte>());
        /// <summary>
        /// Where fault reports go; read when the listener starts, as Mono's configuration is not
        /// safe to read from several threads at once.
        /// </summary>
        readonly string bugtrackerurl = System.Configuration.ConfigurationManager.AppSettings["BugTrackerUrl"];
        #endregion

        #region constructor
        internal LantavexListener(IPEndPoint endPoint)
        {
            // Binds the socket at once; UdpClient throws a SocketException if the endpoint cannot
            // be bound.
            listener = new UdpClient(endPoint);
        }
        #endregion

        #region public methods
        public Task<UdpReceiveResult> ReceiveData()
        {
            // Returns one datagram per call; each result is meant for one ProcessData call.
            return listener.ReceiveAsync();
        }
        #endregion

        #region public helpers
        /// <summary>
        /// Decides whether a controller's nonce is new and updates the stored nonce in place. The
        /// restart counter is compared first, then ard_msg, which must be strictly greater within
        /// the same restart. Example with stored restart 3 and ard_msg 10: (3,10) is Duplicate,
        /// (3,9) is TooOld, (3,11) is OK and stores 11, (4,1) is OK after zeroing the counters, and
        /// (2,50) is TooOld.
        /// </summary>
        internal static NonceTestResult NonceTest(ControllerInfo controllerInfo, Nonce nonce)
        {
            if (controllerInfo.Nonce.restart > nonce.restart)
                return NonceTestResult.TooOld;
            if (controllerInfo.Nonce.restart < nonce.restart)
            {
                // A higher restart counter means the controller started over, so every counter is
                // zeroed before the incoming values are merged below.
                controllerInfo.Nonce.restart = nonce.restart;
                controllerInfo.Nonce.srv_tcp = controllerInfo.Nonce.srv_udp = controllerInfo.Nonce.ard_msg = 0;
            }
            else
            {
                // Within the same restart, an equal ard_msg is a repeat of the last message and a
                // smaller one is stale.
                if (controllerInfo.Nonce.ard_msg >= nonce.ard_msg)
                {
                    if (controllerInfo.Nonce.ard_msg > nonce.ard_msg)
                        return NonceTestResult.TooOld;
                    return NonceTestResult.Duplicate;
                }
            }
            // Taking the maximum keeps every counter from moving backwards. After a restart reset
            // the stored values are 0, so the incoming ones are taken as they are.
            controllerInfo.Nonce.ard_msg = Math.Max(nonce.ard_msg, controllerInfo.Nonce.ard_msg);
            controllerInfo.Nonce.srv_tcp = Math.Max(nonce.srv_tcp, controllerInfo.Nonce.srv_tcp);
            controllerInfo.Nonce.srv_udp = Math.Max(nonce.srv_udp, controllerInfo.Nonce.srv_udp);
            return NonceTestResult.OK;
        }
        #endregion

        #region private helpers

        /// <summary>
        /// Copies the first length ushorts as raw memory, two bytes each in the machine's byte
        /// order. For example, length 3 gives 6 bytes. Buffer.BlockCopy throws if length exceeds
        /// the array.
        /// </summary>
        byte[] ushortarray2bytearray(ushort[] data, int length)
        {
            byte[] ret = new byte[length * 2];
            Buffer.BlockCopy(data, 0, ret, 0, ret.Length);
            return ret;
        }
        #endregion

        #region processdata
        /// <summary>
        /// Handles one received datagram: parse, validate, nonce check, liveness update, then
        /// dispatch on header.Func. Heartbeat handling can block on controller replies, which are
        /// themselves delivered by other ProcessData calls.
        /// </summary>
        public async Task ProcessData(UdpReceiveResult data)
        {
            // Splits the buffer into header and payload. Packets that cannot be split are logged
            // as unparsable and dropped.
            if (!MilaLio.Utils.LantavexCommunicationUtils.TryParseMessage(data.Buffer, out var header, out var payload))
            {
                ReportDiscardedMessage(CSBeHereEFModel.MsgDiscardReason.CantParse);
                return; //do not process incorrect UDP packet
            }
            // Only OK continues. Bad format, source and length are all logged as CantParse, a bad
            // digest as DigestFailed, and an unknown state throws.
            switch (LantavexCommunicationUtils.ValidateMessage(data.Buffer, header, payload))
            {
                case MessageState.BadLantavex:
                    ReportDiscardedMessage(CSBeHereEFModel.MsgDiscardReason.CantParse);
                    return;
                case MessageState.BadSource:
                    ReportDiscardedMessage(CSBeHereEFModel.MsgDiscardReason.CantParse);
                    return;
                case MessageState.BadLength:
                    ReportDiscardedMessage(CSBeHereEFModel.MsgDiscardReason.CantParse);
                    return;
                case MessageState.BadDigest:
                    ReportDiscardedMessage(CSBeHereEFModel.MsgDiscardReason.DigestFailed);
                    return;
                case MessageState.OK:
                    break;
                default:
                    throw new InvalidOperationException("incorrect parse result");
            }


            // Captured before any database work, so stored access records carry the arrival time
            // rather than the time of writing.
            var requesttime = DateTime.Now;
            // The factory runs only for a serial number not yet known. The endpoint is refreshed
            // on every packet so replies follow the controller if its address changes.
            var ci = controllerinfos.GetOrAdd(header.serialnr, new Func<byte[], ControllerInfo>(cid => new ControllerInfo(data.RemoteEndPoint, cid)));
            ci.ip = data.RemoteEndPoint;
            // NonceTest has already updated ci.Nonce by the time the result is inspected.
            var nonceresult = NonceTest(ci, header.Nonce);
            switch (nonceresult)
            {
                case NonceTestResult.TooOld:
                    ReportDiscardedMessage(MsgDiscardReason.Accepted);
                    return; //do not process outdated message
                // Repeats are dropped without a log entry, unlike stale messages.
                case NonceTestResult.Duplicate:
                    return; //do not process the same message again
                case NonceTestResult.OK:
                    if (header.Nonce.restart > ci.Nonce.restart)
                    {
                        //controller was restarted
                        ci.Nonce.srv_tcp = ci.Nonce.srv_udp = ci.Nonce.ard_msg = 0;
                        ci.Nonce.restart = header.Nonce.restart;
                    }

                    // Marks the controller as alive for both reporting channels and records when
                    // it was last heard.
                    ci.lastmsgtime = requesttime;
                    ci.IsResponding_Lantavex = true;
                    ci.IsResponding_Mail = true;
                    break;
                default: throw new ApplicationException("unexpected nonce test result");
            }

            //proceed with processing
            #region local methods
            void ReportDiscardedMessage(CSBeHereEFModel.MsgDiscardReason reason)
            {
                // Logs the sender's address bytes and the whole datagram together with the reason.
                LantavexCommunicationLogging.ReportDiscardedMessage(data.RemoteEndPoint.Address.GetAddressBytes(), data.Buffer, reason);
            }

            // Answers a request with a RESP_RETCODE naming the request's function. Passing the
            // request nonce makes PrepareDataForSend echo its ard_msg, which ties the answer to
            // the request.
            async Task WriteMessage(ControllerInfo ci, UDPHeader respondingto, byte respcode)
            {
                await SendStructAsync(ci, URESP_RETCODE, new ResultCodes() { Operation = respondingto.Func, Code = respcode }, respondingto.Nonce);
            }

            // Completes the pending SendBytesAndWait for this controller when the result is for
            // the function it waits for. A result for another function, or one with nothing
            // waiting, throws out of ProcessData.
            void processwaitsignal(byte[] controllerid, ControllerResultType resulttype, byte fun, byte[] data)
            {
                if (waitings.TryGetValue(controllerid, out var waiting))
                {
                    if (waiting.waitingforfun == fun)
                    {
                        waiting.WaitEnding(resulttype, data);
                    }
                    else
                    {
                        throw new ApplicationException(
                            $"Waiting for {waiting.waitingforfun} from {BitConverter.ToString(controllerid)} (value {resulttype}), but received {fun}!");
                    }
                }
                else
                {
                    throw new ApplicationException($"Response to {fun} came from {BitConverter.ToString(controllerid)} (value {resulttype}), although nothing requested!");
                }
            }

            // Sends the result code and writes the access record in parallel. Granted access
            // answers 1 and records true, signal-only answers 3 and records a signal, and denied
            // or any other value answers 0 and records false.
            async Task ProcessAuthResult(CSBeHereEFModel.CanAccessResult canaccess, Action<bool> WriteAccess, Action WriteSignal)
            {
                switch (canaccess)
                {
                    case CanAccessResult.AccessGranted:
                        await Task.WhenAll(
                            WriteMessage(ci, header, URESP_WORKED),
                            Task.Run(() => WriteAccess(true)));
                        break;
                    case CanAccessResult.SignalOnly:
                        await Task.WhenAll(
                            WriteMessage(ci, header, URESP_SIGNAL),
                            Task.Run(WriteSignal));
                        break;
                    case CanAccessResult.AccessDenied:
                    default:
                        await Task.WhenAll(
                            WriteMessage(ci, header, URESP_UNKNOWN),
                            Task.Run(() => WriteAccess(false)));
                        break;
                }
            }

            // Device key is the controller serial followed by the gate bytes. For example, serial
            // 01-02 and gate 07 give 01-02-07. The access check is a synchronous database call, so
            // it runs on the thread pool.
            async Task ProcessWiegand26(ChipOnWiegand26 chipdata, byte? discardedbits, byte[] rawwieganddata)
            {
                byte[] devicedata = header.serialnr.Concat(chipdata.gate).ToArray();

                var canaccess = await Task.Run(() =>
                {
                    using CsbehereDbContext db = new CsbehereDbContext();
                    return db.canaccessnow_wiegand26(CSBeHereEFModel.DeviceTechId.WIEGAND_26, devicedata, chipdata.chipid);
                });


                // The access write replaces NaN timing statistics with 0 before storing them.
                await ProcessAuthResult(canaccess,
                    accepted => { using var db = new CsbehereDbContext(); AuthenticationMethods.WriteWiegand26AccessAndNotify(db, CSBeHereEFModel.DeviceTechId.WIEGAND_26, header.serialnr, devicedata, chipdata.chipid, requesttime, DateTime.Now, accepted, float.IsNaN(chipdata.meanDt) ? 0 : chipdata.meanDt, float.IsNaN(chipdata.bitStd) ? 0 : chipdata.bitStd, discardedbits, rawwieganddata, false, false); },
                    () => { using var db = new CsbehereDbContext(); AuthenticationMethods.WriteWiegand26SignalAndNotify(db, CSBeHereEFModel.DeviceTechId.WIEGAND_26, header.serialnr, devicedata, chipdata.chipid, requesttime, DateTime.Now, chipdata.meanDt, chipdata.bitStd, discardedbits, rawwieganddata, false, false); }
                    );
            };

            // Checks a full-length chip id and, on access, applies the settings of the button the
            // controller reports.
            async Task ProcessWiegandFullWithoutActivity(ChipOnWiegandFullWAct chipdata, byte? discardedbits, byte[] rawwieganddata)
            {
                var devicedata = header.serialnr.Concat(chipdata.gate).ToArray();
                // Keeps only the meaningful part of the fixed-size id buffer. For example, a
                // 10-byte buffer with chipidlength 7 yields its first 7 bytes.
                var chipbytes = chipdata.chipid.Take(chipdata.chipidlength).ToArray();
                var canaccess = await Task.Run(() =>
                {
                    using var db = new CsbehereDbContext();
                    return db.canaccessnow_fullrfid(DeviceTechId.WIEGAND_26, devicedata, chipbytes);
                });

                await ProcessAuthResult(canaccess,
                    acc =>
                    {
                        using var db = new CsbehereDbContext();
                        bool setactivity;
                        int? activityid, prevactivityid;
                        bool setarea;
                        int? areaid;
                        // An activity of 0xff means no button was pressed. Otherwise the matching
                        // wiegandbuttons row supplies activity and area settings, and a missing
                        // row leaves them unset. SingleOrDefault throws if two rows share the id.
                        if (chipdata.activity != 0xff)
                        {
                            var wbtn = db.wiegandbuttons.SingleOrDefault(a => a.wiegandid == chipdata.activity);
                            if (wbtn != null)
                            {
                                setactivity = wbtn.setactivity;
                                activityid = wbtn.activityid;
                                prevactivityid = wbtn.prevactivityid;
                                setarea = wbtn.setarea;
                                areaid = wbtn.areaid;

                            }
                            else
                            {
                                setactivity = false; activityid = prevactivityid = null; setarea = false; areaid = null;
                            }

                        }
                        else { setactivity = false; activityid = prevactivityid = null; setarea = false; areaid = null; }

                        AuthenticationMethods.WriteWiegandFullAccessAndNotify(
                            db, DeviceTechId.WIEGAND_26, header.serialnr, devicedata, chipbytes, requesttime, DateTime.Now, acc, chipdata.meanDt, chipdata.bitStd, discardedbits, rawwieganddata, false, false, setactivity, activityid, prevactivityid, setarea, areaid);
                    },
                    () =>
                    {
                        using var db = new CsbehereDbContext();
                        AuthenticationMethods.WriteWiegandFullSignalAndNotify(
                            db, DeviceTechId.WIEGAND_26, header.serialnr, devicedata, chipbytes, requesttime, DateTime.Now, chipdata.meanDt, chipdata.bitStd, discardedbits, rawwieganddata, false, false);
                    });
            };

            // Stores a corrupted chip reading, but only when serial plus gate matches an
            // authentdevice's keybinarydata1. Readings from unknown gates are dropped without a
            // record.
            async Task WriteMessageWithoutCorrectionAndSettings(WriteCorrupted crd, byte? discardedbits, byte[] rawwieganddata)
            {
                using var db = new CsbehereDbContext();
                var bid = ci.serialnr.Concat(crd.gate).ToArray();
                var adid = db.authentdevices.SingleOrDefault(ad => ad.keybinarydata1 == bid)?.authentdeviceid;
                if (adid != null)
                {
                    db.corruptedchipreadings.Add(new corruptedchipreading()
                    {
                        bytes = BitConverter.GetBytes(crd.rawData),
                        bitcount = crd.bitCount,
                        authentdeviceid = adid.Value,
                        standarddev = float.IsNaN(crd.std) ? null : (float?)crd.std,
                        meandt = crd.mean,

                        writetime = DateTime.Now,
                        discardedcount = discardedbits,
                        rawwieganddata = rawwieganddata,
                    });
                    db.SaveChanges();
                }
            }

            // Records that the controller reported a reset.
            void WriteHbCorrect()
            {
                using var db = new CsbehereDbContext();
                db.writecontrollerwakeup(header.serialnr);
            }

            // Runs synchronously, because SendBytesAndWait blocks until the controller answers
            // with its SD state counters. It is called through Task.Run from the heartbeat case.
            void WriteSdState()
            {
                var sdstate = Csbehere.Utils.NativeUtils.ByteArrayToStructure<SdStateData>(SendBytesAndWait(ci.serialnr, URESP_GET_SDSTATE, "GetSdEEPROM", new byte[0]));
                using var db = new CsbehereDbContext();
                var crr = db.controllers.Single(c => c.serialnr == ci.serialnr);
                // Counters are turned into timestamps as seconds after the code's fixed epoch.
                if (sdstate.auth_failcount > 0)
                {
                    discardedsdentry de = new discardedsdentry()
                    {
                        controllerid = crr.controllerid,
                        entrytype = CSBeHereEFModel.DiscardedSdEntryType.Authentication,
                        discardedcount = (int)sdstate.auth_failcount,
                        discardedfrom = new DateTime(2000, 1, 1).AddSeconds(sdstate.auth_firsttimefail),
                        discardedto = new DateTime(2000, 1, 1).AddSeconds(sdstate.auth_lasttimefail)
                    };
                    // The same failure window and count is inserted only once, so repeated reports
                    // of unchanged counters create no duplicate rows.
                    if (!db.discardedsdentries.Any(dse => dse.entrytype == de.entrytype && dse.discardedfrom == de.discardedfrom && dse.discardedto == de.discardedto && dse.discardedcount == de.discardedcount && dse.controllerid == de.controllerid))
                    {
                        db.discardedsdentries.Add(de);
                    }
                }
                if (sdstate.door_failcount > 0)
                {
                    discardedsdentry de = new discardedsdentry()
                    {
                        controllerid = crr.controllerid,
                        entrytype = CSBeHereEFModel.DiscardedSdEntryType.DoorState,
                        discardedcount = (int)sdstate.door_failcount,
                        discardedfrom = new DateTime(2000, 1, 1).AddSeconds(sdstate.door_firsttimefail),
                        discardedto = new DateTime(2000, 1, 1).AddSeconds(sdstate.door_lasttimefail)
                    };
                    if (!db.discardedsdentries.Any(dse => dse.entrytype == de.entrytype && dse.discardedfrom == de.discardedfrom && dse.discardedto == de.discardedto && dse.discardedcount == de.discardedcount && dse.controllerid == de.controllerid))
                    {
                        db.discardedsdentries.Add(de);
                    }
                }
                // Acknowledges the SD state read with code 1 while saving, and blocks until both
                // finish.
                Task.WaitAll(
                    SendStructAsync(ci, URESP_RETCODE, new ResultCodes() { Operation = URESP_GET_SDSTATE, Code = 1 })
                    , db.SaveChangesAsync()
                    );
            }
            #endregion
            // Dispatches on the function code. Cases that answer a request do so with a result
            // code. The RESP_RETCODE case returns directly once a wait is completed.
            switch (header.Func)
            {
                case URESP_DATE_RQ:
                    {
                        var time = DateTime.Now;
                        // Seconds since the epoch go in current_time and the millisecond part in
                        // fraction_ms. For example, 10.250 s past a whole second pair gives
                        // fraction_ms 250.
                        var respTask = SendStructAsync<TimeSyncPacket>(ci, URESP_DATE, new TimeSyncPacket()
                        {
                            fraction_ms = (uint)time.Millisecond,
                            current_time = (uint)(time - new DateTime(2000, 1, 1)).TotalSeconds
                        });
                        // Both answers start now and are awaited later, so the flag parsing below
                        // overlaps with the sending.
                        var respTask2 = SendStructAsync(ci, URESP_DOOROPEN_INTERVALS, ci.GetOpenDoorIntervals());
                        var hbreq = Csbehere.Utils.NativeUtils.ByteArrayToStructure<HeartBeatReq>(payload);
                        // Keeps only the two SD bits. For example, type 0b1011 becomes 0b1000
                        // before the cast.
                        ci.sdstate = (ArduinoSdState)(byte)(hbreq.type & (HBTYPE_SDFAILED | HBTYPE_SDINITIALIZED));
                        ci.hasdata = (hbreq.type & HBTYPE_HASDATA) != 0;
                        ci.isvis = (hbreq.type & HBTYPE_ISVIS) != 0;

                        // Any non-zero SD state other than Initialized triggers a mail, limited to
                        // one per day by TryReportMissingSD.
                        if (ci.sdstate != ArduinoSdState.Initialized && (byte)ci.sdstate != 0b00000000)
                            TryReportMissingSD(ci);

                        // A reset heartbeat also records the wakeup. Failures of that write are
                        // logged, not thrown.
                        if ((hbreq.type & HBTYPE_RESET) != 0)
                        {
                            await Task.WhenAll(respTask, respTask2,
                                Task.Run(WriteHbCorrect).ContinueWith(t => { if (t.IsFaulted) EventLogWriter.WriteError(t.Exception.ToString()); }));
                        }
                        else
                        {
                            await Task.WhenAll(respTask, respTask2);
                        }
                        // The sends may have finished already, and the receive loop must not run
                        // what follows: it waits for the controller's replies.
                        await Task.Yield();
                        // Pending offline data is pulled from the controller unless a download
                        // failed within the last 5 minutes. For example, after a failure at 10:00,
                        // a heartbeat at 10:03 skips the pull and one at 10:06 retries it.
                        if ((hbreq.type & HBTYPE_HASDATA) != 0)
                        {
                            if (ci.lastFailedSdDataDownload < DateTime.Now.AddMinutes(-5.0))
                            {
                                OfflineAuthorization.Authorizations.FromControllerSynchronized(ci);
                            }
                        }
                        // When the controller's signals are flagged dirty, this reads its public
                        // EEPROM, overwrites the four buzzer signals with the global settings and
                        // writes it back. Both calls block on controller replies.
                        using (var db = new CsbehereDbContext())
                        {
                            var cr = db.controllers.SingleOrDefault(c => c.serialnr == ci.serialnr);
                            if (cr != null && cr.signalsdirty.NotNullDefault())
                            {
                                var csg = db.csbehereglobals.Single();
                                var pubdata = this.GetPublicData(ci.serialnr);
                                if (pubdata.valid)
                                {
                                    pubdata.Buzzer.allowedsignal = csg.successsignal;
                                    pubdata.Buzzer.rejectedsignal = csg.failuresignal;
                                    pubdata.Buzzer.corruptedsignal = csg.corruptedsignal;
                                    pubdata.Buzzer.unknownsignal = csg.unknownsignal;
                                    try
                                    {
                                        this.SetPublicDataBytes(ci.serialnr, NativeUtils.StructureToByteArray(pubdata));
                                        // The dirty flag is cleared only after the write
                                        // succeeded, so a failed sync is retried on the next
                                        // heartbeat.
                                        cr.signalsdirty = false;
                                    }
                                    catch (ArduinoCommunicationException ce)
                                    {
                                        EventLogWriter.WriteError($"Syncing signals/sounds with arduino {string.Join("-", ci.serialnr)} failed:\n{ce.Message}");
                                    }
                                    db.SaveChanges();
                                }
                                else
                                {
                                    EventLogWriter.WriteError($"Syncing signals/sounds with arduino {string.Join("-", ci.serialnr)} impossible - public data is not valid!");
                                }
                            }
                        }

                        // The controller reports failed SD writes, so its SD state counters are
                        // fetched and stored. Errors are logged.
                        if ((hbreq.type & HBTYPE_SDWRITEFAILED) != 0)
                        {
                            await Task.Run(WriteSdState)
                                .ContinueWith(t => { if (t.IsFaulted) EventLogWriter.WriteError(t.Exception.ToString()); });
                        }
                    }
                    break;
                // Plain 26-bit read without raw samples or discarded-bit count.
                case URESP_WIEGAND26_RQ:
                    {
                        var chipdata = NativeUtils.ByteArrayToStructure<ChipOnWiegand26>(payload);
                        await ProcessWiegand26(chipdata, null, null);
                    }
                    break;
                // Raw variant that also carries the discarded bit count and raw samples, stored as
                // bytes.
                case URESP_WIEGAND26RAW_RQ:
                    {
                        var rawchipdata = NativeUtils.ByteArrayToStructure<ChipOnWiegand26Raw>(payload);
                        await ProcessWiegand26(rawchipdata.basedata, rawchipdata.discardedbits, ushortarray2bytearray(rawchipdata.rawdata, rawchipdata.rawdatacount));
                    }
                    break;
                // A controller's answer to a server request; the code selects how the pending wait
                // ends.
                case URESP_RETCODE:
                    var param = Csbehere.Utils.NativeUtils.ByteArrayToStructure<ResultCodeResp>(payload);
                    if (param.Code == 1)
                    {
                        processwaitsignal(header.serialnr, ControllerResultType.Succeeded, param.Func, payload);
                        return;
                    }
                    else if (param.Code == 2)
                    {
                        processwaitsignal(header.serialnr, ControllerResultType.Failed, param.Func, payload);
                        return;
                    }
                    else if (param.Code == 0)
                    {
                        // Code 0 for door intervals is not tied to any wait, because those are
                        // sent without waiting. It only marks the controller with
                        // SetDoorStateUnsupported.
                        if (param.Func == URESP_DOOROPEN_INTERVALS)
                        {
                            ci.SetDoorStateUnsupported = true;
                        }
                        else
                        {
                            processwaitsignal(header.serialnr, ControllerResultType.Unknown, param.Func, payload);
                            return;
                        }
                        break;
                    }
                    else
                    {
                        // Codes other than 0, 1 and 2 throw.
                        throw new ApplicationException($"Got unexpected code {param.Code} from {BitConverter.ToString(header.serialnr)} with URESP_RETCODE!");
                    }
                // Stores a chip reading the controller could not decode, without raw data.
                case URESP_WRITE_CORRUPTED:
                    {
                        var param2 = Csbehere.Utils.NativeUtils.ByteArrayToStructure<WriteCorrupted>(payload);
                        await WriteMessageWithoutCorrectionAndSettings(param2, null, null);
                    }
                    break;
                // Same as the plain corrupted reading, plus the discarded bit count and raw
                // samples.
                case URESP_WRITE_CORRUPTEDRAW:
                    {
                        var param2 = Csbehere.Utils.NativeUtils.ByteArrayToStructure<WriteCorruptedRaw>(payload);
                        await WriteMessageWithoutCorrectionAndSettings(param2.basedata, param2.discardedbits, ushortarray2bytearray(param2.rawdata, param2.rawdatacount));
                    }
                    break;
                // Acknowledges the door state and stores it in parallel. The hardware time is
                // counted in seconds from OfflineConstants.ClockEpoch.
                case URESP_DOOR_STATE:
                    DoorStateReq doorstate = Csbehere.Utils.NativeUtils.ByteArrayToStructure<DoorStateReq>(payload);
                    await Task.WhenAll(
                        WriteMessage(ci, header, URESP_WORKED),
                        Task.Run(() =>
                        {
                            using var db = new CsbehereDbContext();
                            db.controllerdoorstates.Add(new controllerdoorstate()
                            {
                                automated = false,
                                dbwritetime = DateTime.Now,
                                doorstate = (CSBeHereEFModel.DoorState)(int)doorstate.state,
                                hwwritetime = OfflineAuthorization.OfflineConstants.ClockEpoch.AddSeconds(doorstate.time),
                                controller = db.controllers.Single(c => c.serialnr == ci.serialnr)
                            });
                            db.SaveChanges();
                        }));
                    break;
                case URESP_FAULT_REPORT:
                    // The text after the first 5 payload bytes is read as ASCII. For example, a
                    // 25-byte payload gives a 20-character message.
                    FaultReq fault = Csbehere.Utils.NativeUtils.ByteArrayToStructure<FaultReq>(payload);
                    fault.message = Encoding.ASCII.GetString(payload, 5, payload.Length - 5);
                    var decodedfaulttime = new DateTime(2000, 1, 1).AddSeconds(fault.time);
                    Console.WriteLine($"{decodedfaulttime} {fault.message}");
                    // Acknowledges the fault, stores it in the controller's log and posts a report
                    // to the configured bug tracker, all in parallel.
                    await Task.WhenAll(
                        WriteMessage(ci, header, URESP_WORKED),
                        Task.Run(() =>
                        {
                            using var db = new CsbehereDbContext();
                            db.controllers.Single(c => c.serialnr == ci.serialnr).controllerlogs.Add(new controllerlog()
                            {
                                occuredat = decodedfaulttime,
                                severity = (CSBeHereEFModel.ArduinoSeverityLevel)(int)fault.type,
                                message = fault.message
                            });
                            db.SaveChanges();
                        }),
                        Task.Run(() =>
                        {
                            // The report body gathers machine name, assembly and file versions,
                            // controller serial, time, severity and message.
                            var sb = new StringBuilder();
                            sb.AppendLine("MachineName: " + Environment.MachineName);
                            sb.AppendLine($"assemblyversion: {Assembly.GetExecutingAssembly().GetName().Version}");
                            sb.AppendLine("productversion: " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
                            sb.AppendLine("fileversion: " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
                            sb.AppendLine($"serialnr: {BitConverter.ToString(ci.serialnr)}");
                            sb.AppendLine($"occuredat: {decodedfaulttime}");
                            sb.AppendLine($"severity: {fault.type}");
                            sb.AppendLine("message: " + fault.message);
                            var http = new System.Net.Http.HttpClient();
                            // The post's .Result blocks the pool thread of this Task.Run until the
                            // response arrives. The short description has CR and LF replaced by
                            // spaces so it stays on one line.
                            var result = http.PostAsync(bugtrackerurl, new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string>() {
{"username", "<username>"},
{"password", "<password>"},
{
    "short_desc", fault.message.Replace('\r',' ').Replace('\n',' ')
},
{"comment", sb.ToString()},
{"projectid", "3"}
                            }))
                            .Result;
                            var result2 = result.Content.ReadAsStringAsync();
                        })
                        );
                    break;
                // MIVEZO reads are checked and recorded like the other chip types, without timing
                // statistics.
                case URESP_MIVEZO_RQ:
                    {
                        var chipdata = NativeUtils.ByteArrayToStructure<ChipOnMIVEZO>(payload);
                        byte[] devicedata = header.serialnr.Concat(chipdata.gate).ToArray();
                        await ProcessAuthResult(await Task.Run(() =>
                        {
                            using var db = new CsbehereDbContext();
                            return db.canaccessnow_mivezo(CSBeHereEFModel.DeviceTechId.WIEGAND_26, devicedata, chipdata.chipid);
                        }),
                        accepted =>
                        {
                            using var db = new CsbehereDbContext();
                            AuthenticationMethods.WriteMIVEZOAccessAndNotify(db, CSBeHereEFModel.DeviceTechId.WIEGAND_26, header.serialnr, devicedata, chipdata.chipid, requesttime, DateTime.Now, accepted, false, false);
                        },
                        () =>
                        {
                            using var db = new CsbehereDbContext();
                            AuthenticationMethods.WriteMIVEZOSignalAndNotify(db, CSBeHereEFModel.DeviceTechId.WIEGAND_26, header.serialnr, devicedata, chipdata.chipid, requesttime, DateTime.Now, false, false);
                        });
                    }
                    break;
                // Full-length read without a button, so no activity or area is set on access.
                case URESP_WIEGANDFULL_RQ:
                    {
                        var chipdata = NativeUtils.ByteArrayToStructure<ChipOnWiegandFull>(payload);
                        var devicedata = header.serialnr.Concat(chipdata.gate).ToArray();
                        var chipbytes = chipdata.chipid.Take(chipdata.chipidlength).ToArray();
                        await ProcessAuthResult(await Task.Run(() =>
                        {
                            using var db = new CsbehereDbContext();
                            return db.canaccessnow_fullrfid(CSBeHereEFModel.DeviceTechId.WIEGAND_26, devicedata, chipbytes);
                        }),
                            acc => { using var db = new CsbehereDbContext(); AuthenticationMethods.WriteWiegandFullAccessAndNotify(db, CSBeHereEFModel.DeviceTechId.WIEGAND_26, header.serialnr, devicedata, chipbytes, requesttime, DateTime.Now, acc, chipdata.meanDt, chipdata.bitStd, null, null, false, false, false, null, null, false, null); },
                            () => { using var db = new CsbehereDbContext(); AuthenticationMethods.WriteWiegandFullSignalAndNotify(db, CSBeHereEFModel.DeviceTechId.WIEGAND_26, header.serialnr, devicedata, chipbytes, requesttime, DateTime.Now, chipdata.meanDt, chipdata.bitStd, null, null, false, false); }
                            );
                    }
                    break;
                // Full-length read with a button but without raw data.
                case URESP_WIEGANDFULL_RQACT:
                    {
                        var chipdata = NativeUtils.ByteArrayToStructure<ChipOnWiegandFullWAct>(payload);
                        await ProcessWiegandFullWithoutActivity(chipdata, null, null);
                    }
                    break;
                // Full-length read with a button, plus the discarded bit count and raw samples.
                case URESP_WIEGANDFULLRAW_RQACT:
                    {
                        var rawchipdata = NativeUtils.ByteArrayToStructure<ChipOnWiegandFullWActRaw>(payload);

                        await ProcessWiegandFullWithoutActivity(rawchipdata.basedata, rawchipdata.discardedbits, ushortarray2bytearray(rawchipdata.rawdata, rawchipdata.rawdatacount));
                    }
                    break;
                default:
                    // Any other function code is taken as the direct reply to a pending
                    // SendBytesAndWait, for example the data of a public EEPROM read. With no wait
                    // pending, the packet is ignored.
                    if (waitings.TryGetValue(ci.serialnr, out var waiting))
                    {
                        if (waiting.waitingforfun == header.Func)
                        {
                            waiting.WaitEnding(ControllerResultType.Succeeded, payload);
                        }
                        else
                        {
                            throw new ApplicationException(
                                $"Waiting for {waiting.waitingforfun} from {BitConverter.ToString(ci.serialnr)}, but received {header.Func}!");
                        }
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Sends at most one missing-SD mail per controller per day. The report time is set before
        /// sending, so a send that throws also suppresses mails for a day. It returns true whenever
        /// no exception occurred, whether or not a mail was sent.
        /// </summary>
        private static bool TryReportMissingSD(ControllerInfo ci)
        {
            string email;
            if (ci.SDMissingReportedAt < DateTime.Now.AddDays(-1))
            {
                try
                {
                    using (var db = new CsbehereDbContext())
                    {
                        // Only controllers with a report address configured get a mail.
                        var controller = ci.FindController(db);
                        if (controller != null && !string.IsNullOrEmpty(controller.reportmissingsdemail))
                        {
                            email = controller.reportmissingsdemail;
                            ci.SDMissingReportedAt = DateTime.Now;
                            var smtpmain = db.smtpsettings.Single();
                            using var sc = smtpmain.CreateClient();
                            var msg = smtpmain.GetMessage(email);
                            msg.Body = msg.Subject = $"CsBehere: Inicializace SD karty zařízení {ci.name}({BitConverter.ToString(ci.serialnr)}) selhala";
                            sc.Send(msg);
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    EventLogWriter.WriteError(ex.ToString());
                }
            }
            return false;
        }

        #region public members
        public void Close()
        {
            // Closing the socket ends sending and receiving for this listener.
            listener.Close();
        }

        /// <summary>
        /// sends bytes to the controller and waits for its reply
        /// </summary>
        byte[] SendBytesAndWait(byte[] controller, byte fun, string name, byte[] bytes, int millisecondsTimeout = 5000)
        {
            // Controllers known only from UpdateControllerInfos have no endpoint until they send a
            // packet, so requests to them fail here.
            if (!this.controllerinfos.TryGetValue(controller, out var ci) || ci.ip == null)
            {
                throw new ControllerNotConnectedException("Controller currently not (yet) connected to server. Server restarted a few moments ago?");
            }
            var wfr = new WaitingForReply(fun);
            // Only one outstanding request per controller is allowed. A second concurrent request
            // fails immediately instead of stealing the first one's reply.
            if (!this.waitings.TryAdd(controller, wfr))
            {
                throw new ArduinoCommunicationException($"Trying to start wait on {BitConverter.ToString(controller)} for answer to {name}, although already waiting for something?!");
            }
            try
            {
                // Builds a signed packet with a fresh srv_udp counter, logs it in the background
                // and sends it synchronously.
                var (data, endpoint) = PrepareDataForSend(ci, fun, bytes);
                LantavexCommunicationLogging.SaveSentData_Background(data, endpoint);
                listener.Send(data, data.Length, endpoint);

                // Blocks the calling thread until ProcessData completes the wait or the timeout
                // passes (5000 ms by default). Only Succeeded returns data; every other outcome
                // throws.
                if (wfr.Wait(millisecondsTimeout, out var resulttype, out var result))
                {
                    switch (resulttype)
                    {
                        case ControllerResultType.Unknown:
                            throw new ArduinoCommunicationException($"{name} ended with UNKNOWN!");

                        case ControllerResultType.Succeeded:
                            return result!;


                        case ControllerResultType.Failed:
                            throw new ArduinoCommunicationException($"{name} ended with FAILED!");

                        default: throw new ArduinoCommunicationException($"{name} ended with unexpected value!");
                    }

                }
                else
                {
                    throw new ArduinoCommunicationException($"{name} ended with timeout.");
                }
            }
            finally
            {
                // Removal runs on every path, so the next request to this controller can register
                // its wait.
                if (!this.waitings.TryRemove(controller, out var removed))
                {
                    throw new ApplicationException($"Could not remove waiting to {name} on {BitConverter.ToString(controller)} from waiting list...");
                }
            }
        }

        /// <summary>
        /// The reply data is discarded; a failed or missing reply surfaces as an exception.
        /// </summary>
        public void OpenDoor(byte[] controller, OpenDoorReq req) =>
            SendBytesAndWait(controller, URESP_DOOROPEN, "OpenDoor", NativeUtils.StructureToByteArray(req));

        public void OpenDoorExt(byte[] controller, OpenDoorExtReq req) =>
    SendBytesAndWait(controller, URESP_DOOROPEN, "OpenDoorExt", NativeUtils.StructureToByteArray(req));

        /// <summary>
        /// Sends an empty payload and returns the controller's raw public EEPROM bytes.
        /// </summary>
        internal byte[] GetPublicDataBytes(byte[] controller) =>
            SendBytesAndWait(controller, URESP_GET_PUBLICEEPROM, "GetPubEEPROM", new byte[0]);

        /// <summary>
        /// Parses the EEPROM bytes into PubData; the heartbeat case checks its valid flag before
        /// use.
        /// </summary>
        public PubData GetPublicData(byte[] controller) =>
            PubData.FromBytes(this.GetPublicDataBytes(controller));

        /// <summary>
        /// Writes the given bytes as the controller's public EEPROM and waits for the
        /// acknowledgement.
        /// </summary>
        public void SetPublicDataBytes(byte[] controller, byte[] pubData) =>
            SendBytesAndWait(controller, URESP_SET_PUBLICEEPROM, "SetPubEEPROM", pubData);

        #region private helpers

        /// <summary>
        /// Builds a signed packet. srv_udp is incremented for every packet, so each one carries a
        /// new nonce. When replying, ard_msg is replaced by the request's counter. The digest is
        /// computed over the serialised header plus payload and then stored in the header, which is
        /// serialised again.
        /// </summary>
        private static (byte[], IPEndPoint) PrepareDataForSend(ControllerInfo ci, byte func, byte[] payload, Nonce? replyingto = null)
        {
            //prepare data
            var endpoint = ci.ip ?? throw new ArgumentException("attempt to send message to unconnected controller");
            ci.Nonce.srv_udp++;
            // Convert.ToUInt16 throws OverflowException for payloads over 65535 bytes. An 8-byte
            // payload gives Length 8.
            UDPHeader header = new UDPHeader() { Nonce = ci.Nonce, serialnr = ci.serialnr, Func = func, Length = Convert.ToUInt16(payload.Length) };
            if (replyingto.HasValue)
            {
                header.Nonce.ard_msg = replyingto.Value.ard_msg;
            }
            header.digest = LantavexCommunicationUtils.ComputeDigestForBytes(NativeUtils.StructureToByteArray(header).Concat(payload).ToArray());

            return (NativeUtils.StructureToByteArray(header).Concat(payload).ToArray(), endpoint);
        }

        /// <summary>
        /// Serialises the struct, logs the packet in the background and sends it without waiting
        /// for any reply.
        /// </summary>
        private async Task SendStructAsync<T>(ControllerInfo ci, byte func, T data, Nonce? replyingto = null) where T : struct
        {
            var (arr, ep) = PrepareDataForSend(ci, func, NativeUtils.StructureToByteArray(data), replyingto);
            LantavexCommunicationLogging.SaveSentData_Background(arr, ep);
            await this.listener.SendAsync(arr, arr.Length, ep);
        }
        #endregion
        internal bool TryGetControllerInfo(byte[] controller, out ControllerInfo ci)
        {
            // Looks up by content, so any array with the same serial bytes matches.
            return this.controllerinfos.TryGetValue(controller, out ci);
        }


        /// <summary>
        /// Reporting flags are first cleared on every known controller, then set only for
        /// controllers in the list. Controllers missing from the list keep their entry but are no
        /// longer reported.
        /// </summary>
        internal void UpdateControllerInfos(List<controller> controllers)
        {
            foreach (var ci in this.controllerinfos)
            {
                ci.Value.DoReport_Lantavex = ci.Value.DoReport_Mail = false;
            }
            foreach (var controller in controllers)
            {
                // Controllers not yet heard from get an entry with a null endpoint, so their names
                // and flags are known before their first packet.
                var ci = this.controllerinfos.GetOrAdd(controller.serialnr, new Func<byte[], ControllerInfo>(s => new ControllerInfo(null, s)));
                ci.name = controller.name;
                ci.DoReport_Lantavex = controller.reportnotresponding;
                ci.DoReport_Mail = controller.notifyifoffline;
            }
        }


        /// <summary>
        /// Returns a snapshot list, so later changes to the dictionary do not affect callers
        /// iterating it.
        /// </summary>
        internal List<ControllerInfo> GetControllerInfos() => this.controllerinfos.Values.ToList();
        #endregion

        #region id sub-class definitions
        /// <summary>
        /// Outcome of NonceTest. Only OK lets ProcessData handle the message.
        /// </summary>
        internal enum NonceTestResult
        {
            OK = 0,
            Duplicate = 0b1,
            TooOld = 0b10
        }
        #endregion
    }
}
