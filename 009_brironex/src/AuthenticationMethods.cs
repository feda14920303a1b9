/*
 * Each public method calls one database write procedure and passes the ids it returns either to
 * NotifyAccess or, for signals, straight to Notify. Access writes yield an authentication id and a
 * door opening id, and only the ids that are not null are notified. The person comes from the
 * caller for software, door and NFC writes, from the person key for terminal writes, and from the
 * written authentication for controller writes.
 */
using CSBeHereEFModel;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace brironex
{
    /// <summary>
    /// Writes an access, door opening or signal through the database procedures and tells the
    /// connected clients (CSBeHereNotificationService). inbackground sends the notification on a
    /// worker thread, so the caller does not wait for the clients; notifydooropening tells the door
    /// opening that the write recorded as well (a terminal's write records none).
    /// </summary>
    static class AuthenticationMethods
    {
        /// <summary>
        /// The task from Task.Run is not kept, so the caller neither waits for the notification nor
        /// sees an exception it throws.
        /// </summary>
        static void Notify(bool inbackground, Action notification)
        {
            if (inbackground)
                Task.Run(notification);
            else
                notification();
        }

        /// <summary>
        /// The lambda captures copies of the parameters, so a notification that runs later still
        /// sends the values given at this call.
        /// </summary>
        static void NotifyAccess((int? authenticationid, int? dooropening) ids, int? personid, bool inbackground, bool notifydooropening)
        {
            Notify(inbackground, () =>
            {
                if (ids.authenticationid.HasValue)
                    CSBeHereNotificationService.NotifyAuthentication(ids.authenticationid.Value, personid);
                // The authentication is notified whatever the flag says; a returned door opening
                // id is notified only when notifydooropening is true.
                if (notifydooropening && ids.dooropening.HasValue)
                    CSBeHereNotificationService.NotifyDoorOpening(ids.dooropening.Value, personid);
            });
        }

        /// <summary>
        /// A controller does not know whose chip it read; the written authentication does.
        /// </summary>
        static void NotifyControllerAccess(CsbehereDbContext db, (int? authenticationid, int? dooropening) ids, bool inbackground, bool notifydooropening)
        {
            // The person is read here, on the caller's thread, before the notification may move to
            // a worker thread, so db is not used from that thread; Single throws if no row has the
            // written authentication id, and without an id the person stays null.
            NotifyAccess(ids, ids.authenticationid.HasValue ? db.authentications.Where(a => a.authenticationid == ids.authenticationid.Value).Select(a => a.personid).Single() : null, inbackground, notifydooropening);
        }

        public static void WriteSWAccessAndNotify(CsbehereDbContext db, int authentdeviceid, AuthType authtype, int personid, DateTime requesttime, DateTime responsetime, bool accepted, bool inbackground, bool notifydooropening)
        {
            // The pair of ids from the write goes to NotifyAccess together with the person the
            // caller already knows.
            NotifyAccess(db.writeswaccess(authentdeviceid, authtype, personid, accepted, requesttime, responsetime), personid, inbackground, notifydooropening);
        }

        public static void WriteSWDoorOpenAndNotify(CsbehereDbContext db, int controllerid, int? personid, DateTime requesttime, DateTime responsetime, bool accepted, bool inbackground, bool notifydooropening)
        {
            // A door open write yields only a door opening id, so the authentication slot is null;
            // with notifydooropening false nothing is sent at all.
            NotifyAccess((null, db.writeswdooropen(controllerid, personid, accepted, requesttime, responsetime)), personid, inbackground, notifydooropening);
        }

        public static (int authenticationid, int? personid) WriteTerminalAccessAndNotify(CsbehereDbContext db, int terminalbuttonid, int personkeyid, DateTime requesttime, DateTime responsetime, bool accepted, bool inbackground)
        {
            // Find may answer from entities the context already tracks; an unknown person key
            // gives a null person id, which is still notified and returned.
            var written = (authenticationid: db.writeterminalaccess(terminalbuttonid, personkeyid, accepted, requesttime, responsetime), personid: db.personkeys.Find(personkeyid)?.personid);
            // A null door opening and a false flag mean that only the authentication is notified.
            NotifyAccess((written.authenticationid, null), written.personid, inbackground, false);
            return written;
        }

        public static void WriteNfcAccessAndNotify(CsbehereDbContext db, int authentdeviceid, int personid, DateTime requesttime, DateTime responsetime, bool accepted, bool inbackground, bool notifydooropening)
        {
            NotifyAccess(db.writenfcaccess(authentdeviceid, personid, accepted, requesttime, responsetime), personid, inbackground, notifydooropening);
        }

        public static void WriteWiegand26AccessAndNotify(CsbehereDbContext db, DeviceTechId devicetechid, byte[] controllerserial, byte[] devicekey, byte[] wiegand26, DateTime requesttime, DateTime responsetime, bool accepted,
            float meanDt, float bitStd, byte? discardedbits, byte[] rawwieganddata, bool inbackground, bool notifydooropening)
        {
            // The timing statistics and raw Wiegand data go only into the write; the notification
            // needs just the returned ids.
            NotifyControllerAccess(db, db.writewiegand26access(devicetechid, controllerserial, devicekey, wiegand26, accepted, requesttime, responsetime, meanDt, bitStd, discardedbits, rawwieganddata), inbackground, notifydooropening);
        }

        public static void WriteWiegand26SignalAndNotify(CsbehereDbContext db, DeviceTechId devicetechid, byte[] controllerserial, byte[] devicekey, byte[] wiegand26, DateTime requesttime, DateTime responsetime,
            float meanDt, float bitStd, byte? discardedbits, byte[] rawwieganddata, bool inbackground, bool notifydooropening)
        {
            // Signal writes take no accepted flag, and the signal is notified with a null person.
            int signalid = db.writewiegand26signal(devicetechid, controllerserial, devicekey, wiegand26, requesttime, responsetime, meanDt, bitStd, discardedbits, rawwieganddata);
            Notify(inbackground, () => CSBeHereNotificationService.NotifySignal(signalid, null));
        }

        public static void WriteWiegandFullAccessAndNotify(CsbehereDbContext db, DeviceTechId devicetechid, byte[] controllerserial, byte[] devicekey, byte[] fullrfid, DateTime requesttime, DateTime responsetime, bool accepted,
            float meanDt, float bitStd, byte? discardedbits, byte[] rawwieganddata, bool inbackground, bool notifydooropening,
            bool setactivity, int? activityid, int? prevactivityid, bool setarea, int? areaid)
        {
            // The argument order differs from writewiegand26access: here the request and response
            // times follow the raw Wiegand data, and the activity and area arguments come last.
            NotifyControllerAccess(db, db.writefullrfidaccess(devicetechid, controllerserial, devicekey, fullrfid, accepted, meanDt, bitStd, discardedbits, rawwieganddata, requesttime, responsetime,
                setactivity, activityid, prevactivityid, setarea, areaid), inbackground, notifydooropening);
        }

        public static void WriteWiegandFullSignalAndNotify(CsbehereDbContext db, DeviceTechId devicetechid, byte[] controllerserial, byte[] devicekey, byte[] fullrfid, DateTime requesttime, DateTime responsetime,
            float meanDt, float bitStd, byte? discardedbits, byte[] rawwieganddata, bool inbackground, bool notifydooropening)
        {
            // As with the other signals, only the signal id is sent, with no person.
            int signalid = db.writefullrfidsignal(devicetechid, controllerserial, devicekey, fullrfid, requesttime, responsetime, meanDt, bitStd, discardedbits, rawwieganddata);
            Notify(inbackground, () => CSBeHereNotificationService.NotifySignal(signalid, null));
        }

        public static void WriteMIVEZOAccessAndNotify(CsbehereDbContext db, DeviceTechId devicetechid, byte[] controllerserial, byte[] devicekey, uint viscode, DateTime requesttime, DateTime responsetime, bool accepted, bool inbackground, bool notifydooropening)
        {
            // The VIS code goes to the procedure as an unsigned number rather than a byte array;
            // the person again comes from the written authentication.
            NotifyControllerAccess(db, db.writevisaccess(devicetechid, controllerserial, devicekey, viscode, accepted, requesttime, responsetime), inbackground, notifydooropening);
        }

        public static void WriteMIVEZOSignalAndNotify(CsbehereDbContext db, DeviceTechId devicetechid, byte[] controllerserial, byte[] devicekey, uint viscode, DateTime requesttime, DateTime responsetime, bool inbackground, bool notifydooropening)
        {
            // This signal write takes none of the timing statistics or raw data that the Wiegand
            // signal writes take.
            int signalid = db.writevissignal(devicetechid, controllerserial, devicekey, viscode, requesttime, responsetime);
            Notify(inbackground, () => CSBeHereNotificationService.NotifySignal(signalid, null));
        }
    }
}
