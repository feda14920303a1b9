using System;
using System.IO;
using System.Linq;
using System.Text;
using CSBeHere.Tests.Database;
using CSBeHereEFModel;
using MilaLio.Scheduling.Jobs;
using OutsideHosts;
using SocialExplorer.IO.FastDBF;
using Xunit;

namespace CSBeHere.Tests.Jobs
{
    public partial class JobTests
    {
        /// <summary>
        /// WriteDbf looks each value up by its field's index in Stravne5Fields, whose first eight
        /// entries are these. A row laid out in this order therefore lines up with either field
        /// list.
        /// </summary>
        static readonly string[] Stravne4Fields = { "JMENO", "PRIJMENI", "ID_C", "TRIDA", "KAT_VRA", "VYRAZEN", "DAT_IMPV", "KARTA" };
        /// <summary>
        /// The five extra columns come after the shared eight, so they never shift the indexes of
        /// the first eight.
        /// </summary>
        static readonly string[] Stravne5Fields = Stravne4Fields.Concat(new[] { "KARTA2", "KARTA3", "KARTA_D", "KARTA2_D", "KARTA3_D" }).ToArray();

        /// <summary>
        /// A dBase III file of character fields, as the canteen program exports its people.
        /// </summary>
        static string WriteDbf(string[] fields, params string[][] rows)
        {
            // VYRAZEN is 1 character wide and every other field is 30. These widths feed the
            // header, the descriptors and the records alike.
            int Width(string field) => field == "VYRAZEN" ? 1 : 30;
            // U makes the file name unique, and its space is replaced with an underscore.
            string file = Path.Combine(Path.GetTempPath(), U("stravne").Replace(' ', '_') + ".dbf");
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write((byte)0x03);
                w.Write(new byte[] { 124, 1, 1 });
                // The record count is written as a 4-byte int.
                w.Write(rows.Length);
                // The header length is 32 bytes, plus 32 per field descriptor, plus one closing
                // byte. For 8 fields that is 32 + 256 + 1 = 289.
                w.Write((ushort)(32 + 32 * fields.Length + 1));
                // The record length is one leading byte plus the field widths. For Stravne4Fields
                // that is 1 + 1 + 7 × 30 = 212, and for Stravne5Fields it is 1 + 1 + 12 × 30 =
                // 362.
                w.Write((ushort)(1 + fields.Sum(Width)));
                // The header parts add up to 1 + 3 + 4 + 2 + 2 + 20 = 32 bytes.
                w.Write(new byte[20]);
                foreach (var field in fields)
                {
                    // Names are zero-padded to 11 bytes. GetBytes would throw for a name longer
                    // than 11, but the longest name here has 8 characters.
                    var name = new byte[11];
                    Encoding.ASCII.GetBytes(field, 0, field.Length, name, 0);
                    w.Write(name);
                    w.Write((byte)'C');
                    w.Write(new byte[4]);
                    w.Write((byte)Width(field));
                    // Each descriptor totals 11 + 1 + 4 + 1 + 15 = 32 bytes, matching the 32 per
                    // field in the header length.
                    w.Write(new byte[15]);
                }
                // This is the one closing byte counted by the +1 in the header length.
                w.Write((byte)0x0D);
                foreach (var row in rows)
                {
                    // This is the leading byte of each record, counted by the 1 in the record
                    // length.
                    w.Write((byte)' ');
                    foreach (var field in fields)
                    {
                        // A value missing from a short row becomes empty. Each value is padded to
                        // its width, and only Width bytes are written, so a longer value is cut.
                        // Encoding.Default is the same encoding that Stamps reads with.
                        var value = Encoding.Default.GetBytes((row.ElementAtOrDefault(Array.IndexOf(Stravne5Fields, field)) ?? "").PadRight(Width(field)));
                        w.Write(value, 0, Width(field));
                    }
                }
                w.Write((byte)0x1A);
            }
            return file;
        }

        /// <summary>
        /// DAT_IMPV of the file's records.
        /// </summary>
        static string[] Stamps(string file)
        {
            // Reading from an in-memory copy leaves the file closed, so it can be deleted
            // afterwards.
            var dbf = new DbfFile(Encoding.Default);
            dbf.Open(new MemoryStream(File.ReadAllBytes(file)));
            var record = new DbfRecord(dbf.Header);
            var stamps = new System.Collections.Generic.List<string>();
            while (dbf.ReadNext(record))
                stamps.Add(record["DAT_IMPV"].Trim());
            return stamps.ToArray();
        }

        /// <summary>
        /// Stravné 4 imports into the only numbering set of the database, so it runs on a database of
        /// its own.
        /// </summary>
        [Fact]
        public void J9_StravneImportPeople()
        {
            // The first row has VYRAZEN F and a chip, and the second has T and no chip. Only the
            // first is expected to be imported and stamped.
            string file = WriteDbf(Stravne4Fields,
                new[] { "Alena", "Hladová", "41", "6.F", "Strávník", "F", "", "1234567" },
                new[] { "Boris", "Vyřazený", "42", "6.F", "Strávník", "T", "", "" });
            // DatabaseFixture points the context at a fresh database, so the shared database's
            // connection string is kept here to restore later.
            string previous = CsbehereDbContext.SqlConnectionString;
            using (new DatabaseFixture())
            {
                try
                {
                    int teamid, persidsetid;
                    using (var ctx = new CsbehereDbContext())
                    {
                        EnsureGlobals(ctx);
                        var team = NewTeam(ctx, "Strávníci");
                        // This is the only numbering set in the fresh database, and its id is read
                        // back after saving.
                        NewPersidset(ctx);
                        // The job takes the file path, default team and chip format from these
                        // global entries.
                        ctx.globalstring["Skola.DBFFile"] = file;
                        ctx.globalteam["Skola.Default"] = team;
                        ctx.globalint["Skola.KeyTechId"] = (int)ChipImportFormat.Full;
                        ctx.SaveChanges();
                        teamid = team.teamid;
                        persidsetid = ctx.persidsets.Single().persidsetid;
                    }

                    Run(typeof(StravneImportPeopleJob));

                    using (var ctx = new CsbehereDbContext())
                    {
                        var alena = People(ctx, persidsetid).Single();
                        Assert.Equal(("41", "Hladová", teamid, "6.F"), (ExtId(alena, persidsetid), alena.lastname, alena.teamid, alena.persongroup.name));
                        Assert.Single(alena.personkeys);
                    }
                    // The imported record has a DAT_IMPV stamp written back into the file, while
                    // the discarded one stays empty.
                    Assert.NotEqual("", Stamps(file)[0]);
                    Assert.Equal("", Stamps(file)[1]);
                }
                finally
                {
                    // This runs before the fixture is disposed, so later tests use the shared
                    // database again.
                    CsbehereDbContext.SqlConnectionString = previous;
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void J10_Stravne5ImportPeople()
        {
            string category = U("Strávník");
            string course = U("7.G");
            string file = WriteDbf(Stravne5Fields,
                new[] { "Cyril", "Plný", "51", course, category, "F", "", "1234567", "", "", "", "", "" },
                new[] { "Dana", "Bývalá", "52", course, category, "T", "", "", "", "", "", "", "" });
            try
            {
                Stravne5Settings setting;
                using (var ctx = new CsbehereDbContext())
                {
                    EnsureGlobals(ctx);
                    // SingleOrDefault reuses the single settings row and throws if there are
                    // several. Only DBFFile is pointed at this test's file.
                    setting = ctx.Stravne5Settings.SingleOrDefault() ?? ctx.Stravne5Settings.Add(new Stravne5Settings
                    {
                        name = "Stravné 5", persidset = NewPersidset(ctx), DefaultTeam = NewTeam(ctx, "Strávníci"), DiscardedTeam = NewTeam(ctx, "Vyřazení"),
                        ChipImportFormat1 = ChipImportFormat.Full
                    });
                    setting.DBFFile = file;
                    ctx.SaveChanges();
                }

                Run(typeof(Stravne5ImportPeopleJob));

                using (var ctx = new CsbehereDbContext())
                {
                    var people = People(ctx, setting.persidsetid).ToDictionary(p => ExtId(p, setting.persidsetid));
                    Assert.Equal(("Cyril", setting.DefaultTeamId, course), (people["51"].firstname, (int?)people["51"].teamid, people["51"].persongroup.name));
                    Assert.Single(people["51"].personkeys);
                    // The discarded row 52 yields no person, even though a DiscardedTeam is set.
                    Assert.DoesNotContain("52", people.Keys);
                }
                // Unlike the version 4 import, both records get stamped here, the discarded one
                // included.
                Assert.All(Stamps(file), s => Assert.NotEqual("", s));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void J11_Stravne5WSImportPeople()
        {
            string category = U("Strávník");
            string course = U("8.H");
            // User, Password and Database match the uzivatelWS, hesloWS and databaze values in the
            // setting's url below.
            var stravne = new Stravne5WSStandIn { User = "jidelna", Password = "heslo", Database = "skola" };
            stravne.Klienti.Add(new Stravne5WSStandIn.Klient { EvCislo = 61, Jmeno = "Emil", Prijmeni = "Sytý", Kategorie = category, Trida = course, IDMedium1 = "1234567", Email1 = U("emil") });
            // This client's access is blocked from a past date, and the assertions expect it to be
            // imported anyway.
            stravne.Klienti.Add(new Stravne5WSStandIn.Klient { EvCislo = 62, Jmeno = "Filip", Prijmeni = "Blokovaný", Kategorie = category, PristupBlokaceOd = "20000101" });
            int port = FreePort();
            stravne.Start(port);
            try
            {
                // nickfield names the client field that is copied into nick, which here is Email1.
                var setting = new Stravne5WSSettings
                {
                    name = U("Stravné 5 WS"), url = $"http://127.0.0.1:{port}/WSStravne5.svc/XMLService/WSPSeznamKlientu?uzivatelWS=jidelna&hesloWS=heslo&databaze=skola",
                    nickfield = "Email1", chipimport1 = ChipImportFormat.Full
                };
                using (var ctx = new CsbehereDbContext())
                {
                    EnsureGlobals(ctx);
                    // The numbering set is saved first so that it has an id. The setting stores
                    // only that id in persidsetid_evcislo, not a navigation to the set.
                    setting.templateteam = NewTeam(ctx, "Vzor");
                    var persidset = NewPersidset(ctx);
                    ctx.SaveChanges();
                    setting.persidsetid_evcislo = persidset.persidsetid;
                    ctx.Stravne5WSSettings.Add(setting);
                    ctx.SaveChanges();
                }

                Run(typeof(Stravne5WSImportPeopleJob), ("s5wssettingid", setting.s5wssettingid));

                using (var ctx = new CsbehereDbContext())
                {
                    var people = People(ctx, setting.persidsetid_evcislo.Value).ToDictionary(p => ExtId(p, setting.persidsetid_evcislo.Value));
                    // The person's team is named after the client's Kategorie, and an unblocked
                    // client has ignoreteamroles false.
                    Assert.Equal(("Emil", category, course, false), (people["61"].firstname, people["61"].team.name, people["61"].persongroup.name, people["61"].ignoreteamroles));
                    // The blocked client 62 is imported with ignoreteamroles set.
                    Assert.True(people["62"].ignoreteamroles);
                    Assert.Equal(stravne.Klienti[0].Email1, people["61"].nick);
                    Assert.Single(people["61"].personkeys);
                }
            }
            finally
            {
                stravne.Stop();
            }
        }
    }
}
