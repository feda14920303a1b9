// Stands in for the MIVEZO holiday feed (static XML files), as RalvaRel.MIVEZOHolidayImport loads it:
//   GET .../Svatky_CZ.xml, .../Svatky_SK.xml
//       <Svatky><Svatek><ID/><DatumOD/><DatumDO/><Popis/><TypSvatku/></Svatek>...</Svatky>
//   GET .../SvatkyOkresy_CZ.xml, .../SvatkyOkresy_SK.xml
//       <SvatkyOkresy><SvatekOkres><ID/><Okres/></SvatekOkres>...</SvatkyOkresy>, one per district of a holiday
// each listing the Holidays of that Country; dates are xs:dateTime without a zone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace OutsideHosts
{
    public class MivezoHolidayStandIn : StandInServer
    {
        public class Holiday
        {
            public string Country { get; set; } = "CZ";
            public string ID { get; set; }
            public DateTime From { get; set; }
            public DateTime To { get; set; }
            public string Popis { get; set; }
            public string TypSvatku { get; set; }
            public List<string> Okresy { get; } = new List<string>();
        }

        public List<Holiday> Holidays { get; } = new List<Holiday>();

        protected override void Handle(HttpListenerContext context)
        {
            var file = Regex.Match(context.Request.Url.AbsolutePath, @"/(Svatky|SvatkyOkresy)_(CZ|SK)\.xml$");
            if (context.Request.HttpMethod != "GET" || !file.Success)
            {
                Reply(context, 404, "text/plain", "Not found");
                return;
            }
            var holidays = Holidays.Where(h => h.Country == file.Groups[2].Value);
            var xml = file.Groups[1].Value == "Svatky"
                ? new XElement("Svatky", holidays.Select(h => new XElement("Svatek",
                    new XElement("ID", h.ID),
                    new XElement("DatumOD", h.From.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)),
                    new XElement("DatumDO", h.To.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)),
                    new XElement("Popis", h.Popis ?? ""),
                    new XElement("TypSvatku", h.TypSvatku ?? ""))))
                : new XElement("SvatkyOkresy", holidays.SelectMany(h => h.Okresy.Select(o => new XElement("SvatekOkres",
                    new XElement("ID", h.ID),
                    new XElement("Okres", o)))));
            Reply(context, 200, "text/xml", xml.ToString());
        }
    }
}
