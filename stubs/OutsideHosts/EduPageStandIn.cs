// Stands in for the EduPage school API (eduapi, XML), as CSBeHereEduPage.EduPageAccess calls it;
// served over plain HTTP at http://127.0.0.1:port/.../eduapi?apikey=KEY&cmd=...:
//   GET  cmd=getbasedata  <basedata><classes><class id name/></classes><teachers><teacher id firstname
//        lastname ekarty_t1 ekarty_t6/></teachers><students><student id firstname lastname classid
//        ekarty_t1 ekarty_t6/></students></basedata>
//   POST cmd=postbeeps    form field data=<beeps><beep time device studentid|teacherid type/></beeps>;
//        answers <result status="OK"/> and keeps the beeps in Beeps, or answers "Error: ..." and
//        keeps none
// A wrong apikey gets "Error: ...".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace OutsideHosts
{
    public class EduPageStandIn : StandInServer
    {
        public class Class
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }

        public class Teacher
        {
            public string Id { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string EkartyT1 { get; set; }
            public string EkartyT6 { get; set; }
        }

        public class Student
        {
            public string Id { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string ClassId { get; set; }
            public string EkartyT1 { get; set; }
            public string EkartyT6 { get; set; }
        }

        public class Beep
        {
            public DateTime Time { get; set; }
            public string Device { get; set; }
            public string StudentId { get; set; }
            public string TeacherId { get; set; }
            public string Type { get; set; }
        }

        public string ApiKey { get; set; }
        public List<Class> Classes { get; } = new List<Class>();
        public List<Teacher> Teachers { get; } = new List<Teacher>();
        public List<Student> Students { get; } = new List<Student>();
        public List<Beep> Beeps { get; } = new List<Beep>();

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            if (!request.Url.AbsolutePath.EndsWith("/eduapi"))
            {
                Reply(context, 404, "text/plain", "Not found");
                return;
            }
            if (request.QueryString["apikey"] != ApiKey)
            {
                Reply(context, 403, "text/plain", "Error: invalid apikey");
                return;
            }
            var cmd = request.HttpMethod + " " + request.QueryString["cmd"];
            if (cmd == "GET getbasedata")
                Reply(context, 200, "text/xml", BaseData().ToString());
            else if (cmd == "POST postbeeps")
                PostBeeps(context, FormField(ReadBody(context), "data"));
            else
                Reply(context, 400, "text/plain", "Error: unknown cmd");
        }

        private XElement BaseData() => new XElement("basedata",
            new XElement("classes", Classes.Select(c => new XElement("class",
                new XAttribute("id", c.Id), new XAttribute("name", c.Name ?? "")))),
            new XElement("teachers", Teachers.Select(t => new XElement("teacher",
                new XAttribute("id", t.Id), new XAttribute("firstname", t.FirstName ?? ""), new XAttribute("lastname", t.LastName ?? ""),
                new XAttribute("ekarty_t1", t.EkartyT1 ?? ""), new XAttribute("ekarty_t6", t.EkartyT6 ?? "")))),
            new XElement("students", Students.Select(s => new XElement("student",
                new XAttribute("id", s.Id), new XAttribute("firstname", s.FirstName ?? ""), new XAttribute("lastname", s.LastName ?? ""),
                new XAttribute("classid", s.ClassId ?? ""),
                new XAttribute("ekarty_t1", s.EkartyT1 ?? ""), new XAttribute("ekarty_t6", s.EkartyT6 ?? "")))));

        private static string FormField(string body, string name) => body.Split('&')
            .Select(p => p.Split(new[] { '=' }, 2))
            .Where(p => p.Length == 2 && WebUtility.UrlDecode(p[0]) == name)
            .Select(p => WebUtility.UrlDecode(p[1]))
            .FirstOrDefault();

        private void PostBeeps(HttpListenerContext context, string data)
        {
            if (data == null)
            {
                Reply(context, 400, "text/plain", "Error: no data");
                return;
            }
            var beeps = new List<Beep>();
            foreach (var b in XElement.Parse(data).Elements("beep"))
            {
                var beep = new Beep
                {
                    Device = (string)b.Attribute("device"),
                    StudentId = (string)b.Attribute("studentid"),
                    TeacherId = (string)b.Attribute("teacherid"),
                    Type = (string)b.Attribute("type"),
                };
                var known = beep.StudentId != null
                    ? beep.TeacherId == null && Students.Any(s => s.Id == beep.StudentId)
                    : beep.TeacherId != null && Teachers.Any(t => t.Id == beep.TeacherId);
                if (!known || (beep.Type != "entrance" && beep.Type != "exit")
                    || !DateTime.TryParseExact((string)b.Attribute("time"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                {
                    Reply(context, 200, "text/plain", "Error: invalid beep " + b);
                    return;
                }
                beep.Time = time;
                beeps.Add(beep);
            }
            Beeps.AddRange(beeps);
            Reply(context, 200, "text/xml", new XElement("result", new XAttribute("status", "OK")).ToString());
        }
    }
}
