// Stands in for the bug tracker that the server's UDP listener posts a door controller's fault
// report to (appSettings BugTrackerUrl, a web form):
//   POST .../insert_bug.aspx  form fields username, password, short_desc, comment, projectid;
//        the bug is kept in Bugs and the answer is "OK:<its number>"
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace OutsideHosts
{
    public class BugTrackerStandIn : StandInServer
    {
        public List<Dictionary<string, string>> Bugs { get; } = new List<Dictionary<string, string>>();

        protected override void Handle(HttpListenerContext context)
        {
            if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/insert_bug.aspx"))
            {
                Reply(context, 404, "text/plain", "Not found");
                return;
            }
            // not System.Web's form parser: under Mono it puts the web configuration in place of
            // the program's for the whole process
            var form = ReadBody(context).Split('&').Select(f => f.Split(new[] { '=' }, 2))
                .ToDictionary(f => WebUtility.UrlDecode(f[0]), f => f.Length > 1 ? WebUtility.UrlDecode(f[1]) : "");
            if (!form.TryGetValue("short_desc", out var shortdesc) || shortdesc == "")
            {
                Reply(context, 400, "text/plain", "ERROR: short_desc is missing");
                return;
            }
            Bugs.Add(form);
            Reply(context, 200, "text/plain", "OK:" + Bugs.Count);
        }

    }
}
