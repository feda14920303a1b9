/*
 * Downloads classes, pupils and staff from the remote API as XML and maps them to records the
 * people import can consume. GetMainElement fetches one function's body and parses its root
 * element. ImportTrid, ImportZaku and ImportPracovniku each walk the root's children, reading
 * every field with Single, so a missing or repeated element throws and ends the download. Zak and
 * Pracovnik implement IPerson, exposing their primary key as ID, a fixed team and at most one key
 * built from the card string in the configured chip format. ImportZaku needs the class map built
 * from ImportTrid's result.
 */
using CSBeHereEFModel;
using static ImportExportLib.Import;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ImportExportLib.Edookit
{
    public class EdookitImport
    {
        /// <summary>
        /// Each call creates its own access object from the setting's URL and credentials; HTTP,
        /// version and XML parse errors propagate to the caller.
        /// </summary>
        private static async Task<XElement> GetMainElement(EdookitSetting edookitctx, string fun) {
            var ea = new EdookitAccess(edookitctx.APIURL, edookitctx.APIUser, edookitctx.APIPassword);
            using (StringReader stringReader = new StringReader(await ea.get(fun)))
            using (XmlReader xmlReader = XmlReader.Create(stringReader))
                return XElement.Load(xmlReader);
        }
        /// <summary>
        /// PkTrida is the key pupils refer to; Zkratka is the text a pupil receives as its Group.
        /// </summary>
        public class Trida {
            public int PkTrida { get; set; }
            public string Zkratka { get; set; }
        }
        /// <summary>
        /// Group is the class abbreviation found during import, or null when the pupil has no class
        /// or an unknown one.
        /// </summary>
        public class Zak : IPerson {
            public Zak(int teamid, string trida) {
                TeamId = teamid;
                Group = trida;
            }
            public int PkZak { get; set; }
            public string Jmeno { get; set; }
            public string Prijmeni { get; set; }
            public string Karta { get; set; }
            public string KartaCislo { get; set; }
            public bool AktivniEvidence { get; set; }
            public ChipImportFormat PersonChipFormat { get; set; }
            public string ID => $"{PkZak}";

            public string FirstName => Jmeno;

            public string LastName => Prijmeni;

            public string Group { get; }
            public keyinfo[] Keys {
                get
                {
                    // A key exists only when Karta is non-empty; the card string is decoded into
                    // bytes in PersonChipFormat and KartaCislo travels with it as the third value.
                    // Cards that failed to decode were blanked during import, so they yield no key
                    // here.
                    return !string.IsNullOrEmpty(Karta) ? new keyinfo[] { new keyinfo(Import.GetKeyTechId(PersonChipFormat), Import.GetKeyBytes_EmptyAware(Karta, PersonChipFormat), KartaCislo) } : new keyinfo[] { };
                }
            }
            public int TeamId { get; }

            public bool ForceTeam => false;

            public bool UpdateOnly => false;

            public bool NoTeamRoles => false;

            public persidinfo[] AdditPersIds => new persidinfo[] { };

            public string Nick => null;
        }
        public class Pracovnik : IPerson {
            public Pracovnik(int teamid) {
                TeamId = teamid;
            }
            public int PkPracovnik { get; set; }
            public string Prijmeni { get; set; }
            public string Jmeno { get; set; }
            public string OsobniCislo { get; set; }
            public string Karta { get; set; }
            public bool AktivniEvidence { get; set; }
            /// <summary>
            /// Only Keys reads the format, hence the private getter.
            /// </summary>
            public ChipImportFormat PersonChipFormat { private get; set; }
            public string ID => $"{PkPracovnik}";

            public string FirstName => Jmeno;

            public string LastName => Prijmeni;

            /// <summary>
            /// Staff are never given a group.
            /// </summary>
            public string Group => null;
            public keyinfo[] Keys { get {
                    // Unlike Zak, the raw card string itself is passed as the third value.
                    return !string.IsNullOrEmpty(Karta) ? new keyinfo[] { new keyinfo(Import.GetKeyTechId(PersonChipFormat), Import.GetKeyBytes_EmptyAware(Karta, PersonChipFormat), Karta) } : new keyinfo[] { };
                } }

            public int TeamId { get; }

            public bool ForceTeam => false;

            public bool UpdateOnly => false;

            public bool NoTeamRoles => false;

            public persidinfo[] AdditPersIds => new persidinfo[] { };

            public string Nick => null;
        }
        public static async Task<IEnumerable<Trida>> ImportTrid(EdookitSetting edookitctx) {
            var tridy = await GetMainElement(edookitctx, "tridy");
            List<Trida> records = new List<Trida>();
            foreach (var tridaElement in tridy.Elements())
            {
                // PkTrida must parse as an int, otherwise a FormatException ends the whole
                // download.
                records.Add(new Trida
                {
                    PkTrida = Int32.Parse(tridaElement.Elements("PkTrida").Single().Value),
                    Zkratka = tridaElement.Elements("Zkratka").Single().Value
                });
            }
            return records;
        }
        public static async Task<(IEnumerable<Zak>, IEnumerable<string>)> ImportZaku(EdookitSetting edookitctx, Dictionary<int, string> tridy) {
            var zaci = await GetMainElement(edookitctx, "zaci");
            List<Zak> records = new List<Zak>();
            List<string> problems = new List<string>();
            foreach(var zakElement in zaci.Elements()) 
            {
                // Active only when the value is exactly 1; inactive pupils are still returned but
                // raise no class problems.
                var active = Int32.Parse(zakElement.Elements("AktivniEvidence").Single().Value) == 1;
                var id = Int32.Parse(zakElement.Elements("PkZak").Single().Value);
                var jmeno = zakElement.Elements("Jmeno").Single().Value;
                var prijmeni = zakElement.Elements("Prijmeni").Single().Value;
                var karta = zakElement.Elements("Karta").Single().Value;
                var pktrida = zakElement.Elements("PkTrida").Single().Value;
                // Stays null when PkTrida is empty; TryGetValue also leaves it null for a key
                // missing from the map. A non-numeric PkTrida makes Int32.Parse throw.
                string trida = null;
                if(pktrida == "") 
                {
                    if (active)
                        problems.Add($"Žák {id} {jmeno} {prijmeni} nemá přiřazenou třídu, importován bez třídy");
                } 
                else if (!tridy.TryGetValue(Int32.Parse(pktrida), out trida)) 
                {
                    if (active)
                        problems.Add($"Žák {id} {jmeno} {prijmeni} má přiřazenou neplatnou třídu {pktrida}, importován bez třídy");
                }
                if (!string.IsNullOrEmpty(karta))
                {
                    try
                    {
                        // Decoding here is only a probe whose bytes are discarded; Keys decodes
                        // again later, and a card that throws is replaced by an empty string so no
                        // key is produced.
                        Import.GetKeyBytes_EmptyAware(karta, edookitctx.ChipImportFormat);
                    }
                    catch
                    {
                        problems.Add($"Žák {id} {jmeno} {prijmeni} má přiřazenou nedekóvatelnou kartu {karta}, importován bez karty");
                        karta = "";
                    }
                }
                // Every pupil goes to the configured pupils team; KartaCislo is kept as read even
                // when the card was blanked.
                records.Add(new Zak(edookitctx.PupilsTeam.teamid, trida) {
                    PkZak = id,
                    Jmeno = jmeno,
                    Prijmeni = prijmeni,
                    Karta = karta,
                    KartaCislo = zakElement.Elements("KartaCislo").Single().Value,
                    AktivniEvidence = active,
                    PersonChipFormat = edookitctx.ChipImportFormat
                });
            }
            return (records, problems);
        }
        /// <summary>
        /// Same pattern as pupils without a class lookup; card problems are reported whether or not
        /// the worker is active.
        /// </summary>
        public static async Task<(IEnumerable<Pracovnik>, IEnumerable<string>)> ImportPracovniku(EdookitSetting edookitctx) {
            var pracovnici = await GetMainElement(edookitctx, "pracovnici");
            List<Pracovnik> records = new List<Pracovnik>();
            List<string> problems = new List<string>();
            foreach (var prcElement in pracovnici.Elements())
            {
                var id = Int32.Parse(prcElement.Elements("PkPracovnik").Single().Value);
                var karta = prcElement.Elements("Karta").Single().Value;
                if (!string.IsNullOrEmpty(karta))
                {
                    try
                    {
                        Import.GetKeyBytes_EmptyAware(karta, edookitctx.ChipImportFormat);
                    }
                    catch
                    {
                        problems.Add($"Pracovník {id} má přiřazenou nedekóvatelnou kartu {karta}, importován bez karty");
                        karta = "";
                    }
                }
                records.Add(new Pracovnik(edookitctx.EmployeesTeam.teamid)
                {
                    PkPracovnik = id,
                    Prijmeni = prcElement.Elements("Prijmeni").Single().Value,
                    Jmeno = prcElement.Elements("Jmeno").Single().Value,
                    OsobniCislo = prcElement.Elements("OsobniCislo").Single().Value,
                    Karta = karta,
                    AktivniEvidence = Int32.Parse(prcElement.Elements("AktivniEvidence").Single().Value) == 1,
                    PersonChipFormat = edookitctx.ChipImportFormat
                });
            }
            return (records, problems);
        }
    }
}
