/*
 * Tracks connected duplex clients in a static dictionary, shared by all service instances and
 * keyed by callback channel, and pushes authentication, signal, door-opening, text and kick
 * notifications to them. A client registers with OpenSession, which turns its logged-in user into
 * a CallbackInfo holding the person ids it may be notified about. CloseSession, or a channel that
 * closes or faults, removes it. Each Notify method picks recipients under the dictionary lock and
 * calls them after releasing it. It increments the failure count of each callback that throws,
 * then drops callbacks that have failed more than five times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CSBeHereEFModel;
using MilaLio.Utils;

namespace brironex
{
    public class CSBeHereNotificationService : ICSBeHereNotificationService
    {
        /// <summary>
        /// Set when this service object is constructed, so GetConnectionLifeTime measures from
        /// here. The static CreatedAt is set once per type initialization and feeds
        /// GetServerLifeTime.
        /// </summary>
        DateTime InstantiedAt = DateTime.Now;
        /// <summary>
        /// Every read or change of this dictionary locks on it, because static Notify methods and
        /// per-session calls can run on different threads.
        /// </summary>
        static Dictionary<ICSBeHereNotificationCallback, CallbackInfo> Callbacks = new Dictionary<ICSBeHereNotificationCallback, CallbackInfo>();
        static DateTime CreatedAt = DateTime.Now;

        /// <summary>
        /// Per-callback recipient filter, computed once at registration into readonly fields.
        /// Notify methods match an event's person id against notificationpersonids, unknown-person
        /// events against notificationsfromunknown, and targeted messages against loggedpersonid.
        /// </summary>
        private class CallbackInfo
        {
            public DateTime createdat = DateTime.Now;
            public readonly string name;
            /// <summary>
            /// Incremented outside the dictionary lock through the shared reference;
            /// RemoveTooOftenFailedCallbacks drops the entry once this exceeds 5.
            /// </summary>
            public int failcount = 0;
            public readonly int? loggedpersonid;
            public readonly bool notificationsfromunknown;
            public readonly HashSet<int> notificationpersonids;

            public CallbackInfo(string aname, IdentityProvider.LoggedUserInfo aloggeduser)
            {
                name = aname;
                // A NormalUser is looked up by nick. Single throws if no row or more than one row
                // matches, which aborts OpenSession before anything is registered.
                var loggeduser = aloggeduser as IdentityProvider.NormalUser;
                if (loggeduser != null)
                {
                    using (var ctx = new CsbehereDbContext())
                    {
                        var loggedinperson = ctx.persons.Single(p => p.nick == loggeduser.loggedinnick);
                        loggedpersonid = loggedinperson.personid;
                        notificationsfromunknown = loggedinperson.notifications_fromunknown;
                        // PersonUtils decides which people's events this user will receive.
                        notificationpersonids = PersonUtils.GetNotificationPersonsFor(ctx, loggedinperson);
                    }
                }
                else if (aloggeduser is IdentityProvider.SuperUser)
                {
                    // provided that the notificationpersonids are not used (and check only count of persons), this is correct
                    loggedpersonid = null;
                    // A SuperUser receives unknown-person events and events for every person id
                    // loaded at registration. Persons added later aren't in the set.
                    notificationsfromunknown = true;
                    using (var ctx = new CsbehereDbContext())
                    {
                        notificationpersonids = new HashSet<int>(ctx.persons.Select(p => p.personid));
                    }
                }
                else if (aloggeduser is IdentityProvider.Terminal)
                {
                    // A Terminal's empty set and false flag exclude it from every filtered
                    // notification; it can still receive OnKick from KickAll.
                    loggedpersonid = null;
                    notificationsfromunknown = false;
                    notificationpersonids = new HashSet<int>();
                }
                else
                {
                    // Any other user type makes OpenSession fail before the callback is added.
                    throw new Exception("Unsupported logged in user type");
                }
            }
        }
        
        /// <summary>
        /// Removes the entry when the session channel closes. Remove just returns false if
        /// CloseSession already took it out.
        /// </summary>
        void CallbackChannelClosed(object sender, EventArgs e)
        {
            var cb = sender as ICSBeHereNotificationCallback;
            lock (Callbacks)
            {
                Callbacks.Remove(cb);
            }
        }
        /// <summary>
        /// Same cleanup for a faulted channel, so a broken client stops being notified without
        /// waiting for five failed calls.
        /// </summary>
        void CallbackChannelFaulted(object sender, EventArgs e)
        {
            var cb = sender as ICSBeHereNotificationCallback;
            lock (Callbacks)
            {
                Callbacks.Remove(cb);
            }
        }

        /// <summary>
        /// Subscribes the channel handlers, then registers the callback with a filter derived from
        /// the current user. A second OpenSession on the same channel throws instead of replacing
        /// the entry.
        /// </summary>
        public void OpenSession(string name)
        {
            var callback = OperationContext.Current.GetCallbackChannel<ICSBeHereNotificationCallback>();
            OperationContext.Current.Channel.Faulted += CallbackChannelFaulted;
            OperationContext.Current.Channel.Closed += CallbackChannelClosed;

            lock (Callbacks)
            {
                if (Callbacks.ContainsKey(callback))
                {
                    throw new Exception("callback already registered");
                }
                
                Callbacks.Add(callback, new CallbackInfo(name, IdentityProvider.GetLoggedInUserInfo()));
            }
        }

        /// <summary>
        /// Throws if the callback isn't registered, for example after a second CloseSession or
        /// after a channel handler already removed it.
        /// </summary>
        public void CloseSession()
        {
            var callback = OperationContext.Current.GetCallbackChannel<ICSBeHereNotificationCallback>();
            lock (Callbacks)
            {
                if (!Callbacks.Remove(callback))
                {
                    throw new Exception("callback was not registered");
                }
            }
        }

        /// <summary>
        /// Returns one line per registered callback with its name, registration time and failure
        /// count.
        /// </summary>
        public string[] CallbackInfos()
        {
            lock (Callbacks)
            {
                return Callbacks.Values
                    .Select(cb => string.Format("{0} od {1}, {2}x chyboval", cb.name, cb.createdat, cb.failcount))
                    .ToArray();
            }
        }

        public TimeSpan GetConnectionLifeTime() => DateTime.Now.Subtract(InstantiedAt);
        public TimeSpan GetServerLifeTime() => DateTime.Now.Subtract(CreatedAt);

        /// <summary>
        /// ToList snapshots the matches first, because removing from a Dictionary while enumerating
        /// it throws. A callback is dropped on its sixth failure (failcount 6 &gt; 5).
        /// </summary>
        static void RemoveTooOftenFailedCallbacks()
        {
            lock (Callbacks)
            {
                foreach (var cb in Callbacks.Where(cb => cb.Value.failcount > 5).ToList())
                {
                    Callbacks.Remove(cb.Key);
                }
            }
        }
        
        /// <summary>
        /// Obecny user je kandidát na notifikace. Nyní: global superuser dostává VŠECHNO; uživatel, který expliticitně
        /// si nastavil, že chce dostávat i od jiných pak ty notifikace, a ostatní jen notifikace, které patří jemu.
        /// </summary>
        public static void NotifyAuthentication(int authenticationid, int? personid, ICSBeHereNotificationCallback skip = null)
        {
            // Recipients are chosen under the lock and called after it is released, so a slow
            // client doesn't block registration. With personid null, the event goes to callbacks
            // with notificationsfromunknown, such as superusers. With personid 7, it goes to
            // callbacks whose set contains 7, never to terminals. The skip callback is excluded in
            // both cases.
            List<KeyValuePair<ICSBeHereNotificationCallback, CallbackInfo>> tonotify;
            lock (Callbacks)
            {
                tonotify = Callbacks
                    .Where(cb => cb.Key != skip)
                    .Where(cb => (!personid.HasValue && cb.Value.notificationsfromunknown) // když nepoznám, pošlu to superadminovi
                                    || (personid.HasValue && cb.Value.notificationpersonids.Contains(personid.Value))) // poznám, pošlu to superadminovi i tomu, kdo to zná
                    .ToList();
            }

            foreach (var cb in tonotify)
            {
                try
                {
                    cb.Key.OnAuthentication(authenticationid);
                }
                catch
                {
                    // CallbackInfo is a class, so this updates the same instance still held in the
                    // dictionary.
                    cb.Value.failcount++;
                }
            }
            RemoveTooOftenFailedCallbacks();
        }

        /// <summary>
        /// Obecny user je kandidát na notifikace. Nyní: global superuser dostává VŠECHNO; uživatel, který expliticitně
        /// si nastavil, že chce dostávat i od jiných pak ty notifikace, a ostatní jen notifikace, které patří jemu.
        /// </summary>
        public static void NotifySignal(int signalid, int? personid, ICSBeHereNotificationCallback skip = null)
        {
            // Same recipient rule as NotifyAuthentication, delivering OnSignal.
            List<KeyValuePair<ICSBeHereNotificationCallback, CallbackInfo>> tonotify;
            lock (Callbacks)
            {
                tonotify = Callbacks
                    .Where(cb => cb.Key != skip)
                    .Where(cb => (!personid.HasValue && cb.Value.notificationsfromunknown) // když nepoznám, pošlu to superadminovi
                                    || (personid.HasValue && cb.Value.notificationpersonids.Contains(personid.Value))) // poznám, pošlu to superadminovi i tomu, kdo to zná
                    .ToList();
            }

            foreach (var cb in tonotify)
            {
                try
                {
                    cb.Key.OnSignal(signalid);
                }
                catch
                {
                    cb.Value.failcount++;
                }
            }
            RemoveTooOftenFailedCallbacks();
        }
        
        /// <summary>
        /// Shared delivery loop for both public NotifyOther overloads; failures are counted as in
        /// the other Notify methods.
        /// </summary>
        static void NotifyOther(string msg, IEnumerable<KeyValuePair<ICSBeHereNotificationCallback, CallbackInfo>> tonotify)
        {
            foreach (var cb in tonotify)
            {
                try
                {
                    cb.Key.OnOther(msg);
                }
                catch
                {
                    cb.Value.failcount++;
                }
            }
            RemoveTooOftenFailedCallbacks();
        }

        /// <summary>
        /// Without a person target, the message goes to every callback whose user receives
        /// unknown-person events.
        /// </summary>
        public static void NotifyOther(string msg, ICSBeHereNotificationCallback skip = null)
        {
            List<KeyValuePair<ICSBeHereNotificationCallback, CallbackInfo>> tonotify;
            lock (Callbacks)
            {
                tonotify = Callbacks
                    .Where(cb => cb.Key != skip)
                    .Where(cb => cb.Value.notificationsfromunknown)
                    .ToList();
            }
            NotifyOther(msg, tonotify);
        }

        /// <summary>
        /// Matches on the logged-in person id, so superusers and terminals, whose loggedpersonid is
        /// null, never receive these messages. No skip is applied.
        /// </summary>
        public static void NotifyOther(string msg, HashSet<int> notifypersonids)
        {
            List<KeyValuePair<ICSBeHereNotificationCallback, CallbackInfo>> tonotify;
            lock (Callbacks)
            {
                tonotify = Callbacks
                    .Where(cb => cb.Value.loggedpersonid.HasValue && notifypersonids.Contains(cb.Value.loggedpersonid.Value))
                    .ToList();
            }
            NotifyOther(msg, tonotify);
        }

        /// <summary>
        /// Snapshots the callbacks under the lock and calls OnKick on a background task, so the
        /// caller returns at once. Exceptions are swallowed, and entries are neither removed nor
        /// counted as failed.
        /// </summary>
        public void KickAll()
        {
            List<ICSBeHereNotificationCallback> cbList;
            lock (Callbacks)
            {
                cbList = Callbacks.Keys.ToList();
            }
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                foreach (var cb in cbList)
                {
                    try
                    {
                        cb.OnKick();
                    }
                    catch
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Obecny user je kandidát na notifikace. Nyní: global superuser dostává VŠECHNO; uživatel, který expliticitně
        /// si nastavil, že chce dostávat i od jiných pak ty notifikace, a ostatní jen notifikace, které patří jemu.
        /// </summary>
        public static void NotifyDoorOpening(int dooropeningid, int? personid, ICSBeHereNotificationCallback skip = null)
        {
            // Same recipient rule as NotifyAuthentication, delivering OnDoorOpening.
            List<KeyValuePair<ICSBeHereNotificationCallback, CallbackInfo>> tonotify;
            lock (Callbacks)
            {
                tonotify = Callbacks
                    .Where(cb => cb.Key != skip)
                    .Where(cb => (!personid.HasValue && cb.Value.notificationsfromunknown) // když nepoznám, pošlu to superadminovi
                                    || (personid.HasValue && cb.Value.notificationpersonids.Contains(personid.Value))) // poznám, pošlu to superadminovi i tomu, kdo to zná
                    .ToList();
            }

            foreach (var cb in tonotify)
            {
                try
                {
                    cb.Key.OnDoorOpening(dooropeningid);
                }
                catch
                {
                    cb.Value.failcount++;
                }
            }
            RemoveTooOftenFailedCallbacks();
        }
    }
}
