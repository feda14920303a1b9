using CSBeHereEFModel;
using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

namespace Csbehere.Utils
{
    /// <summary>
    /// Tells when a person's passes or vacations change in the database. The database here gives no
    /// query notifications, so each registration looks at the person's rows every few seconds and
    /// calls back (in a pool thread) with a data change when they differ from the last look.
    /// </summary>
    public static class DBStateMonitor
    {
        private static readonly TimeSpan Period = TimeSpan.FromSeconds(10);
        private static readonly ConcurrentBag<Timer> Timers = new ConcurrentBag<Timer>();

        public static void RegisterPresenceChanged(Action<SqlNotificationEventArgs> changed, int personid)
        {
            Watch(changed, ctx => string.Join(";",
                ctx.authentications.Count(a => a.personid == personid),
                ctx.authentications.Where(a => a.personid == personid).Max(a => (int?)a.authenticationid),
                ctx.authentications.Count(a => a.personid == personid && a.deletedwtcid != null),
                ctx.worktimechanges.Count(w => w.personid == personid),
                ctx.worktimechanges.Count(w => w.personid == personid && w.presauthid != null)));
        }

        public static void RegisterVacationChanged(Action<SqlNotificationEventArgs> changed, int personid)
        {
            Watch(changed, ctx => string.Join(";",
                ctx.vacations.Count(v => v.personduty.personid == personid),
                ctx.vacations.Where(v => v.personduty.personid == personid).Max(v => (int?)v.vacationid),
                ctx.vacations.Where(v => v.personduty.personid == personid).Max(v => v.lastchangedatat),
                ctx.vacations.Count(v => v.personduty.personid == personid && v.presauthid != null)));
        }

        private static void Watch(Action<SqlNotificationEventArgs> changed, Func<CsbehereDbContext, string> state)
        {
            string last = null;
            Timer timer = null;
            timer = new Timer(_ =>
            {
                string now;
                using (var ctx = new CsbehereDbContext())
                    now = state(ctx);
                if (last != null && now != last)
                    changed(new SqlNotificationEventArgs(SqlNotificationType.Change, SqlNotificationInfo.Update, SqlNotificationSource.Data));
                last = now;
                timer.Change(Period, Timeout.InfiniteTimeSpan);
            }, null, TimeSpan.Zero, Timeout.InfiniteTimeSpan);
            Timers.Add(timer);
        }
    }
}
