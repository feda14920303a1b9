using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;

namespace brironex.Scheduling.Tasks
{
    /// <summary>
    /// Reports a controller that has sent nothing for NotRespondingAfter, once until it sends again
    /// (the listener sets IsResponding_* on every message): to the bug tracker when the controller
    /// is set to reportnotresponding, by mail to its report address when set to notifyifoffline.
    /// </summary>
    class NotRespondingControllers : AScheduledTask
    {
        static readonly TimeSpan NotRespondingAfter = TimeSpan.FromMinutes(5);

        public NotRespondingControllers() : base(TimeSpan.FromMinutes(1))
        {
        }

        protected override void ScheduledTask(DateTime executionStartedAt)
        {
            foreach (var ci in LantavexCommunication.GetAllControllersInfos().Where(ci => executionStartedAt - ci.lastmsgtime > NotRespondingAfter))
            {
                string text = $"CsBehere: Zařízení {ci.name} ({BitConverter.ToString(ci.serialnr)}) neodpovídá od {ci.lastmsgtime}";
                // The flag goes down before the report, so that a failing report is not repeated
                // every minute.
                if (ci.DoReport_Lantavex && ci.IsResponding_Lantavex)
                {
                    ci.IsResponding_Lantavex = false;
                    using var http = new HttpClient();
                    http.PostAsync(ConfigurationManager.AppSettings["BugTrackerUrl"], new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        { "username", "<username>" },
                        { "password", "<password>" },
                        { "short_desc", text },
                        { "comment", "MachineName: " + Environment.MachineName },
                        { "projectid", "3" }
                    })).Result.EnsureSuccessStatusCode();
                }
                if (ci.DoReport_Mail && ci.IsResponding_Mail)
                {
                    ci.IsResponding_Mail = false;
                    using var db = new CsbehereDbContext();
                    string email = ci.FindController(db)?.reportmissingsdemail;
                    if (!string.IsNullOrEmpty(email))
                    {
                        var smtpmain = db.smtpsettings.Single();
                        using var sc = smtpmain.CreateClient();
                        var msg = smtpmain.GetMessage(email);
                        msg.Body = msg.Subject = text;
                        sc.Send(msg);
                    }
                }
            }
        }
    }
}
