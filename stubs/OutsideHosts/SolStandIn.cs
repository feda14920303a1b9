// Stands in for the Škola OnLine web service (SOAP 1.1 over HTTPS), as ImportExportLib.Sol.SolFunctions
// calls it through SOLServiceSoapClient with APIURL https://127.0.0.1:port/ (any path). The operation is
// the element in the SOAP body; its parameters are read in call order, whatever their names; the answer
// is <{op}Response><{op}Result>string</{op}Result></{op}Response> in the operation's namespace.
//   ExportSeznamOsob(user, pwd) returns
//     <DSExportOsoby xmlns="http://tempuri.org/DSExportOsoby.xsd"><OSOBA><OSOBA_ID/><JMENO/><PRIJMENI/>
//     <TRIDA/><KARTA/><KATEG_DOCH/><BLOKACE/><OSOBA_TYP/></OSOBA>...</DSExportOsoby> (empty values left out)
//   ImportPrichodyOdchody(xml, user, pwd) takes
//     <DSImportPrichodyOdchody xmlns="http://tempuri.org/DSImportPrichodyOdchody.xsd"> with one element
//     per passage (any name, wrapped or not) holding <ID/><DATUM_CAS/> (xs:dateTime) <PRICHOD/> (xs:boolean)
//     <SNIMAC/> (at most 20 characters); a passage of a known, unblocked OSOBA_ID is kept in Passages,
//     others are not saved; returns
//     <DSImportPrichodyOdchodyResult xmlns="http://tempuri.org/DSImportPrichodyOdchodyResult.xsd"><Result>
//     <ULOZENO/><NEULOZENO/><KOD/><TEXT/></Result></DSImportPrichodyOdchodyResult>, KOD "0" when all were saved
// Wrong credentials or a malformed request get a SOAP fault.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace OutsideHosts
{
    public class SolStandIn : StandInServer
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Osoby = "http://tempuri.org/DSExportOsoby.xsd";
        private static readonly XNamespace Prichody = "http://tempuri.org/DSImportPrichodyOdchody.xsd";
        private static readonly XNamespace Vysledek = "http://tempuri.org/DSImportPrichodyOdchodyResult.xsd";

        public class Osoba
        {
            public string OsobaId { get; set; }
            public string Jmeno { get; set; }
            public string Prijmeni { get; set; }
            public string Trida { get; set; }
            public string Karta { get; set; }
            public string KategDoch { get; set; }
            public string Blokace { get; set; } = "N";
            public string OsobaTyp { get; set; }
        }

        public class Passage
        {
            public string ID { get; set; }
            public DateTime Time { get; set; }
            public bool Entry { get; set; }
            public string Snimac { get; set; }
        }

        public string User { get; set; }
        public string Password { get; set; }
        public List<Osoba> People { get; } = new List<Osoba>();
        public List<Passage> Passages { get; } = new List<Passage>();

        protected override bool Https => true;

        protected override void Handle(HttpListenerContext context)
        {
            try
            {
                var operation = XDocument.Parse(ReadBody(context)).Root.Element(Soap + "Body").Elements().First();
                var args = operation.Elements().Select(e => e.Value).ToArray();
                string result;
                switch (operation.Name.LocalName)
                {
                    case "ExportSeznamOsob":
                        CheckCredentials(args[0], args[1]);
                        result = ExportSeznamOsob();
                        break;
                    case "ImportPrichodyOdchody":
                        CheckCredentials(args[1], args[2]);
                        result = ImportPrichodyOdchody(XElement.Parse(args[0]));
                        break;
                    default:
                        throw new InvalidOperationException("Neznámá operace " + operation.Name.LocalName);
                }
                var ns = operation.Name.Namespace;
                Reply(context, 200, "text/xml", new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                    new XElement(Soap + "Body",
                        new XElement(ns + (operation.Name.LocalName + "Response"),
                            new XElement(ns + (operation.Name.LocalName + "Result"), result)))).ToString(SaveOptions.DisableFormatting));
            }
            catch (Exception ex)
            {
                Reply(context, 500, "text/xml", new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                    new XElement(Soap + "Body",
                        new XElement(Soap + "Fault",
                            new XElement("faultcode", "s:Client"),
                            new XElement("faultstring", ex.Message)))).ToString(SaveOptions.DisableFormatting));
            }
        }

        private void CheckCredentials(string user, string password)
        {
            if (user != User || password != Password)
                throw new UnauthorizedAccessException("Neplatné přihlašovací údaje");
        }

        private string ExportSeznamOsob() => new XElement(Osoby + "DSExportOsoby", People.Select(p => new XElement(Osoby + "OSOBA",
            new[] { ("OSOBA_ID", p.OsobaId), ("JMENO", p.Jmeno), ("PRIJMENI", p.Prijmeni), ("TRIDA", p.Trida), ("KARTA", p.Karta),
                    ("KATEG_DOCH", p.KategDoch), ("BLOKACE", p.Blokace), ("OSOBA_TYP", p.OsobaTyp) }
            .Where(c => !string.IsNullOrEmpty(c.Item2))
            .Select(c => new XElement(Osoby + c.Item1, c.Item2))))).ToString();

        private string ImportPrichodyOdchody(XElement data)
        {
            if (data.Name.Namespace != Prichody)
                throw new InvalidOperationException("Očekáván dataset " + Prichody.NamespaceName);
            var saved = new List<Passage>();
            var refused = new List<string>();
            foreach (var p in data.Descendants().Where(e => e.Element(Prichody + "ID") != null))
            {
                var passage = new Passage
                {
                    ID = p.Element(Prichody + "ID").Value,
                    Time = XmlConvert.ToDateTime(p.Element(Prichody + "DATUM_CAS").Value, XmlDateTimeSerializationMode.RoundtripKind),
                    Entry = XmlConvert.ToBoolean(p.Element(Prichody + "PRICHOD").Value),
                    Snimac = p.Element(Prichody + "SNIMAC")?.Value,
                };
                if (People.Any(o => o.OsobaId == passage.ID && o.Blokace == "N") && (passage.Snimac ?? "").Length <= 20)
                    saved.Add(passage);
                else
                    refused.Add(passage.ID);
            }
            Passages.AddRange(saved);
            return new XElement(Vysledek + "DSImportPrichodyOdchodyResult",
                new XElement(Vysledek + "Result",
                    new XElement(Vysledek + "ULOZENO", saved.Count),
                    new XElement(Vysledek + "NEULOZENO", refused.Count),
                    new XElement(Vysledek + "KOD", refused.Any() ? "1" : "0"),
                    new XElement(Vysledek + "TEXT", refused.Any() ? "Neuloženy průchody osob " + string.Join(", ", refused) : "OK"))).ToString();
        }
    }
}
