/*
 * Imports person records into the CsBeHere Entity Framework model, matching each record to an
 * existing person by an external ID within one persid set. ImportPeople first reconciles records
 * against each other and the database: it resolves team and class, and checks that chip codes stay
 * distinguishable under the wiegand26 and mivezo encodings. It then applies names, classes, chips,
 * extra IDs and login, logging one line per person into an ImportLog. ImportPeopleSequentially
 * instead applies records one by one, so later records see earlier ones. Both open their own
 * DbContext and call SaveChanges only at the end, so an early return or exception leaves the
 * database unchanged.
 */
using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Text;
using System.Globalization;

namespace ImportExportLib
{
    public static class Import
    {
        /// <summary>
        /// Chooses what happens when an imported class (Group) matches no alias in the database.
        /// Stop logs and returns before SaveChanges, Create adds a new persongroup with that alias,
        /// and Skip drops the record and counts it as skipped.
        /// </summary>
        public enum MissingCourseHandlingStrategy
        {
            Stop = 1, Create = 2, Skip = 3
        }

        /// <summary>
        /// Switches for which fields the import writes. The properties are nullable and the imports
        /// test them with == true, so null behaves like false; all three default to true.
        /// </summary>
        public class ImportOptions
        {
            public bool? ImportName { get; set; } = true;
            public bool? ImportCourse { get; set; } = true;
            public bool? ImportChip { get; set; } = true;
        }

        /// <summary>
        /// One incoming record. ID is looked up among the external IDs of the persid set passed to
        /// the import; several records may carry the same ID or reach the same person, and the
        /// imports must reconcile them.
        /// </summary>
        public interface IPerson
        {
            string ID { get; }
            string FirstName { get; }
            string LastName { get; }
            string Group { get; }
            /// <summary>
            /// Chip codes of the record. When chips are imported they are read through Keys.Length,
            /// so the array must not be null then; an entry whose bytes is null is passed over by
            /// the distinguishability checks.
            /// </summary>
            keyinfo[] Keys { get; }
            int TeamId { get; }
            bool ForceTeam { get; }
            bool UpdateOnly { get; }
            bool NoTeamRoles { get; }
            /// <summary>
            /// Extra external IDs in other persid sets. ImportPeople rejects the whole import if
            /// any (set, id) pair appears twice across all records, and for each set listed here it
            /// makes the person's IDs in that set match this list.
            /// </summary>
            persidinfo[] AdditPersIds { get; }
            string Nick { get; }
        }

        /// <summary>
        /// Value describing one imported chip: its technology, its raw bytes as GetKeyBytes
        /// produced them, and a display name used in the log and stored on the personkey.
        /// </summary>
        public readonly struct keyinfo
        {
            public readonly KeyTechId keytechid;
            public readonly byte[] bytes;
            public readonly string name;

            public keyinfo(KeyTechId akeytechid, byte[] abytes, string aname)
            {
                keytechid = akeytechid;
                bytes = abytes;
                name = aname;
            }

            /// <summary>
            /// Equal when technology, byte content and name all match; bytes and name must be
            /// non-null on both sides, since SequenceEqual and Equals are called on them directly.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is keyinfo)
                {
                    var ki = (keyinfo)obj;
                    return keytechid == ki.keytechid && bytes.SequenceEqual(ki.bytes) && name.Equals(ki.name);
                }
                return false;
            }

            /// <summary>
            /// Adds the byte values, so reordered bytes give the same hash, e.g. {1,2} and {2,1}
            /// both add 3; Equals still compares the order, so this only affects spread.
            /// </summary>
            public override int GetHashCode()
            {
                return keytechid.GetHashCode() + bytes.Sum(b => (int)b) + name.GetHashCode();
            }
        }

        /// <summary>
        /// Pairs a persid set id with an external ID string; it is the unit checked for conflicts
        /// and applied to the person's persids.
        /// </summary>
        public readonly struct persidinfo
        {
            public readonly int persidsetid;
            public readonly string persid;

            public persidinfo(int apersidsetid, string apersid)
            {
                persidsetid = apersidsetid;
                persid = apersid;
            }
        }

        public class SimplePerson : IPerson
        {
            public string ID { get; set; }

            public string FirstName { get; set; }

            public string LastName { get; set; }

            public string Group { get; set; }

            public keyinfo[] Keys { get; set; }

            public int TeamId { get; set; }

            public bool ForceTeam { get; set; }

            public bool UpdateOnly { get; set; }

            public bool NoTeamRoles { get; set; }

            /// <summary>
            /// Defaults to an empty array because ImportPeople calls SelectMany and ToLookup on it
            /// for every record without a null check.
            /// </summary>
            public persidinfo[] AdditPersIds { get; set; } = Array.Empty<persidinfo>();

            public string Nick { get; set; }
        }

        private enum ChipResultType
        {
            NoChange, Stolen, Added
        }

        /// <summary>
        /// Turns a hex string into bytes two characters at a time, taking each even index as the
        /// start of a pair; "0A1F" gives {0x0A, 0x1F}. An odd length makes the last Substring run
        /// past the end and throw, and a non-hex pair throws FormatException.
        /// </summary>
        private static byte[] GetBinaryFromHexString(string s)
        {
            return Enumerable.Range(0, s.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(s.Substring(x, 2), 16)).ToArray();
        }

        /// <summary>
        /// Non-throwing form of the hex parser: rejects odd lengths up front, parses every pair,
        /// and succeeds only if all pairs parsed. An empty string counts as valid and yields an
        /// empty array.
        /// </summary>
        private static bool TryGetBinaryFromHexString(string s, out byte[] bytes)
        {
            if (s.Length % 2 != 0)
            {
                bytes = null;
                return false;
            }
            // Each pair becomes a (parsed, value) tuple, so the whole string is examined before
            // deciding; Item1 carries the success of that pair.
            var d = Enumerable.Range(0, s.Length).Where(x => x % 2 == 0).Select(x => { if (byte.TryParse(s.Substring(x, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var bb)) { return (true, bb); } else { return (false, bb); } }).ToList();
            if (d.All(b => b.Item1))
            {
                bytes = d.Select(b => b.Item2).ToArray();
                return true;
            }
            else
            {
                bytes = null;
                return false;
            }
        }

        /// <summary>
        /// Parses a hex Mifare code and returns its bytes in reverse order, so "04A1B2" becomes
        /// {0xB2, 0xA1, 0x04}; a string that fails the hex parse returns false with null bytes.
        /// </summary>
        public static bool TryGetHexMifareKeyBytes(string PersonKeyCode, out byte[] bytes)
        {

            if (TryGetBinaryFromHexString(PersonKeyCode, out var abytes))
            {
                if (abytes.Length == 7) // byl to databazovy format: key se zadava standardne stejne jako uid, tedy v pomyslnem endianu (pujde jen o uid!)
                {
                    bytes = abytes.Reverse().ToArray();
                }
                else // byl to databazovy format: key se zadava bytovy reprezentaci klice
                {
                    bytes = abytes.Reverse().ToArray();
                }
                return true;
            }
            else
            {
                bytes = null;
                return false;
            }
        }

        /// <summary>
        /// Converts an imported chip code into the byte form stored for its format. Full and
        /// FlipFull codes are decimal numbers, Mifare codes are hex, and Descriptor codes are hex
        /// after a leading 'E'. Any parse failure throws, and a format outside these four raises
        /// InvalidOperationException.
        /// </summary>
        public static byte[] GetKeyBytes(string PersonKeyCode, ChipImportFormat PersonChipFormat)
        {
            switch (PersonChipFormat)
            {
                case ChipImportFormat.FlipFull:
                case ChipImportFormat.Full:
                    {
                        // The decimal value becomes four bytes and is reversed. On a little-endian
                        // machine "258" (0x00000102) gives {0x02,0x01,0x00,0x00} from BitConverter
                        // and {0x00,0x00,0x01,0x02} after Reverse, most significant byte first.
                        // Negative values or values above uint.MaxValue fail TryParse and throw
                        // below.
                        if (uint.TryParse(PersonKeyCode, out var digitcount))
                        {
                            return BitConverter.GetBytes(digitcount).Reverse().ToArray();
                        }
                        else
                        {
                            throw new Exception(PersonKeyCode + " není platný mivezo kód čipu!");
                        }
                    }
                case ChipImportFormat.Mifare:
                    {
                        if (ImportExportLib.Import.TryGetHexMifareKeyBytes(PersonKeyCode, out var bytes))
                        {
                            return bytes;
                        }
                        else
                        {
                            throw new Exception(PersonKeyCode + " is no valid mifare key code!");
                        }
                    }
                case ChipImportFormat.Descriptor:
                    {
                        // An empty code makes the index throw before this check runs, and a null
                        // code throws too; GetKeyBytes_EmptyAware is the entry that screens those
                        // out.
                        if(PersonKeyCode[0] != 'E') //ndef cisla zacinaji vzdy na E
                        {
                            throw new Exception("Číslo karty (" + PersonKeyCode + ") nezačíná E!");
                        }
                        else
                        {
                            // The rest of the code after the 'E' goes to the throwing hex helper,
                            // so "E0102" gives {0x01, 0x02} and an odd count of hex digits throws.
                            return GetBinaryFromHexString(PersonKeyCode.Substring(1));
                        }
                    }
                default:
                    throw new InvalidOperationException(string.Format("bakalari: cannot get personkeybytes for key format {0}", PersonChipFormat));
            }
        }

        /// <summary>
        /// Lets callers pass blank chip cells: a null or empty code yields null bytes instead of an
        /// exception, and the distinguishability checks in ImportPeople pass over keys with null
        /// bytes.
        /// </summary>
        public static byte[] GetKeyBytes_EmptyAware(string PersonKeyCode, ChipImportFormat PersonChipFormat)
        {
            if(string.IsNullOrEmpty(PersonKeyCode))
            {
                return null;
            }
            else
            {
                return GetKeyBytes(PersonKeyCode, PersonChipFormat);
            }
        }

        /// <summary>
        /// Gives the KeyTechId for a chip format, to be paired in a keyinfo with the bytes from
        /// GetKeyBytes. The pairing matters because the import checks interpret byte lengths per
        /// technology; for example, visfullem must have 4 bytes.
        /// </summary>
        public static KeyTechId GetKeyTechId(ChipImportFormat PersonChipFormat)
        {
            switch (PersonChipFormat)
            {
                case ChipImportFormat.FlipFull:
                    {
                        return KeyTechId.visflipfullem;
                    }
                case ChipImportFormat.Full:
                    {
                        return KeyTechId.visfullem;
                    }
                case ChipImportFormat.Mifare:
                    {
                        return KeyTechId.mifareuid;
                    }
                case ChipImportFormat.Descriptor:
                    {
                        return KeyTechId.descriptor;
                    }
                default:
                    throw new InvalidOperationException(string.Format("bakalari: cannot get personkeytechid for key format {0}", PersonChipFormat));
            }
        }

        /// <summary>
        /// Bulk import that reconciles all records before applying any. persidsetid selects the
        /// external ID set that identifies people, and AmbiguousTeamId is the team for new people
        /// whose records name different teams. obligatorybutemptypersongroupid is the class given
        /// to records lacking one when their team requires a class. interactive allows a WPF
        /// question about records missing a required class.
        /// </summary>
        public static ImportLog ImportPeople(IEnumerable<IPerson> importedPeople, ImportOptions Options, int persidsetid, int? AmbiguousTeamId, int? obligatorybutemptypersongroupid, MissingCourseHandlingStrategy MissingCourseHandlingStrategy, bool interactive)
        {
            if (importedPeople == null)
            {
                throw new ArgumentNullException(nameof(importedPeople));
            }
            if (Options == null)
            {
                throw new ArgumentNullException(nameof(Options));
            }
            var l = new ImportLog();
            // Count() enumerates importedPeople, and later steps enumerate it several more times,
            // so the sequence must yield the same records on every pass.
            if (importedPeople.Count() == 0)
            {
                l.Summary = "Žádné osoby k importování";
                return l;
            }
            // Collects every (set, id) pair from all records' additional IDs and finds pairs used
            // more than once; any such pair stops the import before the database is opened. For
            // example, two records both listing (3, "A7") abort it, as does one record listing
            // that pair twice.
            var idconflicts = importedPeople.SelectMany(ip => ip.AdditPersIds.Select(api => (api.persidsetid, api.persid))).GroupBy(id => id).Where(g => g.Count() > 1).ToList();
            if (idconflicts.Any())
            {
                l.Summary = "Nelze importovat - nalezena konfliktní dodatečná id: \r\n" + string.Join(Environment.NewLine, idconflicts.Select(c => c.Key.persid));
                return l;
            }
            // Nicks shared by two or more records, keyed by nick. Such nicks are never written:
            // new people get an empty nick and existing people keep theirs. Empty and null nicks
            // are left out of the grouping.
            var importedpeoplebylogin = importedPeople.Where(k => !string.IsNullOrEmpty(k.Nick)).GroupBy(k => k.Nick).Where(g => g.Count() > 1).ToDictionary(g => g.Key, g => g.ToList());
            foreach (var keyval in importedpeoplebylogin)
            {
                l.AddMessage("Osobám " + string.Join(", ", keyval.Value.Select(k => k.FirstName + " " + k.LastName)) + " nebude importován login, neboť jej mají shodný: " + keyval.Key);
            }
            using (var context = new CsbehereDbContext())
            {
                // Single throws if the persid set does not exist. peoplebyid maps every external
                // ID of that set, main or not, to its person, and ToDictionary throws if the set
                // holds one ID twice.
                var persidset = context.persidsets.Single(p => p.persidsetid == persidsetid);
                var peoplebyid = persidset.persids.ToDictionary(i => i.persid1, i => i.person);
                // Groups records by the person they resolve to. Matched records get the key
                // (person, null), so records with different IDs of the same person land in one
                // group. Unmatched records get (null, ID), so they group by ID. Each group yields
                // at most one kvs entry.
                var grouped = importedPeople.ToLookup(i => peoplebyid.TryGetValue(i.ID, out var p) ? (p, (string)null) : ((person)null, i.ID));
                int skipped = 0;
                // One entry per person to import: the records of its group, the record chosen as
                // source, the database person or null, the target team, and whether that team is
                // forced.
                var kvs = new List<(IEnumerable<IPerson> importedpeople, IPerson person, person existing, team team, bool forceteam)>();
                foreach (var part in grouped)
                {
                    // Distinct team ids of all records in the group, and below those of records
                    // flagged ForceTeam.
                    var teamids = part.Select(i => i.TeamId).Distinct().ToList();
                    var teamidsforced = part.Where(i => i.ForceTeam).Select(i => i.TeamId).Distinct().ToList();
                    if (part.Key.Item1 == null)
                    {
                        //novy zaznam
                        var first = part.First();
                        // All records of a new ID must agree on first name, last name and group,
                        // or the whole group is skipped; the first record then serves as source.
                        if (part.All(i => ImportedPeopleEquals(i, first)))
                        {
                            int? teamid;
                            bool wasteamunambigous;
                            // Team choice for a new person: exactly one forced team wins and marks
                            // the team as forced. Otherwise several distinct teams fall back to
                            // AmbiguousTeamId, and a single team is used as is. With two different
                            // forced teams the general branches decide, e.g. forced 4 and 5 with
                            // teamids {4,5} take AmbiguousTeamId.
                            if (teamidsforced.Count == 1)
                            {
                                teamid = teamidsforced.Single();
                                wasteamunambigous = true;
                            }
                            else if (teamids.Count > 1)
                            {
                                teamid = AmbiguousTeamId;
                                wasteamunambigous = false;
                            }
                            else
                            {
                                teamid = teamids.Single();
                                wasteamunambigous = false;
                            }
                            // A null teamid can only come from a null AmbiguousTeamId, so
                            // ambiguous new people are skipped when no fallback team was given;
                            // context.teams.Single throws if the chosen id has no team.
                            if (teamid != null)
                            {
                                kvs.Add((part, first, null, context.teams.Single(t => t.teamid == teamid), wasteamunambigous));
                            }
                            else
                            {
                                l.AddMessage(string.Format("Přeskočeno ({0}) chybných záznamů s ID {1} - nejednoznačný tým", part.Count(), part.Key.Item2));
                                skipped += part.Count();
                            }
                        }
                        else
                        {
                            l.AddMessage(string.Format("Přeskočeno ({0}) chybných záznamů s ID {1} - záznamy s různým jménem/příjmením/skupinou, ovšem se stejným ID", part.Count(), part.Key.Item2));
                            skipped += part.Count();
                        }
                    }
                    else
                    {
                        // For a known person only the record carrying the person's main ID in this
                        // set is authoritative; records that reach the person through secondary
                        // IDs count only as duplicates. mainextnr is null when the person has no
                        // main ID in this set, and then no record matches.
                        var mainextnr = part.Key.Item1.persids.SingleOrDefault(pid => pid.persidsetid == persidset.persidsetid && pid.ismain)?.persid1;
                        var correctsources = part.Where(i => i.ID == mainextnr).ToList();
                        if (correctsources.Count == 0)
                        {
                            //vadny import - v datech neni ridici zaznam - preskocime osobu
                            foreach (var ps in part)
                            {
                                // Without the controlling record none of the group is used; each
                                // record is logged and counted as skipped.
                                l.AddMessage("Přeskočen záznam " + ps.FirstName + " " + ps.LastName + " (" + ps.ID + ") - v importovaných datech chybí řídicí záznam " + mainextnr);
                                skipped++;
                            }
                        }
                        else
                        {
                            // Several records with the main ID must agree on name and group. One
                            // forced team among all records of the group overrides the person's
                            // current team; otherwise the current team is kept and the flag stays
                            // false, so the apply step leaves the team alone.
                            var first = correctsources.First();
                            if (correctsources.All(i => ImportedPeopleEquals(i, first)))
                            {
                                if(teamidsforced.Count == 1)
                                {
                                    var forcedteamid = teamidsforced.Single();
                                    var forcedteam = context.teams.Single(t => t.teamid == forcedteamid);
                                    kvs.Add((part, first, part.Key.Item1, forcedteam, true));
                                }
                                else
                                {
                                    kvs.Add((part, first, part.Key.Item1, part.Key.Item1.team, false));
                                }
                            }
                            else
                            {
                                l.AddMessage(string.Format("Přeskočeno ({0}) chybných záznamů s řídicím ID {1} (záznamy s různým jménem/příjmením/skupinou, ovšem se stejným řídicím ID)", part.Count(), mainextnr));
                                skipped += part.Count();
                            }
                        }
                    }
                }
                // Keys are upper-cased so class names match aliases case-insensitively, e.g. "4a"
                // finds alias "4A"; two aliases differing only in case make ToDictionary throw.
                var pg = context.persongroupaliases.ToDictionary(pga => pga.alias.ToUpper(), pga => pga.persongroup); //aliasy se porovnavaji bez ohledu na velikost pismen

                var normalizedbygroup = new List<(IEnumerable<IPerson>, IPerson, person, team, bool, persongroup)>();
                foreach (var kv in kvs)
                {
                    // An existing person whose team is not being forced, and whose current team
                    // has dontupdatepersongrouponimport set, keeps the class it already has,
                    // whatever the record or options say.
                    if (kv.Item3 != null && !kv.Item5 && kv.Item3.team.dontupdatepersongrouponimport)
                    {
                        normalizedbygroup.Add((kv.importedpeople, kv.person, kv.Item3, kv.Item4, kv.Item5, kv.Item3.persongroup));
                    }
                    else if (Options.ImportCourse == true && (kv.Item4.requiresgroup && obligatorybutemptypersongroupid != null || !string.IsNullOrEmpty(kv.person.Group)))
                    {
                        if (string.IsNullOrEmpty(kv.person.Group))
                        {
                            // Single throws when the fallback id matches no persongroup.
                            normalizedbygroup.Add((kv.importedpeople, kv.person, kv.Item3, kv.Item4, kv.Item5, context.persongroups.Single(pg2 => pg2.persongroupid == obligatorybutemptypersongroupid.Value)));
                        }
                        else if (pg.TryGetValue(kv.person.Group.ToUpper(), out var newpid))
                        {
                            normalizedbygroup.Add((kv.importedpeople, kv.person, kv.Item3, kv.Item4, kv.Item5, newpid));
                        }
                        else switch (MissingCourseHandlingStrategy)
                            {
                                // The new group, with the record's name as alias, goes into the
                                // context and into pg, so later records naming the same class in
                                // any case reuse it instead of creating another. It is stored only
                                // by the final SaveChanges.
                                case MissingCourseHandlingStrategy.Create:
                                    var newgroup = context.persongroups.Add(new persongroup { name = kv.person.Group });
                                    newgroup.persongroupaliases.Add(new persongroupalias { alias = kv.person.Group, persongroup = newgroup });
                                    pg[kv.person.Group.ToUpper()] = newgroup;
                                    normalizedbygroup.Add((kv.importedpeople, kv.person, kv.Item3, kv.Item4, kv.Item5, newgroup));
                                    break;
                                case MissingCourseHandlingStrategy.Skip:
                                    l.AddMessage("Přeskočen záznam " + kv.person.FirstName + " " + kv.person.LastName + " (" + kv.person.ID + ") i s případnými duplicitami - neznámá třída '" + kv.person.Group + "'");
                                    // Skip drops the whole group, so every record in it counts as
                                    // skipped.
                                    skipped += kv.importedpeople.Count();
                                    break;
                                case MissingCourseHandlingStrategy.Stop:
                                    l.AddMessage("Import přerušen, žádné změny neprovedeny: " + kv.person.FirstName + " " + kv.person.LastName + " (" + kv.person.ID + ") - neznámá třída '" + kv.person.Group + "'");
                                    // Returning here disposes the context without SaveChanges, so
                                    // groups already created under Create and every other pending
                                    // change are discarded.
                                    return l;
                                default:
                                    throw new Exception("unknown strategy");
                            }
                    }
                    else
                    {
                        normalizedbygroup.Add((kv.importedpeople, kv.person, kv.Item3, kv.Item4, kv.Item5, null));
                    }
                }

                var normalized = new List<(IEnumerable<IPerson>, IPerson, person, team, bool, persongroup)>();
                var warnings = new List<(IPerson, team)>();
                var teams = context.teams.ToDictionary(t => t.teamid);
                foreach (var kv in normalizedbygroup)
                {
                    // The team the person will end up in: the chosen team, or else the person's
                    // current one.
                    var forceteam = kv.Item4 ?? kv.Item3.team;
                    // A record is held back when its team requires a class and none will be there.
                    // With classes imported the resolved class is checked; otherwise it is the
                    // class the person already has in the database, which is null for new people.
                    // Held-back records never reach the apply loop.
                    if (forceteam.requiresgroup && (Options.ImportCourse == true ? kv.Item6 == null : kv.Item3?.persongroup == null))
                    {
                        warnings.Add((kv.Item2, forceteam));
                    }
                    else
                    {
                        normalized.Add(kv);
                    }
                }

                // Only the first held-back record is shown in the question. OK continues without
                // the held-back records; Cancel logs that record and returns before SaveChanges,
                // so nothing is stored. Non-interactive runs continue without asking.
                if (warnings.Any() & interactive)
                {
                    var warning = warnings.First();
                    if (Options.ImportCourse == true)
                    {
                        if (!AskSkipRecords("Některé záznamy v importních datech nemají vyplněnou třídu, přestože je třída povinná pro vybranou kategorii '" + warning.Item2.name + "'. Přeskočit tyto záznamy?"))
                        {
                            l.AddMessage("Import ukončen: " + warning.Item1.FirstName + " " + warning.Item1.LastName + " (" + warning.Item1.ID + ") - chybí třída!");
                            return l;
                        }
                    }
                    else //else pokud nemazeme tridy, tak to znamena, ze u existujicich zaznamu v DB chybi informace o tride
                    {
                        if (!AskSkipRecords("Některé záznamy v databázi nemají vyplněnou třídu, přestože je třída povinná pro vybranou kategorii '" + warning.Item2.name + "'. Přeskočit tyto záznamy?"))
                        {
                            l.AddMessage("Import ukončen: " + warning.Item1.FirstName + " " + warning.Item1.LastName + " (" + warning.Item1.ID + ") - chybí třída!");
                            return l;
                        }
                    }
                }
                // Pairs of a record and a key index whose chip must not be written. The two checks
                // below fill it and the apply loop consults it, using the same IPerson instance as
                // key in both places.
                HashSet<(IPerson, int)> skipcards = new HashSet<(IPerson, int)>();
                if (Options.ImportChip == true)
                {
                    //wiegand26 check
                    var allowwiegand26 = context.csbehereglobals.Single().allowwiegand26;
                    if (allowwiegand26)
                    {
                        // Keyed by byte content through EnumerableComparer, since arrays otherwise
                        // compare by reference. The first record in import order to claim a 3-byte
                        // code keeps it, and later chips with that code are skipped with a
                        // message.
                        var imported = new Dictionary<byte[], (IPerson, byte[])>(new EnumerableComparer<byte>());
                        foreach (var kvkv in normalized)
                        {
                            for (var i = 0; i < kvkv.Item2.Keys.Length; i++)
                            {
                                var currk = kvkv.Item2.Keys[i];
                                if (currk.bytes == null)
                                {
                                    continue;
                                }
                                byte[] kb;

                                // Reduces each chip to the three bytes a wiegand26 reader would
                                // see: wiegand26 as is, descriptor the last 3 of 5 bytes,
                                // visflipfullem the last 3 of 4, and mifareuid its last 3;
                                // visfullem chips are left out. A wrong length throws, aborting
                                // the import unsaved. Descriptor {01,02,0A,0B,0C} reduces to
                                // {0A,0B,0C} and collides with wiegand26 {0A,0B,0C}.
                                switch (currk.keytechid)
                                {
                                    case KeyTechId.wiegand26:
                                        if(currk.bytes.Length != 3)
                                        {
                                            throw new InvalidOperationException("import hlasi wiegand26, ale nedodava 3 bajty?!");
                                        }
                                        kb = currk.bytes;
                                        break;
                                    case KeyTechId.descriptor:
                                        if (currk.bytes.Length != 5)
                                        {
                                            throw new InvalidOperationException("import hlasi fullem, ale nedodava 5 bajtu?!");
                                        }
                                        kb = currk.bytes.Skip(2).ToArray();
                                        break;
                                    case KeyTechId.visfullem:
                                        if (currk.bytes.Length == 4)
                                        {
                                            continue;
                                        }
                                        throw new InvalidOperationException("import hlasi mivezo, ale nedodava 4 bajty?!");
                                    case KeyTechId.visflipfullem:
                                        if (currk.bytes.Length != 4)
                                        {
                                            throw new InvalidOperationException("import hlasi visem, ale nedodava 4 bajty?!");
                                        }
                                        kb = currk.bytes.Skip(1).ToArray();
                                        break;
                                    case KeyTechId.mifareuid:
                                        // For a mifareuid shorter than 3 bytes, Skip gets a
                                        // negative count and returns all bytes, which then fails
                                        // the length check below.
                                        kb = currk.bytes.Skip(currk.bytes.Length - 3).ToArray();
                                        break;
                                    default:
                                        throw new InvalidOperationException("neznama technologie cipu");
                                }
                                if(kb.Length != 3)
                                {
                                    throw new InvalidOperationException("nepodarilo se ziskat wiegand26 bajty");
                                }
                                if(imported.TryGetValue(kb, out var old))
                                {
                                    l.AddMessage("Osobě " + kvkv.Item2.LastName + " " + kvkv.Item2.FirstName + " nebude importován čip " + BitConverter.ToString(currk.bytes) + ", neboť není pro wiegand26 rozlišitelný od čipu " + BitConverter.ToString(old.Item2) + " osoby " + old.Item1.LastName + " " + old.Item1.FirstName + ".");
                                    skipcards.Add((kvkv.Item2, i));
                                }
                                else
                                {
                                    imported.Add(kb, (kvkv.Item2, currk.bytes));
                                }
                            }
                        }
                    }
                    //mivezo26 check
                    var imported2 = new Dictionary<byte[], (IPerson, byte[])>(new EnumerableComparer<byte>());
                    foreach (var kvkv in normalized)
                    {
                        for (var i = 0; i < kvkv.Item2.Keys.Length; i++)
                        {
                            var currk = kvkv.Item2.Keys[i];
                            try
                            {
                                var tempb = currk.bytes;
                            }
                            catch (Exception e)
                            {
                                l.AddMessage("Osobě " + kvkv.Item2.LastName + " " + kvkv.Item2.FirstName + " nebude importován čip " + currk.name + ": " + e.Message);
                                skipcards.Add((kvkv.Item2, i));
                                continue;
                            }
                            if (currk.bytes != null)
                            {
                                byte[] kb;
                                switch (currk.keytechid)
                                {
                                    case KeyTechId.wiegand26:
                                        {
                                            if (currk.bytes.Length != 3)
                                            {
                                                throw new InvalidOperationException("import hlasi wiegand26, ale nedodava 3 bajty?!");
                                            }
                                            if (allowwiegand26)
                                            {
                                                continue;
                                            }
                                            throw new InvalidOperationException("nelze importovat wiegand26, kdyz neni v db povolen!");
                                        }
                                    case KeyTechId.descriptor:
                                        {
                                            if (currk.bytes.Length != 5)
                                            {
                                                throw new InvalidOperationException("import hlasi fullem, ale nedodava 5 bajtu?!");
                                            }
                                            // Example: descriptor {01,02,0A,0B,0C} gives the
                                            // mivezo code {02,0A,0B,0C}.
                                            kb = currk.bytes.Skip(1).ToArray();
                                            break;
                                        }
                                    case KeyTechId.visfullem:
                                    case KeyTechId.visflipfullem:
                                        {
                                            if (currk.bytes.Length != 4)
                                            {
                                                throw new InvalidOperationException("import hlasi mivezo, ale nedodava 4 bajty?!");
                                            }
                                            kb = currk.bytes;
                                        }
                                        break;
                                    case KeyTechId.mifareuid:
                                        try
                                        {
                                            kb = CsbehereDbContext.GetMIVEZOCodeFromMifare(currk.bytes).ToArray();
                                        }
                                        catch (Exception e)
                                        {
                                            l.AddMessage("Osobě " + kvkv.Item2.LastName + " " + kvkv.Item2.FirstName + " nebude importován čip " + currk.name + ": " + e.Message);
                                            skipcards.Add((kvkv.Item2, i));
                                            continue;
                                        }
                                        break;
                                    default:
                                        throw new InvalidOperationException("neznama technologie cipu");
                                }
                                if (kb.Length != 4)
                                {
                                    throw new InvalidOperationException("nepodarilo se ziskat mivezo bajty");
                                }
                                if (imported2.TryGetValue(kb, out var old))
                                {
                                    l.AddMessage("Osobě " + kvkv.Item2.LastName + " " + kvkv.Item2.FirstName + " nebude importován čip " + BitConverter.ToString(currk.bytes) + ", neboť není pro mivezo kódovaní rozlišitelný od čipu " + BitConverter.ToString(old.Item2) + " osoby " + old.Item1.LastName + " " + old.Item1.FirstName + ".");
                                    skipcards.Add((kvkv.Item2, i));
                                }
                                else
                                {
                                    imported2.Add(kb, (kvkv.Item2, currk.bytes));
                                }
                            }
                        }
                    }
                }

                int cntnochange = 0;
                int cntchanged = 0;
                int cntadded = 0;
                var newpersons = new List<person>();
                var newpersids = new List<persid>();
                // Applies each accepted person. Changes are only tracked in the context here;
                // nothing reaches the database before SaveChanges below.
                foreach (var kv in normalized)
                {
                    var existing = kv.Item3;
                    var newp = kv.Item2;
                    var dbp = existing;

                    var personalreadychanged = false;
                    if (existing == null)
                    {
                        //novy zaznam
                        dbp = new person { nick = newp.Nick == null || importedpeoplebylogin.ContainsKey(newp.Nick) ? "" : newp.Nick, passwordsalt = "", passwordhash = new byte[0], team = kv.Item4 };
                        dbp.persids.Add(new persid { ismain = true, persidsetid = persidset.persidsetid, persid1 = newp.ID });
                        newpersons.Add(dbp);
                    }
                    else
                    {
                        // The team of an existing person changes only when a team was forced and
                        // it differs from the current one.
                        if (kv.Item5 && dbp.team != kv.Item4)
                        {
                            dbp.team = kv.Item4;
                            personalreadychanged = true;
                        }
                    }

                    var blocked = false;
                    var unblocked = false;
                    // NoTeamRoles is applied whatever the options: its presence turns
                    // ignoreteamroles on and its absence turns it off, and each switch is recorded
                    // for the log.
                    if (newp.NoTeamRoles)
                    {
                        if (!dbp.ignoreteamroles)
                        {
                            dbp.ignoreteamroles = true;
                            blocked = true;
                        }
                    }
                    else if (dbp.ignoreteamroles)
                    {
                        dbp.ignoreteamroles = false;
                        unblocked = true;
                    }

                    var namechanged = false;
                    if (Options.ImportName == true)
                    {
                        // Null names are stored as empty strings, so a null imported first name
                        // against an empty stored one counts as unchanged.
                        var firstname = string.IsNullOrEmpty(newp.FirstName) ? string.Empty : newp.FirstName;
                        var lastname = string.IsNullOrEmpty(newp.LastName) ? string.Empty : newp.LastName;
                        if (dbp.firstname != firstname || dbp.lastname != lastname)
                        {
                            namechanged = true;
                            dbp.firstname = firstname;
                            dbp.lastname = lastname;
                        }
                    }
                    var grouprelationchanged = false;
                    if (Options.ImportCourse == true)
                    {
                        // Compared by id, so a null target for a person in a class removes the
                        // class; in the dontupdatepersongrouponimport case the target is the
                        // current class and nothing changes.
                        if (dbp.persongroup?.persongroupid != kv.Item6?.persongroupid)
                        {
                            grouprelationchanged = true;
                            dbp.persongroup = kv.Item6;
                        }
                    }

                    var deletedkeys = new List<(string keyname, person person)>();
                    var addedkeys = new List<string>();
                    if (Options.ImportChip == true)
                    {
                        for (int i = 0; i < newp.Keys.Length; i++)
                        {
                            var correspondingkey = newp.Keys[i];
                            // Chips marked by the checks above are left out entirely.
                            if (!skipcards.Contains((newp, i)))
                            {
                                // Searches the database for this chip. A chip found on another
                                // person, or on nobody, is taken over: it moves to this person,
                                // its duty is cleared, it is renamed, and the previous owner is
                                // kept for the log. In both cases PreciseInfos then updates the
                                // stored chip from the imported data.
                                var matchingdbk = personkey.FindPersonKey(context, context.personkeys, correspondingkey.keytechid, correspondingkey.bytes);
                                if (matchingdbk != null)
                                {
                                    //nalezen
                                    if (matchingdbk.person != dbp)
                                    {
                                        //prevzat
                                        deletedkeys.Add((correspondingkey.name, matchingdbk.person));
                                        matchingdbk.person = dbp;
                                        matchingdbk.persondutyid = null;
                                        matchingdbk.name = correspondingkey.name;
                                    }
                                    matchingdbk.PreciseInfos(correspondingkey.keytechid, correspondingkey.bytes); //nastavime ziskane informace o cipu, pokud cip obsahuje vice informaci, nez overeni uzivatel pri zapisu (cipy s 'zamky', ktere byly zmeneny jinou aplikaci nez csbehere) - musime je pak zpracovat
                                }
                                else
                                {
                                    //dany key jeste nemame evidovany - je potreba ho pridat
                                    var p = new personkey { name = correspondingkey.name, personkeycatid = context.csbehereglobals.Single().defaultpersonkeycatid };
                                    p.SetData(correspondingkey.keytechid, correspondingkey.bytes);
                                    dbp.personkeys.Add(p);
                                    addedkeys.Add(correspondingkey.name);
                                }
                            }
                        }
                    }
                    var persidschanged = false;
                    // Additional IDs grouped by persid set. For each set the record names, IDs the
                    // person has there but the record lacks are removed and missing ones are
                    // added; sets the record does not mention stay untouched.
                    foreach (var apis in newp.AdditPersIds.ToLookup(pid => pid.persidsetid, pid => pid.persid))
                    {
                        // currentpersids is a deferred query over dbp.persids, so each use sees
                        // the removals and additions made so far.
                        var currentpersids = dbp.persids.Where(pid => pid.persidsetid == apis.Key);
                        // ToList copies the items before the collection changes; removing from
                        // context.persids as well marks the row itself for deletion rather than
                        // only unlinking it from the person.
                        foreach (var rem in currentpersids.Where(pid => !apis.Contains(pid.persid1)).ToList())
                        {
                            dbp.persids.Remove(rem);
                            context.persids.Remove(rem);
                            persidschanged = true;
                        }
                        foreach (var nadd in apis.Where(api => !currentpersids.Any(cpi => cpi.persid1 == api)))
                        {
                            // ismain is evaluated as each new ID is created, after earlier
                            // additions, so in a set where the person had no IDs the first one
                            // added becomes main and the rest do not. New IDs also go into
                            // newpersids for the clash check after the loop.
                            var npid = new CSBeHereEFModel.persid { persidsetid = apis.Key, persid1 = nadd, ismain = !currentpersids.Any(), person = dbp };
                            dbp.persids.Add(npid);
                            newpersids.Add(npid);
                            persidschanged = true;
                        }
                    }

                    var loginchanged = false;
                    // Only existing people get a nick here, since a new person's nick was set at
                    // creation; an empty nick, or one shared by several records, never overwrites
                    // the stored one.
                    if (existing != null && !string.IsNullOrEmpty(newp.Nick) && existing.nick != newp.Nick && !importedpeoplebylogin.ContainsKey(newp.Nick))
                    {
                        dbp.nick = newp.Nick;
                        loginchanged = true;
                    }
                    var actionResult = new StringBuilder();
                    // A new person always counts as added; the flags only decide between changed
                    // and unchanged for existing people.
                    var somethingchanged = namechanged || grouprelationchanged || deletedkeys.Any() || addedkeys.Any() || personalreadychanged || blocked || unblocked || persidschanged || loginchanged;
                    if (existing == null)
                    {
                        actionResult.Append("Přidán ");
                        cntadded++;
                    }
                    else if (somethingchanged)
                    {
                        actionResult.Append("Změněn ");
                        cntchanged++;
                    }
                    else
                    {
                        actionResult.Append("Nezměněn ");
                        cntnochange++;
                    }
                    // The log shows the person's main ID in this set, or a placeholder when there
                    // is none.
                    actionResult.Append("záznam " + dbp.firstnamelastname + " (" + (dbp.persids.SingleOrDefault(pid => pid.persidsetid == persidset.persidsetid && pid.ismain)?.persid1 ?? "bez externího čísla") + ")");
                    if (namechanged && existing != null)
                    {
                        actionResult.Append(", změněna jména");
                    }
                    if (grouprelationchanged)
                    {
                        if (dbp.persongroup != null)
                        {
                            actionResult.Append(", zařazen/a do třídy " + dbp.persongroup.name);
                        }
                        else
                        {
                            // The class is looked up by dbp.persongroupid because the navigation
                            // property is already null at this point.
                            actionResult.Append(", vyřazen/a ze třídy " + context.persongroups.Find(dbp.persongroupid).name);
                        }
                    }
                    foreach (var delpair in deletedkeys)
                    {
                        // A taken-over chip that belonged to nobody is marked as unassigned;
                        // otherwise the previous owner is named together with their main ID in
                        // this set.
                        actionResult.Append(", předána" + (delpair.person == null ? " nepřiřazená" : "") + " karta " + delpair.keyname);
                        if (delpair.person != null)
                        {
                            actionResult.Append(" osoby " + (delpair.person.firstnamelastname ?? "???") + " (" + (delpair.person.persids.SingleOrDefault(pid => pid.persidsetid == persidset.persidsetid && pid.ismain)?.persid1 ?? "bez externího čísla") + ")");
                        }
                    }
                    foreach (var add in addedkeys)
                    {
                        actionResult.Append(", přidána karta " + add);
                        break;
                    }
                    if (personalreadychanged)
                    {
                        actionResult.Append(", zařazen/a do kategorie " + dbp.team.name);
                    }
                    if (blocked)
                    {
                        actionResult.Append(", zablokován");
                    }
                    if (unblocked)
                    {
                        actionResult.Append(", odblokován");
                    }
                    if (persidschanged)
                    {
                        actionResult.Append(", externí čísla upravena");
                    }
                    if (loginchanged)
                    {
                        actionResult.Append(", zadáno přihlašovací jméno");
                    }
                    // Records beyond the one used as source are reported and added to the skipped
                    // count; a group of three yields two skipped.
                    if (kv.Item1.Count() > 1)
                    {
                        actionResult.Append(string.Format(", přeskočeno ({0}) duplicitních záznamů", kv.Item1.Count() - 1));
                        skipped += kv.Item1.Count() - 1;
                    }
                    l.AddMessage(actionResult.ToString());
                }
                // After all people are processed, each newly added additional ID is searched in
                // the database. If it belongs to another person, that row is removed so the ID
                // moves to the new owner. If the database already gives it to this same person,
                // the import throws and ends without saving.
                foreach (var newpid in newpersids)
                {
                    var existing = context.persids.SingleOrDefault(pid => pid.persidsetid == newpid.persidsetid && pid.persid1 == newpid.persid1);
                    if (existing != null)
                    {
                        if (existing.person == newpid.person)
                        {
                            throw new Exception("jak to, ze jsem v db u cloveka " + existing.person.firstnamelastname + " nasel id " + newpid.persid1 + ", kdyz mu ho podle interniho protokolu teprv ted pridavam?!");
                        }
                        else
                        {
                            l.AddMessage("Odebráno id " + newpid.persid1 + " osobě " + existing.person.firstnamelastname + ", neboť musí být přiřazeno osobě " + newpid.person.firstnamelastname);
                            context.persids.Remove(existing);
                        }
                    }
                }
                // The summary lists only non-zero counters; with 2 added and 1 skipped, only those
                // two counts follow the leading word.
                l.Summary = "Celkem";
                if (cntadded > 0)
                {
                    l.Summary += string.Format(" přidáno: {0}", cntadded);
                }
                if (cntchanged > 0)
                {
                    l.Summary += string.Format(" změněno: {0}", cntchanged);
                }
                if (cntnochange > 0)
                {
                    l.Summary += string.Format(" beze změny: {0}", cntnochange);
                }
                if (skipped > 0)
                {
                    l.Summary += string.Format(" přeskočeno: {0}", skipped);
                }

                // New people enter the context only now, and one SaveChanges writes every tracked
                // change: people, chips, IDs, classes and groups created under Create.
                context.persons.AddRange(newpersons);
                context.SaveChanges();
            }
            return l;
        }

        /// <summary>
        /// Applies records one at a time in input order, without ImportPeople's cross-record
        /// reconciliation. Later records see people and chips created by earlier ones, so records
        /// sharing an ID update the same person in turn and the last values win. The team comes
        /// from each record's TeamId, and ForceTeam decides whether an existing person's team
        /// changes. removeoldkeys empties a person's chips before the record's chips are added.
        /// </summary>
        public static ImportLog ImportPeopleSequentially(IEnumerable<IPerson> importedPeople, ImportOptions Options, int persidsetid, MissingCourseHandlingStrategy MissingCourseHandlingStrategy, bool interactive, bool removeoldkeys)
        {
            if (importedPeople == null)
            {
                throw new ArgumentNullException(nameof(importedPeople));
            }
            if (Options == null)
            {
                throw new ArgumentNullException(nameof(Options));
            }
            var l = new ImportLog();
            if (importedPeople.Count() == 0)
            {
                l.Summary = "Žádné osoby k importování";
                return l;
            }
            using (var context = new CsbehereDbContext())
            {
                int skipped = 0;
                // Alias matching here is exact and case-sensitive, unlike in ImportPeople;
                // ToDictionary throws on a duplicate alias.
                var pg = context.persongroupaliases.ToDictionary(pga => pga.alias, pga => pga.persongroup);
                var normalizedbygroup = new List<(IPerson, persongroup)>();
                // Classes are resolved per record in input order before any database person is
                // looked at; the missing-class strategy behaves as in ImportPeople, except that
                // Skip counts one record.
                foreach (var ip in importedPeople)
                {
                    if (Options.ImportCourse == true && !string.IsNullOrEmpty(ip.Group))
                    {
                        if (pg.TryGetValue(ip.Group, out var newpid))
                        {
                            normalizedbygroup.Add((ip, newpid));
                        }
                        else switch (MissingCourseHandlingStrategy)
                        {
                            case MissingCourseHandlingStrategy.Create:
                                var newgroup = context.persongroups.Add(new persongroup { name = ip.Group });
                                newgroup.persongroupaliases.Add(new persongroupalias { alias = ip.Group, persongroup = newgroup });
                                pg[ip.Group] = newgroup;
                                normalizedbygroup.Add((ip, newgroup));
                                break;
                            case MissingCourseHandlingStrategy.Skip:
                                l.AddMessage("Přeskočen záznam " + ip.FirstName + " " + ip.LastName + " (" + ip.ID + ") - neznámá třída '" + ip.Group + "'");
                                skipped++;
                                break;
                            case MissingCourseHandlingStrategy.Stop:
                                l.AddMessage("Import přerušen, žádné změny neprovedeny: " + ip.FirstName + " " + ip.LastName + " (" + ip.ID + ") - neznámá třída '" + ip.Group + "'");
                                return l;
                            default:
                                throw new Exception("unknown strategy");
                        }
                    }
                    else
                    {
                        normalizedbygroup.Add((ip, null));
                    }
                }

                var persidset = context.persidsets.Single(p => p.persidsetid == persidsetid);
                // Same external-ID map as in ImportPeople; here it is also updated with each new
                // person during the apply loop.
                var peoplebyid = persidset.persids.ToDictionary(i => i.persid1, i => i.person);
                var normalized = new List<(IPerson, persongroup)>();
                var warnings = new List<(IPerson, team)>();
                var teams = context.teams.ToDictionary(t => t.teamid);
                foreach (var ip in normalizedbygroup)
                {
                    peoplebyid.TryGetValue(ip.Item1.ID, out var alreadyexisting);
                    // teams[...] throws KeyNotFoundException when a record names a team id absent
                    // from the database.
                    var teamtoset = teams[ip.Item1.TeamId];
                    // Held back under the same rule as in ImportPeople; without imported classes,
                    // the class stored on an existing person is checked.
                    if (teamtoset.requiresgroup && (Options.ImportCourse == true ? ip.Item2 == null : alreadyexisting?.persongroup == null))
                    {
                        warnings.Add((ip.Item1, teamtoset));
                    }
                    else
                    {
                        normalized.Add((ip.Item1, ip.Item2));
                    }
                }

                if (warnings.Any() & interactive)
                {
                    var warning = warnings.First();
                    if (Options.ImportCourse == true)
                    {
                        if (!AskSkipRecords("Některé záznamy v importních datech nemají vyplněnou třídu, přestože je třída povinná pro vybranou kategorii '" + warning.Item2.name + "'. Přeskočit tyto záznamy?"))
                        {
                            l.AddMessage("Import ukončen: " + warning.Item1.FirstName + " " + warning.Item1.LastName + " (" + warning.Item1.ID + ") - chybí třída!");
                            return l;
                        }
                    }
                    else //else pokud nemazeme tridu, tak to znamena, ze u existujicich zaznamu v DB chybi informace o tride
                    {
                        if (!AskSkipRecords("Některé záznamy v databázi nemají vyplněnou třídu, přestože je třída povinná pro vybranou kategorii '" + warning.Item2.name + "'. Přeskočit tyto záznamy?"))
                        {
                            l.AddMessage("Import ukončen: " + warning.Item1.FirstName + " " + warning.Item1.LastName + " (" + warning.Item1.ID + ") - chybí třída!");
                            return l;
                        }
                    }
                }
                

                int cntnochange = 0;
                int cntchanged = 0;
                int cntadded = 0;
                var newpersons = new List<person>();
                // Loads every chip into the context so FindPersonKeyLocal can search
                // context.personkeys.Local in memory; chips added during this loop are put there
                // too, so later records find them.
                context.personkeys.Load();
                foreach (var kv in normalized)
                {
                    var newp = kv.Item1;
                    // peoplebyid gains each new person below, so a later record with the same ID
                    // finds that person here and updates it instead of creating another.
                    peoplebyid.TryGetValue(newp.ID, out var dbp);
                    person It;

                    var personalreadychanged = false;
                    if (dbp == null)
                    {
                        //novy zaznam
                        if (newp.UpdateOnly)
                        {
                            l.AddMessage("Přeskočen záznam " + newp.FirstName + " " + newp.LastName);
                            continue;
                        }
                        // A new person gets empty nick and password data, the record's team, and
                        // the import ID as main ID in this set.
                        It = new person { nick = "", passwordsalt = "", passwordhash = new byte[0], team = teams[newp.TeamId] };
                        It.persids.Add(new persid { ismain = true, persidsetid = persidset.persidsetid, persid1 = newp.ID });
                        newpersons.Add(It);
                        peoplebyid.Add(newp.ID, It);
                    }
                    else
                    {
                        It = dbp;
                        // Only a forced team that differs replaces an existing person's team.
                        if (newp.ForceTeam && It.team.teamid != newp.TeamId)
                        {
                            It.team = teams[newp.TeamId];
                            personalreadychanged = true;
                        }
                    }

                    var namechanged = false;
                    if (Options.ImportName == true)
                    {
                        var firstname = string.IsNullOrEmpty(newp.FirstName) ? string.Empty : newp.FirstName;
                        var lastname = string.IsNullOrEmpty(newp.LastName) ? string.Empty : newp.LastName;
                        if (It.firstname != firstname || It.lastname != lastname)
                        {
                            namechanged = true;
                            It.firstname = firstname;
                            It.lastname = lastname;
                        }
                    }
                    var grouprelationchanged = false;
                    persongroup oldgroup = null;
                    if (Options.ImportCourse == true)
                    {

                        if (It.persongroup?.persongroupid != kv.Item2?.persongroupid)
                        {
                            grouprelationchanged = true;
                            // The previous class is kept so the log can name the class the person
                            // left.
                            oldgroup = It.persongroup;
                            It.persongroup = kv.Item2;
                        }
                    }

                    var deletedkeys = new List<(string keyname, person person)>();
                    var addedkeys = new List<string>();
                    if (Options.ImportChip == true)
                    {
                        if (removeoldkeys)
                        {
                            // ToList copies the chips before removal, since removing from the
                            // collection being enumerated would throw.
                            foreach (var key in It.personkeys.ToList())
                            {
                                It.personkeys.Remove(key);
                            }
                        }
                        foreach (var key in newp.Keys)
                        {
                            personkey matchingdbk;
                            try
                            {
                                // Any failure of the in-memory lookup is rethrown with the
                                // person's name, ending the import without saving.
                                matchingdbk = personkey.FindPersonKeyLocal(context, context.personkeys.Local, key.keytechid, key.bytes);
                            }
                            catch (Exception ex)
                            {
                                throw new ApplicationException("Problém při importu čipu uživatele " + newp.LastName + " " + newp.FirstName + ": " + ex.Message,ex);
                            }
                            // Found chips are taken over or refreshed as in ImportPeople.
                            if (matchingdbk != null)
                            {
                                //nalezen
                                if (matchingdbk.person != It)
                                {
                                    //prevzat
                                    deletedkeys.Add((key.name, matchingdbk.person));
                                    matchingdbk.person = It;
                                    matchingdbk.persondutyid = null;
                                    matchingdbk.name = key.name;
                                }
                                matchingdbk.PreciseInfos(key.keytechid, key.bytes); //nastavime ziskane informace o cipu, pokud cip obsahuje vice informaci, nez overeni uzivatel pri zapisu (cipy s 'zamky', ktere byly zmeneny jinou aplikaci nez csbehere) - musime je pak zpracovat
                            }
                            else
                            {
                                //dany key jeste nemame evidovany - je potreba ho pridat
                                var p = new personkey { name = key.name, personkeycatid = context.csbehereglobals.Single().defaultpersonkeycatid };
                                p.SetData(key.keytechid, key.bytes);
                                It.personkeys.Add(p);
                                // Adding the chip to context.personkeys as well puts it into
                                // Local, where later records' lookups see it.
                                context.personkeys.Add(p);
                                addedkeys.Add(key.name);
                            }
                        }
                    }

                    var actionResult = new StringBuilder();
                    var somethingchanged = namechanged || grouprelationchanged || deletedkeys.Any() || addedkeys.Any() || personalreadychanged;
                    // dbp holds the lookup made before this record was applied, so a person
                    // created by an earlier record with the same ID counts as changed or unchanged
                    // here, not as added.
                    if (dbp == null)
                    {
                        actionResult.Append("Přidán ");
                        cntadded++;
                    }
                    else if (somethingchanged)
                    {
                        actionResult.Append("Změněn ");
                        cntchanged++;
                    }
                    else
                    {
                        actionResult.Append("Nezměněn ");
                        cntnochange++;
                    }
                    actionResult.Append("záznam " + It.firstnamelastname + " (" + (It.persids.SingleOrDefault(pid => pid.persidsetid == persidset.persidsetid && pid.ismain)?.persid1 ?? "bez externího čísla") + ")");
                    if (namechanged && dbp != null)
                    {
                        actionResult.Append(", změněna jména");
                    }
                    if (grouprelationchanged)
                    {
                        if (It.persongroup != null)
                        {
                            actionResult.Append(", zařazen/a do třídy " + It.persongroup.name);
                        }
                        else
                        {
                            actionResult.Append(", vyřazen/a ze třídy " + oldgroup.name);
                        }
                    }
                    foreach (var delpair in deletedkeys)
                    {
                        actionResult.Append(", předána" + (delpair.person == null ? " nepřiřazená" : "") + " karta " + delpair.keyname);
                        if (delpair.person != null)
                        {
                            actionResult.Append(" osoby " + (delpair.person.firstnamelastname ?? "???") + " (" + (delpair.person.persids.SingleOrDefault(pid => pid.persidsetid == persidset.persidsetid && pid.ismain)?.persid1 ?? "bez externího čísla") + ")");
                        }
                    }
                    foreach (var add in addedkeys)
                    {
                        actionResult.Append(", přidána karta " + add);
                        break;
                    }
                    if (personalreadychanged)
                    {
                        actionResult.Append(", zařazen/a do kategorie " + It.team.name);
                    }
                    l.AddMessage(actionResult.ToString());
                }

                l.Summary = "Celkem";
                if (cntadded > 0)
                {
                    l.Summary += string.Format(" přidáno: {0}", cntadded);
                }
                if (cntchanged > 0)
                {
                    l.Summary += string.Format(" změněno: {0}", cntchanged);
                }
                if (cntnochange > 0)
                {
                    l.Summary += string.Format(" beze změny: {0}", cntnochange);
                }
                if (skipped > 0)
                {
                    l.Summary += string.Format(" přeskočeno: {0}", skipped);
                }

                context.persons.AddRange(newpersons);
                // All records are stored by this single SaveChanges; an exception or early return
                // before it leaves the database as it was.
                context.SaveChanges();
            }
            return l;
        }

        /// <summary>
        /// The WPF question sits in a method of its own, so that a non-interactive import (server,
        /// web) never compiles a method that names WPF types.
        /// </summary>
        private static bool AskSkipRecords(string text)
        {
            // OK, meaning skip the records and go on, is the only answer that returns true; Cancel
            // or closing the box returns false, and the callers then stop the import.
            return System.Windows.MessageBox.Show(text, "Pole třída je povinné", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK;
        }

        /// <summary>
        /// Records count as the same person when first name, last name and group are equal by
        /// ordinal comparison, with null equal only to null; keys, team and nick are not compared.
        /// </summary>
        private static bool ImportedPeopleEquals(IPerson p1, IPerson p2)
        {
            if (p1.FirstName != p2.FirstName)
            {
                return false;
            }
            if (p1.LastName != p2.LastName)
            {
                return false;
            }
            if (p1.Group != p2.Group)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Collects one message per processed or skipped record plus a summary line, and can turn
        /// them into a LogReport.
        /// </summary>
        public class ImportLog
        {
            private List<string> _entries = new List<string>();

            /// <summary>
            /// Exposes the live list, so entries added later also appear to existing readers.
            /// </summary>
            public IEnumerable<string> LogEntries
            {
                get
                {
                    return _entries;
                }
            }

            public string Summary { get; set; }

            public void AddMessage(string logMessage)
            {
                _entries.Add(logMessage);
            }

            internal void Clear()
            {
                _entries.Clear();
            }

            /// <summary>
            /// Copies the title, the summary and every entry, in order, into a new LogReport;
            /// entries are added with a null second argument.
            /// </summary>
            public CSBeHereReports.Reports.LogReport GenerateReport()
            {
                var l = new CSBeHereReports.Reports.LogReport();
                l.Title = "Import osob do systému CsBeHere";
                l.Summary = Summary;
                var report = l;
                foreach(var entry in _entries)
                {
                    report.AddMessage(entry, null);
                }
                return report;
            }
        }

        /// <summary>
        /// Compares sequences by content; the chip checks use it so that byte-array dictionary keys
        /// match by their bytes.
        /// </summary>
        public class EnumerableComparer<T> : IEqualityComparer<IEnumerable<T>>
        {
            public bool Equals(IEnumerable<T> x, IEnumerable<T> y)
            {
                // Two null sequences are equal by reference; one null and one non-null are
                // unequal.
                return ReferenceEquals(x, y) || 
                    x != null && y != null &&
                    x.SequenceEqual(y);
            } 
            /// <summary>
            /// Order-sensitive hash that starts at 17 and multiplies by 23 per element, wrapping on
            /// overflow in the default unchecked context. For bytes {1,2} it gives 23*17+1 = 392,
            /// then 23*392+2 = 9018. Null elements are skipped, and a null sequence throws.
            /// </summary>
            public int GetHashCode(IEnumerable<T> obj)
            {
                return obj
                    .Where(e => e != null)
                    .Select(e => e.GetHashCode())
                    .Aggregate(17, (a, b) => 23 * a + b);
            }
        }
    }
}
