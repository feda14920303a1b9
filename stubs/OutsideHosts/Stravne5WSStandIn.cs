// Stands in for the Stravné 5 canteen web service (JSON carrying XML), as RalvaRel.Stravne5WSData.ReadFromWS
// calls it with url http://127.0.0.1:port/WSStravne5.svc/XMLService/WSPSeznamKlientu?uzivatelWS=U&hesloWS=H&databaze=D
// (the template of Stravne5WSSettingsV) to which it appends &datum=yyyyMMdd:
//   GET .../WSPSeznamKlientu  {"WSPSeznamKlientuResult":0,"xmlKlient":"<Klienti Verze Datum><Klient><EvCislo/>...</Klient></Klienti>"}
//   with one element per filled Klient property; wrong user, password or database gets 401 and
//   WSPSeznamKlientuResult -1 with no xmlKlient.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideHosts
{
    public class Stravne5WSStandIn : StandInServer
    {
        public class Klient
        {
            public int EvCislo { get; set; }
            public string IdExternihoSystemu { get; set; }
            public string ParovaciID { get; set; }
            public string OsobniCislo { get; set; }
            public string Prijmeni { get; set; }
            public string Jmeno { get; set; }
            public string Kategorie { get; set; }
            public string KategorieVratnice { get; set; }
            public string Trida { get; set; }
            public string Email1 { get; set; }
            public string Email2 { get; set; }
            public string IDMedium1 { get; set; }
            public string IDMedium1Dual { get; set; }
            public string IDMedium2 { get; set; }
            public string IDMedium2Dual { get; set; }
            public string IDMedium3 { get; set; }
            public string IDMedium3Dual { get; set; }
            public string BlokaceOd { get; set; }
            public string BlokaceDo { get; set; }
            public string PristupBlokaceOd { get; set; }
            public string PristupBlokaceDo { get; set; }
        }

        public string User { get; set; }
        public string Password { get; set; }
        public string Database { get; set; }
        public string Verze { get; set; } = "5";
        public List<Klient> Klienti { get; } = new List<Klient>();

        protected override void Handle(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            if (context.Request.HttpMethod != "GET" || !context.Request.Url.AbsolutePath.EndsWith("/WSPSeznamKlientu"))
            {
                Reply(context, 404, "text/plain", "Not found");
                return;
            }
            if (query["uzivatelWS"] != User || query["hesloWS"] != Password || query["databaze"] != Database)
            {
                Reply(context, 401, "application/json", new JObject { ["WSPSeznamKlientuResult"] = -1, ["xmlKlient"] = null }.ToString());
                return;
            }
            if (!DateTime.TryParseExact(query["datum"], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                Reply(context, 400, "text/plain", "datum must be yyyyMMdd");
                return;
            }
            var xml = new XElement("Klienti", new XAttribute("Verze", Verze), new XAttribute("Datum", query["datum"]),
                Klienti.Select(k => new XElement("Klient", typeof(Klient).GetProperties()
                    .Select(p => (p.Name, Value: p.GetValue(k)?.ToString()))
                    .Where(p => !string.IsNullOrEmpty(p.Value))
                    .Select(p => new XElement(p.Name, p.Value)))));
            Reply(context, 200, "application/json", new JObject { ["WSPSeznamKlientuResult"] = 0, ["xmlKlient"] = xml.ToString() }.ToString());
        }
    }
}
