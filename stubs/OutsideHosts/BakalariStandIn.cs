// Stands in for the Bakaláři school register web API (REST/JSON, Basic authentication), as
// ImportExportLib.Bakalari.BakalariContext calls it with APIURL pointing at
// http://127.0.0.1:port/ (the base address must end with '/'):
//   GET  common/students[?Fields=a,b]  {"MessageType","Students":[person]}
//   GET  common/staff[?Fields=a,b]     {"MessageType","Staff":[person]}
//        person: {"ID","FirstName","LastName","Deleted","ClassName","ExtraItems":[{"Name","Value"}]},
//        ExtraItems holding only the fields asked for in Fields
//   POST access/new-passages  {"MessageType":"Access.NewPassages","Data":[passage]}; the passages
//        are kept in Passages; each needs UserID, UserType R/P/Z, DateAndTime yyyyMMddHHmmss,
//        Direction 1/0 and GateWay, as the contract in Presence.cs says
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OutsideHosts
{
    public class BakalariStandIn : StandInServer
    {
        public class Person
        {
            public string ID { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public bool Deleted { get; set; }
            public string ClassName { get; set; }
            public Dictionary<string, string> ExtraItems { get; } = new Dictionary<string, string>();
        }

        public class Passage
        {
            public string RecordID { get; set; }
            public string UserID { get; set; }
            public string UserType { get; set; }
            public string DateAndTime { get; set; }
            public string Direction { get; set; }
            public string GateWay { get; set; }
            public string PresenceChange { get; set; }
        }

        public string Login { get; set; }
        public string Password { get; set; }
        public List<Person> Students { get; } = new List<Person>();
        public List<Person> Staff { get; } = new List<Person>();
        public List<Passage> Passages { get; } = new List<Passage>();

        protected override void Handle(HttpListenerContext context)
        {
            var expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(Login + ":" + Password));
            if (context.Request.Headers["Authorization"] != expected)
            {
                Reply(context, 401, "text/plain", "Unauthorized");
                return;
            }
            var path = context.Request.Url.AbsolutePath;
            var method = context.Request.HttpMethod;
            if (method == "GET" && path.EndsWith("/common/students"))
                Reply(context, 200, "application/json", PeopleReply("Students", Students, context.Request.QueryString["Fields"]));
            else if (method == "GET" && path.EndsWith("/common/staff"))
                Reply(context, 200, "application/json", PeopleReply("Staff", Staff, context.Request.QueryString["Fields"]));
            else if (method == "POST" && path.EndsWith("/access/new-passages"))
                NewPassages(context);
            else
                Reply(context, 404, "text/plain", "Not found");
        }

        private static string PeopleReply(string name, List<Person> people, string fields)
        {
            var asked = (fields ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return new JObject
            {
                ["MessageType"] = "Common." + name,
                [name] = new JArray(people.Select(p => new JObject
                {
                    ["ID"] = p.ID,
                    ["FirstName"] = p.FirstName,
                    ["LastName"] = p.LastName,
                    ["Deleted"] = p.Deleted,
                    ["ClassName"] = p.ClassName,
                    ["ExtraItems"] = new JArray(p.ExtraItems.Where(i => asked.Contains(i.Key)).Select(i => new JObject { ["Name"] = i.Key, ["Value"] = i.Value })),
                })),
            }.ToString(Formatting.None);
        }

        private void NewPassages(HttpListenerContext context)
        {
            var request = JObject.Parse(ReadBody(context));
            if ((string)request["MessageType"] != "Access.NewPassages")
            {
                Reply(context, 400, "text/plain", "Unknown MessageType");
                return;
            }
            var passages = request["Data"].ToObject<List<Passage>>();
            var wrong = passages.FirstOrDefault(p => string.IsNullOrEmpty(p.UserID) || string.IsNullOrEmpty(p.GateWay)
                || (p.UserType != "R" && p.UserType != "P" && p.UserType != "Z")
                || (p.Direction != "0" && p.Direction != "1")
                || !DateTime.TryParseExact(p.DateAndTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _));
            if (wrong != null)
            {
                Reply(context, 400, "text/plain", "Invalid passage " + wrong.RecordID);
                return;
            }
            Passages.AddRange(passages);
            Reply(context, 200, "application/json", new JObject { ["MessageType"] = "Access.NewPassages", ["Count"] = passages.Count }.ToString(Formatting.None));
        }
    }
}
