/*
 * Fetches a client list from a web service, where a JSON envelope carries the list as an XML
 * string, and deserializes it into Klienti. It exposes views over that list: distinct categories
 * for team mapping, distinct classes for group mapping, and a pass that fills one external-ID set
 * from another. Decode turns each client into an IPerson, together with warnings about keys or
 * pairing IDs it could not import. Instances come only from ReadFromWS, and the settings object
 * steers key formats, ID sets and the nick field throughout.
 */
using CSBeHereEFModel;
using ImportExportLib;
using static ImportExportLib.Import;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Text.Json;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using System.Globalization;

namespace RalvaRel
{
    public sealed class Stravne5WSData
    {
        private readonly Stravne5WSSettings s5ctx;
        private readonly Klienti klienti;

        private Stravne5WSData(Stravne5WSSettings as5ctx, Klienti aklienti)
        {
            this.s5ctx = as5ctx;
            this.klienti = aklienti;
        }

        /// <summary>
        /// The date parameter is appended as "&amp;datum=" plus today in yyyyMMdd form, so the
        /// configured URL must already contain a query string. The XML held in xmlKlient is then
        /// deserialized into Klienti.
        /// </summary>
        public static async Task<Stravne5WSData> ReadFromWS(Stravne5WSSettings s5ctx)
        {
            using (HttpClient cl = new HttpClient())
            {
                using (HttpResponseMessage resp = await cl.GetAsync(s5ctx.url + string.Format("&datum={0:yyyyMMdd}", DateTime.Today)))
                {
                    using (var str = await resp.Content.ReadAsStreamAsync())
                    {
                        var jsonres = await JsonSerializer.DeserializeAsync<JsonResult>(str);
                        XmlSerializer serializer = new XmlSerializer(typeof(Klienti));
                        using (StringReader reader = new StringReader(jsonres.xmlKlient))
                        {
                            return new Stravne5WSData(s5ctx, (Klienti)serializer.Deserialize(reader));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The serializer runs with default options, so these property names must match the JSON
        /// keys exactly, including case.
        /// </summary>
        private class JsonResult
        {
            public int WSPSeznamKlientuResult { get; set; }
            public string xmlKlient { get; set; }
        }


        [XmlRoot("Klienti")]
        public class Klienti
        {
            [System.Xml.Serialization.XmlAttribute("Verze")]
            public string Verze { get; set; }
            [System.Xml.Serialization.XmlAttribute("Datum")]
            public string Datum { get; set; }
            [System.Xml.Serialization.XmlElement("Klient")]
            public List<Klient> KlientList { get; set; }
        }

        public class Klient
        {
            /// <summary>
            /// This value is parsed as an integer, so a non-numeric value fails the whole XML
            /// deserialization. It becomes the person ID in Decode.
            /// </summary>
            [System.Xml.Serialization.XmlElement("EvCislo")]
            public int EvCislo { get; set; }
            [System.Xml.Serialization.XmlElement("IdExternihoSystemu")]
            public string IdExternihoSystemu { get; set; }
            [System.Xml.Serialization.XmlElement("ParovaciID")]
            public string ParovaciID { get; set; }
            [System.Xml.Serialization.XmlElement("OsobniCislo")]
            public string OsobniCislo { get; set; }
            [System.Xml.Serialization.XmlElement("Prijmeni")]
            public string Prijmeni { get; set; }
            [System.Xml.Serialization.XmlElement("Jmeno")]
            public string Jmeno { get; set; }
            [System.Xml.Serialization.XmlElement("Kategorie")]
            public string Kategorie { get; set; }
            [System.Xml.Serialization.XmlElement("KategorieVratnice")]
            public string KategorieVratnice { get; set; }
            [System.Xml.Serialization.XmlElement("Trida")]
            public string Trida { get; set; }
            [System.Xml.Serialization.XmlElement("Email1")]
            public string Email1 { get; set; }
            [System.Xml.Serialization.XmlElement("Email2")]
            public string Email2 { get; set; }
            [System.Xml.Serialization.XmlElement("IDMedium1")]
            public string IDMedium1 { get; set; }
            [System.Xml.Serialization.XmlElement("IDMedium1Dual")]
            public string IDMedium1Dual { get; set; }
            [System.Xml.Serialization.XmlElement("IDMedium2")]
            public string IDMedium2 { get; set; }
            [System.Xml.Serialization.XmlElement("IDMedium2Dual")]
            public string IDMedium2Dual { get; set; }
            [System.Xml.Serialization.XmlElement("IDMedium3")]
            public string IDMedium3 { get; set; }
            [System.Xml.Serialization.XmlElement("IDMedium3Dual")]
            public string IDMedium3Dual { get; set; }
            [System.Xml.Serialization.XmlElement("BlokaceOd")]
            public string BlokaceOd { get; set; }
            [System.Xml.Serialization.XmlElement("BlokaceDo")]
            public string BlokaceDo { get; set; }
            /// <summary>
            /// These are the access block bounds as yyyyMMdd text, read by accessBlocked in Decode.
            /// </summary>
            [System.Xml.Serialization.XmlElement("PristupBlokaceOd")]
            public string PristupBlokaceOd { get; set; }
            [System.Xml.Serialization.XmlElement("PristupBlokaceDo")]
            public string PristupBlokaceDo { get; set; }

            /// <summary>
            /// Uses the gatehouse category when it is non-empty, otherwise the general one. The
            /// team map and the team lookup in Decode both use this value, so they stay consistent.
            /// </summary>
            public string KategorieProZalozeni => !string.IsNullOrEmpty(KategorieVratnice) ? KategorieVratnice : Kategorie;
        }

        public ExternalTeamMapVM GetTeamMap() => new ExternalTeamMapVM(new HashSet<string>(klienti.KlientList.Select(k => k.KategorieProZalozeni)), s5ctx.templateteam);

        /// <summary>
        /// Clients without a class add nothing, and the HashSet keeps each class once.
        /// </summary>
        public CoursePersongroupMapVM GetPersongroupMap() => new CoursePersongroupMapVM(new HashSet<string>(klienti.KlientList.Where(p => !string.IsNullOrEmpty(p.Trida)).Select(p => p.Trida)));

        /// <summary>
        /// Does nothing unless both ID sets are configured. Otherwise each client with a pairing ID
        /// contributes a pair of that ID and its EvCislo as text.
        /// </summary>
        public void LookupEvCislByParovaciID()
        {
            if (s5ctx.persidsetid_evcislo == null || s5ctx.persidsetid_parovacicislo == null)
            {
                return;
            }
            using (var ctx = new CsbehereDbContext())
            {
                ctx.FillOneExternalIdByOtherExternalId(s5ctx.persidsetid_parovacicislo.Value, s5ctx.persidsetid_evcislo.Value, klienti.KlientList.Where(k => !string.IsNullOrEmpty(k.ParovaciID)).Select(k => new CsbehereDbContext.t_extidpair { sourceid = k.ParovaciID, destid = k.EvCislo.ToString() }));
            }
        }

        public IEnumerable<(IPerson, IEnumerable<string> warnings)> Decode()
        {
            const string rfc3339Datum = "yyyyMMdd";

            using (var ctx = new CsbehereDbContext())
            {
                // Both lookups are loaded into dictionaries here because the Select below is lazy.
                // It runs only when the caller enumerates the result, after this using block has
                // disposed the context. A repeated alias name makes ToDictionary throw.
                var teams = ctx.teamaliases.ToDictionary(ta => ta.teamalias1, ta => ta.team);
                // ID sets without an external ID are left out, so only sets with a non-empty extid
                // can match a client's IdExternihoSystemu.
                var persidsets = ctx.persidsets.Where(pis => pis.extid != null && pis.extid != "").ToDictionary(pis => pis.extid, pis => pis.persidsetid);

                return klienti.KlientList.Select(k =>
                {
                    List<keyinfo> keyinfos = new List<keyinfo>();
                    List<string> varovaniklice = new List<string>();

                    // A key that fails to decode is dropped with a warning instead of failing the
                    // person, so the client is still imported with its other keys.
                    void keyDecode(string key, ChipImportFormat? format)
                    {
                        if (format == null || string.IsNullOrEmpty(key))
                            return;

                        byte[] keyBytes;
                        try
                        {
                            keyBytes = ImportExportLib.Import.GetKeyBytes(key, format.Value);
                        }
                        catch
                        {
                            varovaniklice.Add($"{k.Jmeno} {k.Prijmeni} ({k.EvCislo}) má přiřazenou nedekóvatelnou kartu {key}, importován bez teto karty");
                            return;
                        }

                        keyinfos.Add(new keyinfo(ImportExportLib.Import.GetKeyTechId(format.Value), keyBytes, key));
                    }

                    // There are six media slots, three primary and three dual, each decoded with
                    // its own chip format. Slots whose format is unset or whose value is empty are
                    // skipped.
                    foreach (var klic in
                    new[] { (k.IDMedium1, s5ctx.chipimport1), (k.IDMedium2, s5ctx.chipimport2), (k.IDMedium3, s5ctx.chipimport3), (k.IDMedium1Dual, s5ctx.chipimport1_D), (k.IDMedium2Dual, s5ctx.chipimport2_D), (k.IDMedium3Dual, s5ctx.chipimport3_D) }
                    .Where(p => p.Item2 != null && !string.IsNullOrEmpty(p.Item1)))
                    {
                        keyDecode(klic.Item1, klic.Item2);
                    }

                    List<persidinfo> persids = new List<persidinfo>();
                    List<string> varovanipersids = new List<string>();

                    // A pairing ID with no external system goes to the configured pairing-number
                    // set. One with an external system goes to the set whose extid matches.
                    // Otherwise only a warning is recorded, and clients without a pairing ID get
                    // nothing.
                    void persidDecode(Klient k, Dictionary<string, int> pidsets)
                    {
                        if (!string.IsNullOrEmpty(k.ParovaciID))
                        {
                            if (string.IsNullOrEmpty(k.IdExternihoSystemu))
                            {
                                if (s5ctx.persidsetid_parovacicislo != null)
                                {
                                    persids.Add(new persidinfo(s5ctx.persidsetid_parovacicislo.Value, k.ParovaciID));
                                }
                                else
                                {
                                    varovanipersids.Add($"{k.Jmeno} {k.Prijmeni} ({k.EvCislo}) nemá přiřazen externí systém pro párovací číslo, v nastavení importu ovšem není vybrán žádný číselník pro tyto párovací čísla - párovací ID nebude načteno");
                                }
                            }
                            else if (pidsets.TryGetValue(k.IdExternihoSystemu, out var persidsetid))
                            {
                                persids.Add(new persidinfo(persidsetid, k.ParovaciID));
                            }
                            else
                            {
                                varovanipersids.Add($"{k.Jmeno} {k.Prijmeni} ({k.EvCislo}) má přiřazen externí systém {k.IdExternihoSystemu}, ovšem tento systém není v BeHere zadán - párovací ID nebude načteno");
                            }
                        }
                    }
                    persidDecode(k, persidsets);

                    // Only Email1, Email2 or an empty setting are accepted. Any other value throws
                    // during enumeration at the first client.
                    string nickDecode(Klient k)
                    {
                        if (s5ctx.nickfield == "Email1")
                        {
                            return k.Email1;
                        }
                        else if (s5ctx.nickfield == "Email2")
                        {
                            return k.Email2;
                        }
                        else if (string.IsNullOrEmpty(s5ctx.nickfield))
                        {
                            return null;
                        }
                        else
                        {
                            throw new Exception("unsupported nick field " + s5ctx.nickfield);
                        }
                    }

                    // The team lookup throws KeyNotFoundException when a client's category has no
                    // team alias, which stops enumeration at that client. NoTeamRoles and
                    // UpdateOnly both take the access block state.
                    return ((IPerson)new SimplePerson
                    {
                        ID = k.EvCislo.ToString(),
                        FirstName = k.Jmeno,
                        LastName = k.Prijmeni,
                        Group = k.Trida,
                        Keys = keyinfos.ToArray(),
                        TeamId = teams[k.KategorieProZalozeni].teamid,
                        NoTeamRoles = accessBlocked(k),
                        UpdateOnly = accessBlocked(k),
                        AdditPersIds = persids.ToArray(),
                        Nick = nickDecode(k)
                    }, varovaniklice.Concat(varovanipersids));
                });
            }

            // A client is blocked from the start date through the end date, both inclusive. An
            // empty start means not blocked, and an empty end means blocked with no end. For
            // example, a start of yesterday with an end of tomorrow blocks, while a start of
            // tomorrow does not. Non-empty values not in yyyyMMdd form make ParseExact throw.
            bool accessBlocked(Klient k)
            {
                if (string.IsNullOrEmpty(k.PristupBlokaceOd))
                    return false;

                DateTime d = DateTime.ParseExact(k.PristupBlokaceOd, rfc3339Datum, CultureInfo.InvariantCulture);

                if (DateTime.Today < d)
                    return false;

                if (string.IsNullOrEmpty(k.PristupBlokaceDo))
                    return true;

                DateTime d2 = DateTime.ParseExact(k.PristupBlokaceDo, rfc3339Datum, CultureInfo.InvariantCulture);
                return DateTime.Today <= d2;
            }
        }
    }

    public static class Stravne5WSImport
    {
        /// <summary>
        /// Switches on chip import and leaves the other options as the type initializes them.
        /// </summary>
        public static ImportExportLib.Import.ImportOptions CreateImportOptions(Stravne5WSSettings s5wss) => new ImportExportLib.Import.ImportOptions
        {
            ImportChip = true
        };
    }
}
