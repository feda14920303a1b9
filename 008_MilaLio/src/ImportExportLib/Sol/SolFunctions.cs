/*
 * Moves data between a SOAP service and the local Entity Framework database in both directions. On
 * import, ReadPersons fetches and filters the person list, and CreatePersongroupMap collects the
 * distinct class names so they can be mapped to person groups. ImportPeople then merges the
 * records into a fresh context through the name, course and chip helpers, logs each outcome in a
 * LogReport and saves once at the end. On export, ExportAuthentications serializes authentications
 * that are not yet exported to XML, sends them, and marks them as exported when the service stored
 * any. EnsureConnectionInformation checks the URL and credentials that both service calls use, but
 * only the export calls it itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.ServiceModel;
using CSBeHereEFModel;
using System.Xml.Serialization;
using CSBeHereReports.Reports;
using System.Data.Entity;
using CSBeHereReports;
using CSBeHereSOL.SolServiceReference;

namespace ImportExportLib.Sol
{
	public static class SolFunctions
	{
		/// <summary>
		/// Only null counts as missing here, so empty strings pass. On success the message is null.
		/// </summary>
		public static (bool, string) EnsureConnectionInformation(SOLSetting soldbctx)
		{
			if (soldbctx.APIURL == null || soldbctx.APIUser == null || soldbctx.APIPassword == null)
			{
				return (false, "Nebyla specifikována všechna potřebná nastavení k provedení této akce.");
			}

			return (true, null);
		}

		public static List<SOLPersonDTO> ReadPersons(SOLSetting soldbctx)
		{
			// Same HTTPS transport binding as the export, except that the receive limit is raised
			// to int.MaxValue, so the default WCF size limit does not reject a large person list
			// returned as one XML string.
			EndpointAddress solEA = new EndpointAddress(soldbctx.APIURL);
			BasicHttpsBinding httpsBinding = new BasicHttpsBinding();
			httpsBinding.Security = new BasicHttpsSecurity { Mode = BasicHttpsSecurityMode.Transport };
			httpsBinding.MaxReceivedMessageSize = int.MaxValue;
			using (var solClient = new SOLServiceSoapClient(httpsBinding, solEA))
			{
				var strxml = solClient.ExportSeznamOsob(soldbctx.APIUser, soldbctx.APIPassword);
				var data = XDocument.Parse(strxml);
				// Every element is looked up in this namespace. An element outside it is not
				// found, and its field stays null.
				var ns = (XNamespace)"http://tempuri.org/DSExportOsoby.xsd";
				// The chain filters twice. With ImportPresenceOnly set, a person with no non-empty
				// KATEG_DOCH is dropped before mapping, and that test uses the untrimmed value.
				// After mapping, only records that have an OSOBA_ID and a BLOKACE of exactly "N"
				// remain, so any other BLOKACE value, or none, excludes the person. Missing
				// elements become null and present ones are trimmed.
				return data
					.Descendants(ns + "OSOBA")
					.Where(p => !soldbctx.ImportPresenceOnly || !string.IsNullOrEmpty(p.Element(ns + "KATEG_DOCH")?.Value))
					.Select(p => new SOLPersonDTO
					{
						JMENO = p.Element(ns + "JMENO")?.Value?.Trim(),
						PRIJMENI = p.Element(ns + "PRIJMENI")?.Value?.Trim(),
						TRIDA = p.Element(ns + "TRIDA")?.Value?.Trim(),
						KARTA = p.Element(ns + "KARTA")?.Value?.Trim(),
						KATEG_DOCH = p.Element(ns + "KATEG_DOCH")?.Value?.Trim(),
						BLOKACE = p.Element(ns + "BLOKACE")?.Value?.Trim(),
						OSOBA_ID = p.Element(ns + "OSOBA_ID")?.Value?.Trim(),
						OSOBA_TYP = p.Element(ns + "OSOBA_TYP")?.Value?.Trim(),
					})
					.Where(p => p.OSOBA_ID != null && p.BLOKACE == "N")
					.ToList();
			}
		}

		public static CoursePersongroupMapVM CreatePersongroupMap(IEnumerable<SOLPersonDTO> parsed)
		{
			// Empty or missing TRIDA values are left out and duplicates collapse in the set, so
			// the classes "1A", "1A" and "" give one entry.
			return new CoursePersongroupMapVM(new HashSet<string>(parsed.Where(p => !string.IsNullOrEmpty(p.TRIDA)).Select(p => p.TRIDA)));
		}

		/// <summary>
		/// Holds the outcome of one helper for one record. ImportPeople reads the flags and, for
		/// chips, the previous owner.
		/// </summary>
		private class ImportResult
		{
			/// <summary>
			/// Added is 2 | Changed = 3, so HasFlag(Changed) is true for both Changed and Added,
			/// while an equality test tells them apart. Error is set on its own and replaces any
			/// other flags.
			/// </summary>
			[Flags]
			public enum ResultType
			{
				NoChange = 0,
				Changed = 1,
				Added = 2 | Changed,
				Error = 4,
			}

			public ResultType Result { get; set; }
			/// <summary>
			/// The person who held an imported card before it was moved to the current person; null
			/// when there was no such owner.
			/// </summary>
			public person Victim { get; set; }
		}

		/// <summary>
		/// Reports Changed when either name differs from the imported value as given, then stores
		/// the names with null turned into an empty string.
		/// </summary>
		private static void ImportNameProc(out ImportResult result, CsbehereDbContext ctx, person person, SOLPersonDTO importedPerson)
		{
			result = new ImportResult();
			if (person.firstname != importedPerson.JMENO || person.lastname != importedPerson.PRIJMENI)
			{
				result.Result |= ImportResult.ResultType.Changed;
			}
			person.firstname = string.IsNullOrEmpty(importedPerson.JMENO) ? string.Empty : importedPerson.JMENO;
			person.lastname = string.IsNullOrEmpty(importedPerson.PRIJMENI) ? string.Empty : importedPerson.PRIJMENI;
		}
		/// <summary>
		/// Compares group ids, treating a missing group on either side as a null id. It then always
		/// assigns the wanted group, which may be null and so removes the person from any group.
		/// </summary>
		private static void ImportCourseProc(out ImportResult result, CsbehereDbContext ctx, person person, persongroup persongroup)
		{
			result = new ImportResult();
			if (person.persongroup?.persongroupid != persongroup?.persongroupid)
			{
				result.Result |= ImportResult.ResultType.Changed;
			}
			person.persongroup = persongroup;
		}
		/// <summary>
		/// No card gives NoChange, and so does a card already stored for this person. A card stored
		/// for someone else, or for nobody, is moved to this person with Victim set to the old
		/// owner (Changed). An unknown card becomes a new key in the default key category (Added).
		/// Any exception replaces the result with Error alone, which ImportPeople turns into a
		/// failed record.
		/// </summary>
		private static void ImportChipProc(out ImportResult result, CsbehereDbContext ctx, person person, SOLPersonDTO importedPerson, ChipImportFormat keytechid)
		{
			result = new ImportResult();
			try
			{
				if (string.IsNullOrEmpty(importedPerson.KARTA))
				{
					return;
				}
				// The key is looked up by technology id and by the bytes derived from the card
				// text in the chosen format.
				var prev = personkey.FindPersonKey(ctx, ctx.personkeys, Import.GetKeyTechId(keytechid), Import.GetKeyBytes_EmptyAware(importedPerson.KARTA, keytechid));
				if (prev != null)
				{
					if (prev.person != person)
					{
						result.Result |= ImportResult.ResultType.Changed;
						result.Victim = prev.person;
						prev.person = person;
						prev.name = importedPerson.KARTA;
					}
				}
				else
				{
					// Single() needs exactly one global settings row to supply the default key
					// category.
					var pk = new personkey
					{
						name = importedPerson.KARTA,
						personkeycatid = ctx.csbehereglobals.Single().defaultpersonkeycatid,
					};
					pk.SetData(Import.GetKeyTechId(keytechid), Import.GetKeyBytes_EmptyAware(importedPerson.KARTA, keytechid));
					person.personkeys.Add(pk);
					result.Result |= ImportResult.ResultType.Added;
				}
			}
			catch (Exception)
			{
				result.Result = ImportResult.ResultType.Error;
			}
		}

		/// <summary>
		/// A person added for a record that is then skipped or fails is taken out of the context
		/// again, with its external ids, so that SaveChanges does not store it.
		/// </summary>
		private static void RemoveNewPerson(CsbehereDbContext ctx, person newPerson)
		{
			if (newPerson != null)
			{
				ctx.persids.RemoveRange(newPerson.persids.ToList());
				ctx.persons.Remove(newPerson);
			}
		}

		/// <summary>
		/// Only names, class and attendance category are compared. Records that differ only in
		/// OSOBA_TYP, KARTA or BLOKACE still count as equal, so such duplicates are merged rather
		/// than skipped.
		/// </summary>
		private static bool ImportedPeopleEquals(SOLPersonDTO p1, SOLPersonDTO p2)
		{
			if (p1.JMENO != p2.JMENO)
			{
				return false;
			}
			if (p1.PRIJMENI != p2.PRIJMENI)
			{
				return false;
			}
			if (p1.TRIDA != p2.TRIDA)
			{
				return false;
			}
			if (p1.KATEG_DOCH != p2.KATEG_DOCH)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Works in a context of its own and stores all accepted records with one SaveChanges at
		/// the end. A cancelled run returns before that call, so it stores nothing. The flag is
		/// false for cancellation or for any erroneous record; skipped records do not affect it.
		/// </summary>
		public static (bool success, BHReportBase report) ImportPeople(SOLSetting soldbctx, IEnumerable<SOLPersonDTO> importedPeople, CoursePersongroupMapVM map, bool interactive)
		{
			if (importedPeople == null)
			{
				throw new ArgumentNullException(nameof(importedPeople));
			}

			var report = new LogReport { Title = $"Import osob ze systému Škola Online" };

			var ctx = new CsbehereDbContext();
			// Maps each class name to its person group, or to null for an unmapped class. Groups
			// are fetched again by id through ctx, so the entity later assigned to a person is
			// tracked by this context.
			var map2 = map.Mapping.ToDictionary(m => m.CourseName, m => m.Persongroup.Persongroup == null ? null : ctx.persongroups.Find(m.Persongroup.Persongroup.persongroupid));
			// Each configured team must exist exactly once, or Single throws before any record is
			// processed.
			var pupilsTeam = ctx.teams.Single(t => t.teamid == soldbctx.PupilsTeam.teamid);
			var teachersTeam = ctx.teams.Single(t => t.teamid == soldbctx.TeachersTeam.teamid);
			var othersTeam = ctx.teams.Single(t => t.teamid == soldbctx.OthersTeam.teamid);
			var ambiguousTeam = ctx.teams.Single(t => t.teamid == soldbctx.AmbiguousTeam.teamid);
			ctx.persongroups.Load();

			var persidset = ctx.persidsets.Single(pis => pis.persidsetid == soldbctx.persidset.persidsetid);
			var persids = persidset.persids.ToList();
			// ToDictionary throws if two main ids in the set have the same value.
			var currentPeopleByExternalId = persids.Where(p => p.ismain).ToDictionary(p => p.persid1, p => p.person);
			ctx.persids.Load();

			// Groups records by the main id of the person they belong to. An OSOBA_ID that is a
			// secondary id of a stored person is replaced by that person's main id in this set;
			// other records keep their own OSOBA_ID. Example: a person with main id 100 and
			// secondary id 200 makes records 100 and 200 share key 100.
			var importedByExtId = importedPeople.ToLookup(i =>
			{
				var prevSec = persids.Where(p => !p.ismain).SingleOrDefault(pan => pan.persid1 == i.OSOBA_ID);
				return prevSec?.person.persids.SingleOrDefault(pid => pid.persidsetid == persidset.persidsetid && pid.ismain)?.persid1 ?? i.OSOBA_ID;
			});

			int ctrErr = 0;

			int ictrAdded = 0, ictrUpdated = 0, ictrUnchanged = 0, ictrSkipped = 0;

			// Stays null until the user is asked. The answer is then reused for the rest of the
			// run, so the question appears at most once.
			bool? skipPeopleWithNoClass = null;

			foreach (var personsWithSameID in importedByExtId)
			{
				// The controlling record is the one whose own id equals the key. If only
				// secondary-id records arrived, there is none, and the whole group is skipped.
				var importedPerson = personsWithSameID.FirstOrDefault(pwsi => pwsi.OSOBA_ID == personsWithSameID.Key);
				if (importedPerson == null)
				{
					foreach (var errPerson in personsWithSameID)
					{
						report.AddMessage($"Přeskočen záznam {errPerson.JMENO} {errPerson.PRIJMENI} ({errPerson.OSOBA_ID}) - řídící záznam ({personsWithSameID.Key}) nenalezen", null);
						++ictrSkipped;
					}
					continue;
				}

				person currentPerson = null;
				person newPerson = null;
				try
				{
					// The key and OSOBA_ID are equal here, so this finds the stored person by main
					// id. The previous team is kept so a skipped record can restore it.
					currentPeopleByExternalId.TryGetValue(importedPerson.OSOBA_ID, out currentPerson);
					var prevTeam = currentPerson?.team;

					person person = currentPerson;
					if (person == null)
					{
						// A new person gets an empty nick and password fields plus a main id in
						// this set. Its personid stays 0 until SaveChanges, which later marks the
						// record as added.
						person = ctx.persons.Add(new person { nick = "", passwordsalt = "", passwordhash = new byte[0] });
						newPerson = person;
						person.persids.Add(new persid { ismain = true, persidsetid = persidset.persidsetid, persid1 = importedPerson.OSOBA_ID });
					}

					// Several records for one person are accepted only when all of them agree with
					// the controlling record. Such a person keeps any existing team; only a person
					// without a team goes to the ambiguous team.
					if (personsWithSameID.Count() > 1)
					{
						if (!personsWithSameID.All(p => ImportedPeopleEquals(p, importedPerson)))
						{
							report.AddMessage($"Přeskočeno ({personsWithSameID.Count()}) chybných záznamů s ID {importedPerson.OSOBA_ID} (různé záznamy se stejným ID)", null);
							ictrSkipped += personsWithSameID.Count();
							// A newly created person has already been added to the context at this
							// point.
							RemoveNewPerson(ctx, newPerson);
							continue;
						}
						if (person.team == null)
						{
							person.team = ambiguousTeam;
						}
					}
					else
					{
						// A single record sets the team from OSOBA_TYP: S gives pupils, U gives
						// teachers, and O or any other value gives others. This replaces the
						// stored team.
						switch (importedPerson.OSOBA_TYP)
						{
							case "S":
								person.team = pupilsTeam;
								break;

							case "U":
								person.team = teachersTeam;
								break;

							case "O":
							default:
								person.team = othersTeam;
								break;
						}
					}

					// All three results start as the same NoChange instance. A helper that runs
					// replaces its own variable through out, so a disabled step reads as NoChange.
					var iResult = new ImportResult { Result = ImportResult.ResultType.NoChange };
					var iPeopleName = iResult;
					var iCourse = iResult;
					var iChips = iResult;
					if (soldbctx.ImportName)
					{
						ImportNameProc(out iPeopleName, ctx, person, importedPerson);
					}
					if (soldbctx.ImportCourse)
					{
						// Indexing throws KeyNotFoundException for a class absent from the map,
						// and the catch below reports the record as erroneous.
						var wantPG = string.IsNullOrEmpty(importedPerson.TRIDA) ? null : map2[importedPerson.TRIDA];
						// A person whose team requires a group but has no mapped group gets the
						// configured fallback group. Without a fallback, the record is skipped,
						// after one confirmation in interactive mode.
						if (wantPG == null && person.team.requiresgroup)
						{
							if (soldbctx.ObligatoryButEmptyPersonGroup != null)
							{
								wantPG = ctx.persongroups.Single(pg2 => pg2.persongroupid == soldbctx.ObligatoryButEmptyPersonGroup.persongroupid);
							}
							else
							{
								if (interactive && skipPeopleWithNoClass == null)
								{
									if (AskSkipPeopleWithNoClass(person.team.name))
									{
										skipPeopleWithNoClass = true;
									}
									else
									{
										// Cancel discards the report so far and returns before
										// SaveChanges, so nothing from this run is stored.
										report.Clear();
										report.Summary = "Akce zrušena uživatelem, do databáze nebyly zaneseny žádné změny";
										return (false, report);
									}
								}
								if (!interactive || skipPeopleWithNoClass == true)
								{
									// The team assigned above is put back before the record is
									// skipped. Changes already made by ImportNameProc remain
									// tracked and are saved; a new person is removed again.
									person.team = prevTeam;
									report.AddMessage($"Přeskočen záznam {person.firstnamelastname} ({person.persids.SingleOrDefault(pid => pid.persidsetid == persidset.persidsetid && pid.ismain)?.persid1 ?? "bez externího čísla"}) - chybí pole třída", null);
									++ictrSkipped;
									RemoveNewPerson(ctx, newPerson);
									continue;
								}
							}
						}

						ImportCourseProc(out iCourse, ctx, person, wantPG);
					}
					if (soldbctx.ImportChip)
					{
						ImportChipProc(out iChips, ctx, person, importedPerson, soldbctx.ChipImportFormat);
						// Only the exception path of the helper yields a pure Error. Throwing here
						// sends the record to the shared catch.
						if (iChips.Result == ImportResult.ResultType.Error)
						{
							throw new InvalidOperationException($"Kartu {importedPerson.KARTA} se nepodařilo importovat");
						}
					}

					var recordMsg = new StringBuilder();

					// Added carries the Changed bit, so a newly attached card also counts as a
					// change.
					var changed = iPeopleName.Result.HasFlag(ImportResult.ResultType.Changed) || iCourse.Result.HasFlag(ImportResult.ResultType.Changed) || iChips.Result.HasFlag(ImportResult.ResultType.Changed);

					// personid is still 0 for a person created in this run, because nothing has
					// been saved yet. Such records count as added whatever else changed.
					if (person.personid == 0)
					{
						recordMsg.Append("Přidán ");
						++ictrAdded;
					}
					else if (changed)
					{
						recordMsg.Append("Změněn ");
						++ictrUpdated;
					}
					else
					{
						recordMsg.Append("Nezměněn ");
						++ictrUnchanged;
					}

					recordMsg.Append($"záznam {person.firstnamelastname} ({person.persids.SingleOrDefault(pid => pid.persidsetid == persidset.persidsetid && pid.ismain)?.persid1 ?? "bez externího čísla"})");

					// Requires exactly Changed, and the name note is left out for a new person.
					if (iPeopleName.Result == ImportResult.ResultType.Changed && person.personid != 0)
					{
						recordMsg.Append($", změněna jména");
					}
					if (iCourse.Result == ImportResult.ResultType.Changed)
					{
						recordMsg.Append(person.persongroup == null ? ", vyřazen/a ze třídy" : ", a zařazen do třídy " + person.persongroup.name);
					}
					// Exactly Changed means an existing key was reassigned. Victim is null when
					// the key had no owner, and the text then marks the card as unassigned.
					if (iChips.Result == ImportResult.ResultType.Changed)
					{
						recordMsg.Append($", předána{(iChips?.Victim == null ? " nepřiřazená" : "")} karta {importedPerson.KARTA}");
						if (iChips?.Victim != null)
						{
							recordMsg.Append($" osoby {iChips.Victim?.firstnamelastname ?? "???"} ({iChips.Victim?.persids.SingleOrDefault(pid => pid.persidsetid == persidset.persidsetid && pid.ismain)?.persid1 ?? "bez externího čísla"})");
						}
					}
					else if (iChips.Result == ImportResult.ResultType.Added)
					{
						recordMsg.Append($", přidána karta {importedPerson.KARTA}");
					}

					// The controlling record is counted above, and each further identical record
					// adds one skip. Example: three identical records give one added, changed or
					// unchanged record plus two skipped.
					if (personsWithSameID.Count() > 1)
					{
						recordMsg.Append($", přeskočeno ({personsWithSameID.Count() - 1}) duplicitních záznamů");
						ictrSkipped += personsWithSameID.Count() - 1;
					}

					report.AddMessage(recordMsg.ToString(), null);
				}
				catch (Exception ex)
				{
					// An existing person is set back to Unchanged, so SaveChanges does not write
					// its modified properties. A new person is taken out of the context again.
					if (currentPerson != null)
					{
						ctx.Entry(currentPerson).State = EntityState.Unchanged;
					}
					else
					{
						RemoveNewPerson(ctx, newPerson);
					}
					++ctrErr;
					report.AddMessage($"Chybný záznam {importedPerson.JMENO} {importedPerson.PRIJMENI} ({importedPerson.OSOBA_ID}) - neočekávaná výjimka: {ex.Message}", null);
				}
			}

			report.Summary = "Celkem";
			if (ictrAdded > 0)
			{
				report.Summary += $" přidáno: {ictrAdded}";
			}
			if (ictrUpdated > 0)
			{
				report.Summary += $" změněno: {ictrUpdated}";
			}
			if (ictrUnchanged > 0)
			{
				report.Summary += $" beze změny: {ictrUnchanged}";
			}
			if (ictrSkipped > 0)
			{
				report.Summary += $" přeskočeno: {ictrSkipped}";
			}
			if (ctrErr > 0)
			{
				report.Summary += $" chybně: {ctrErr}";
			}

			// Stores the changes of all accepted records in one call. If it throws, the exception
			// leaves the method and nothing from the run is stored.
			ctx.SaveChanges();

			return (ctrErr == 0, report);
		}

		/// <summary>
		/// The WPF question sits in a method of its own, so that the scheduled (non-interactive)
		/// import never compiles a method that names WPF types.
		/// </summary>
		private static bool AskSkipPeopleWithNoClass(string teamname)
		{
			return MessageBox.Show($"Některé záznamy nemají vyplněnou třídu přestože je třída povinná pro vybranou kategorii '{teamname}', přeskočit tyto záznamy?", "Pole třída je povinné", MessageBoxButton.OKCancel) == MessageBoxResult.OK;
		}

		/// <summary>
		/// Sends authentications that have a person and no export mark, within an optional window
		/// that includes from and excludes to. For example, from midnight to the next midnight
		/// covers one day. personid is used only when marking exports.
		/// </summary>
		public static (bool success, string message) ExportAuthentications(SOLSetting soldbctx, DateTime? from, DateTime? to, int? personid)
		{
			var valid = EnsureConnectionInformation(soldbctx);
			if (!valid.Item1)
			{
				return (false, valid.Item2);
			}

			var ctx = new CsbehereDbContext();
			var effauthentications = ctx.effauthentications.Where(au => au.personid != null && au.authenticationexportid == null);
			if (from.HasValue)
			{
				effauthentications = effauthentications.Where(au => au.requesttime >= from);
			}
			if (to.HasValue)
			{
				effauthentications = effauthentications.Where(au => au.requesttime < to);
			}

			// The join keeps only authentications of persons with a main id in the configured set.
			// Each DTO carries that id, the request time, entry when a target area is set, and the
			// device name cut to at most 20 characters.
			var authss =
				effauthentications.Join(ctx.persons.Where(per => per.persids.Any(pid => pid.persidsetid == soldbctx.persidsetid && pid.ismain)),
					a => a.personid,
					p => p.personid,
					(a, p) => new
					{
						auth = a,
						authDTO = new SOLAuthenticationDTO
						{
							ID = p.persids.FirstOrDefault(pid => pid.persidsetid == soldbctx.persidsetid && pid.ismain).persid1,
							dateTime = a.requesttime,
							entry = a.toareaid != null,
							SNIMAC = a.authentdevice.name.Length <= 20 ? a.authentdevice.name : a.authentdevice.name.Substring(0, 20),
						},
					}
				).ToList();

			var ser = new XmlSerializer(typeof(DSImportPrichodyOdchody));

			var serdata = new DSImportPrichodyOdchody
			{
				Authentications = authss.Select(ad => ad.authDTO).ToArray(),
			};

			// When nothing matches, the method returns success with a message before any service
			// call.
			if (!serdata.Authentications.Any())
			{
				return (true, "Žádné průchody k exportování");
			}

			// The XML is indented and has no declaration. The service namespace is its default
			// namespace, with no prefix.
			var serdatastr = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
			var serdatans = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, "http://tempuri.org/DSImportPrichodyOdchody.xsd") });

			string serialized = "";

			using (var stringWriter = new StringWriter())
			{
				using (var writer = XmlWriter.Create(stringWriter, serdatastr))
				{
					ser.Serialize(writer, serdata, serdatans);
				}
				serialized = stringWriter.ToString();
			}

			var solEA = new EndpointAddress(soldbctx.APIURL);
			var httpsBinding = new BasicHttpsBinding();
			httpsBinding.Security = new BasicHttpsSecurity { Mode = BasicHttpsSecurityMode.Transport };
			DSImportPrichodyOdchodyResult data;
			using (var solClient = new SOLServiceSoapClient(httpsBinding, solEA))
			{
				data = DSImportPrichodyOdchodyResult.FromXml(solClient.ImportPrichodyOdchody(serialized, soldbctx.APIUser, soldbctx.APIPassword));
			}

			var authsExcepted = 0;

			if (data != null)
			{
				// When the service stored at least one record, every sent authentication is passed
				// to MarkAuthenticationsAsExported, even after a partial failure. The count it
				// returns appears in both messages.
				if (data.Result.ULOZENO > 0)
				{
					authsExcepted = PresenceExport.MarkAuthenticationsAsExported(ctx, authss.ConvertAll(a => a.auth.authenticationid), personid);
				}
			}

			// Any code other than "0" counts as failure, even when authentications were marked
			// above.
			if (data?.Result.KOD != "0")
			{
				return (false, $"Při exportu {authss.Count} průchodů se nepodařilo se exportovat {data.Result.NEULOZENO} z {data.Result.NEULOZENO + data.Result.ULOZENO} průchodů s chybovou zprávou: \n{data.Result.TEXT}\n{authsExcepted} průchodů označeno jako exportované.");
			}

			return (true, $"Při exportu {authss.Count} průchodů úspěšně exportováno {data.Result.ULOZENO} záznamů, {authsExcepted} průchodů označeno jako exportované.");
		}
	}
}
