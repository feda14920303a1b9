// Stands in for the Edookit attendance API v2 (REST/XML), as ImportExportLib.Edookit.EdookitAccess
// calls it with APIURL http://127.0.0.1:port (no trailing '/'):
//   every request carries com.edookit.Client, com.edookit.Time ("yyyy-MM-dd HH:mm:ss.fff") and
//   com.edookit.Auth = sign + ":" + upper hex HMAC-SHA1(key ApiSecret, "METHOD+/api/dochazka/v2/fun+time+password"),
//   both strings taken through Encoding.Default; a wrong one gets 401
//   every answer carries com.edookit.Version (Version)
//   GET  /api/dochazka/v2/tridy       <Tridy><Trida><PkTrida/><Zkratka/></Trida>...</Tridy>
//   GET  /api/dochazka/v2/zaci        <Zaci><Zak><PkZak/><Jmeno/><Prijmeni/><Karta/><KartaCislo/><PkTrida/><AktivniEvidence/></Zak>...</Zaci>
//   GET  /api/dochazka/v2/pracovnici  <Pracovnici><Pracovnik><PkPracovnik/><Prijmeni/><Jmeno/><OsobniCislo/><Karta/><AktivniEvidence/></Pracovnik>...</Pracovnici>
//   POST /api/dochazka/v2/pruchody    one <Pruchod>, kept in Pruchody; a user that is neither a
//        pupil nor an employee gets 404
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace OutsideHosts
{
    public class EdookitStandIn : StandInServer
    {
        private const string ApiPath = "/api/dochazka/v2/";

        public class Trida
        {
            public int PkTrida { get; set; }
            public string Zkratka { get; set; }
        }

        public class Zak
        {
            public int PkZak { get; set; }
            public string Jmeno { get; set; }
            public string Prijmeni { get; set; }
            public string Karta { get; set; }
            public string KartaCislo { get; set; }
            public int? PkTrida { get; set; }
            public bool AktivniEvidence { get; set; }
        }

        public class Pracovnik
        {
            public int PkPracovnik { get; set; }
            public string Prijmeni { get; set; }
            public string Jmeno { get; set; }
            public string OsobniCislo { get; set; }
            public string Karta { get; set; }
            public bool AktivniEvidence { get; set; }
        }

        public class Pruchod
        {
            public string PkUzivatel { get; set; }
            public string TypUzivatele { get; set; }
            public DateTime Cas { get; set; }
            public string Smer { get; set; }
            public string Hlavni { get; set; }
            public string BranaId { get; set; }
            public string CteckaId { get; set; }
        }

        public string ClientId { get; set; } = "YOUR_CLIENT_ID";
        public string ApiSecret { get; set; } = "YOUR_API_SECRET";
        public string UserSign { get; set; }
        public string UserPass { get; set; }
        public string Version { get; set; } = "2.9.0";
        public List<Trida> Tridy { get; } = new List<Trida>();
        public List<Zak> Zaci { get; } = new List<Zak>();
        public List<Pracovnik> Pracovnici { get; } = new List<Pracovnik>();
        public List<Pruchod> Pruchody { get; } = new List<Pruchod>();

        protected override void Handle(HttpListenerContext context)
        {
            context.Response.Headers.Add("com.edookit.Version", Version);
            var request = context.Request;
            var at = request.Url.AbsolutePath.IndexOf(ApiPath, StringComparison.Ordinal);
            if (at < 0)
            {
                Reply(context, 404, "text/plain", "Not found");
                return;
            }
            var path = request.Url.AbsolutePath.Substring(at);
            if (request.Headers["com.edookit.Client"] != ClientId || !Signed(request.HttpMethod, path, request.Headers["com.edookit.Time"], request.Headers["com.edookit.Auth"]))
            {
                Reply(context, 401, "text/plain", "Unauthorized");
                return;
            }
            switch (request.HttpMethod + " " + path.Substring(ApiPath.Length))
            {
                case "GET tridy":
                    Reply(context, 200, "application/xml", new XElement("Tridy", Tridy.Select(t => new XElement("Trida",
                        new XElement("PkTrida", t.PkTrida),
                        new XElement("Zkratka", t.Zkratka)))).ToString());
                    break;
                case "GET zaci":
                    Reply(context, 200, "application/xml", new XElement("Zaci", Zaci.Select(z => new XElement("Zak",
                        new XElement("PkZak", z.PkZak),
                        new XElement("Jmeno", z.Jmeno ?? ""),
                        new XElement("Prijmeni", z.Prijmeni ?? ""),
                        new XElement("Karta", z.Karta ?? ""),
                        new XElement("KartaCislo", z.KartaCislo ?? ""),
                        new XElement("PkTrida", z.PkTrida?.ToString() ?? ""),
                        new XElement("AktivniEvidence", z.AktivniEvidence ? 1 : 0)))).ToString());
                    break;
                case "GET pracovnici":
                    Reply(context, 200, "application/xml", new XElement("Pracovnici", Pracovnici.Select(p => new XElement("Pracovnik",
                        new XElement("PkPracovnik", p.PkPracovnik),
                        new XElement("Prijmeni", p.Prijmeni ?? ""),
                        new XElement("Jmeno", p.Jmeno ?? ""),
                        new XElement("OsobniCislo", p.OsobniCislo ?? ""),
                        new XElement("Karta", p.Karta ?? ""),
                        new XElement("AktivniEvidence", p.AktivniEvidence ? 1 : 0)))).ToString());
                    break;
                case "POST pruchody":
                    AddPruchod(context, XElement.Parse(ReadBody(context)));
                    break;
                default:
                    Reply(context, 404, "text/plain", "Not found");
                    break;
            }
        }

        private bool Signed(string method, string path, string time, string auth)
        {
            if (time == null || auth == null || !DateTime.TryParseExact(time, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                return false;
            using (var hmac = new HMACSHA1(Encoding.Default.GetBytes(ApiSecret)))
            {
                var hash = hmac.ComputeHash(Encoding.Default.GetBytes($"{method}+{path}+{time}+{UserPass}"));
                return auth == UserSign + ":" + string.Concat(hash.Select(b => b.ToString("X2")));
            }
        }

        private void AddPruchod(HttpListenerContext context, XElement x)
        {
            string value(string name) => x.Element(name)?.Value;
            var user = value("PkUzivatel");
            if (x.Name != "Pruchod" || (value("Smer") != "P" && value("Smer") != "O")
                || !DateTime.TryParseExact(value("Datum") + " " + value("Cas"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var cas))
            {
                Reply(context, 400, "text/plain", "Invalid Pruchod");
                return;
            }
            if (!Zaci.Any(z => z.PkZak.ToString() == user) && !Pracovnici.Any(p => p.PkPracovnik.ToString() == user))
            {
                Reply(context, 404, "text/plain", "Unknown user " + user);
                return;
            }
            Pruchody.Add(new Pruchod
            {
                PkUzivatel = user,
                TypUzivatele = value("TypUzivatele"),
                Cas = cas,
                Smer = value("Smer"),
                Hlavni = value("Hlavni"),
                BranaId = value("BranaId"),
                CteckaId = value("CteckaId"),
            });
            Reply(context, 200, "application/xml", "");
        }
    }
}
