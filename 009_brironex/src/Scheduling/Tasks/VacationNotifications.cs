/*
 * Drains, within one run, all the vacations that startvacationnotification hands out, one at a
 * time, using a single context for the whole run. Each vacation ends in one of the commit
 * procedures or stays uncommitted.
 */
using CSBeHereEFModel;
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;

namespace brironex.Scheduling.Tasks
{
    /// <summary>
    /// Mails each new vacation waiting for an authorization to the people who may change its
    /// person's vacations, each mail logged in personmaillog_blockpresence. A vacation authorized
    /// meanwhile, or with nobody to tell, is done without a mail; one whose mail failed stays
    /// uncommitted, so that startvacationnotification hands it out again an hour later.
    /// </summary>
    class VacationNotifications : AScheduledTask
    {
        public VacationNotifications() : base(TimeSpan.FromMinutes(1))
        {
        }

        protected override void ScheduledTask(DateTime executionStartedAt)
        {
            using var db = new CsbehereDbContext();
            while (true)
            {
                var id = new ObjectParameter("vacationid", typeof(int));
                db.startvacationnotification(id);
                // A DBNull output means nothing is waiting, and the run ends.
                if (id.Value is DBNull)
                    return;
                int vacationid = (int)id.Value;
                var vacation = db.vacations.Include(v => v.personduty.person).Include(v => v.activity).Single(v => v.vacationid == vacationid);
                // A vacation that is already authorized is committed without a mail.
                if (vacation.presauthid != null)
                {
                    db.commitvacationnotification_alreadyauthorized(vacationid);
                    continue;
                }
                int personid = vacation.personduty.personid;
                // Recipients are the people who see the person and may change their vacations, the
                // person excluded; each of their non-empty addresses gets a mail.
                var mails = db.visiblepersons.Where(vp => vp.relatedpersonid == personid && vp.masterpersonid != personid && vp.canchangevacations)
                    .SelectMany(vp => vp.masterperson.personmails).Where(pm => pm.mail != null && pm.mail != "").ToList();
                if (!mails.Any())
                {
                    db.commitvacationnotification_notfound(vacationid);
                    continue;
                }
                // Single throws unless smtpsettings holds exactly one row; the exception ends the
                // run with this vacation uncommitted.
                var smtpmain = db.smtpsettings.Single();
                string text = $"CsBehere: {vacation.personduty.person.firstnamelastname} - {vacation.activity.name} {vacation.datefrom:d} - {vacation.dateto:d} čeká na autorizaci";
                bool sent = true;
                foreach (var mail in mails)
                {
                    // The log row is added before the attempt, so every attempt is logged and a
                    // failure adds its message.
                    var log = db.personmaillog_blockpresence.Add(new personmaillog_blockpresence { personmailid = mail.personmailid, vacationid = vacationid, senddatetime = DateTime.Now });
                    try
                    {
                        using var sc = smtpmain.CreateClient();
                        var msg = smtpmain.GetMessage(mail.mail);
                        msg.Body = msg.Subject = text;
                        sc.Send(msg);
                    }
                    catch (Exception ex)
                    {
                        log.senderror = ex.Message;
                        // One failed mail does not stop the others; it only keeps the vacation
                        // from being committed.
                        sent = false;
                    }
                }
                // The log rows are saved whether every mail succeeded or not.
                db.SaveChanges();
                if (sent)
                    db.commitvacationnotification_finished(vacationid);
            }
        }
    }
}
