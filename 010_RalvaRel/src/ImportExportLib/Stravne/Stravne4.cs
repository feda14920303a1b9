/*
 * Imports people from a Stravne DBF file in two variants: Stravne5Import, which reads six card
 * columns per record and handles discarded people, and the older StravneImport, which reads one
 * card column and skips discarded records. Both copy the DBF into memory and yield each record
 * whose DAT_IMPV is blank, stamping it with the import time. They then resolve team names and
 * person groups through mapping view models, by dialog or automatically, and pass the people to
 * Import.ImportPeopleSequentially. The stamped copy is written back only after that call returns,
 * so a cancelled dialog or an exception leaves the file on disk untouched.
 */
using System;
using CSBeHereEFModel;
using Lantavex.Base;
using System.Collections.Generic;
using static ImportExportLib.Import;
using System.Linq;
using SocialExplorer.IO.FastDBF;
using System.IO;
using System.Text;
using MilaLio;
using System.Windows;

namespace ImportExportLib.Stravne
{
	/// <summary>
	/// Settings for the older import. Each property reads and writes the context's global setting
	/// tables under a Skola.* key, and each setter raises change notification.
	/// </summary>
	public class StravneCtx : VMBase
	{
		public CsbehereDbContext dbctx { get; }

		public StravneCtx(CsbehereDbContext adbctx)
		{
			dbctx = adbctx;
		}

		public string DBFFile
		{
			get
			{
				return dbctx.globalstring["Skola.DBFFile"];
			}
			set
			{
				dbctx.globalstring["Skola.DBFFile"] = value;
				RaisePropertyChanged("DBFFile");
			}
		}

		public team DefaultTeam
		{
			get
			{
				return dbctx.globalteam["Skola.Default"];
			}
			set
			{
				dbctx.globalteam["Skola.Default"] = value;
				RaisePropertyChanged("DefaultTeam");
			}
		}

		public ChipImportFormat KeyTechId
		{
			get
			{
				// An unset setting falls back to MIVEZO EM, the default format of the other imports.
				return ((ChipImportFormat?)dbctx.globalint["Skola.KeyTechId"]) ?? ChipImportFormat.FlipFull;
			}
			set
			{
				dbctx.globalint["Skola.KeyTechId"] = (int)value;
				RaisePropertyChanged("KeyTechId");
			}
		}

		public bool DoImportKeys
		{
			get
			{
				// An unset flag means keys are imported.
				return dbctx.globalbit["Skola.DoImportKeys"] ?? true;
			}
			set
			{
				dbctx.globalbit["Skola.DoImportKeys"] = value;
				RaisePropertyChanged("DoImportKeys");
			}
		}
	}

	/// <summary>
	/// Loads the DBF named by the settings into memory at construction and holds it until Dispose.
	/// </summary>
	public class Stravne5Import : IDisposable
	{
		private readonly DbfTransaction transaction;
		private readonly Stravne5Settings stravnectx;

		private class StravnePerson : IPerson
		{
			/// <summary>
			/// Raw text of card cells whose parsing threw. These cards are left out of Keys and
			/// reported in the import log.
			/// </summary>
			public string[] BrokenKeys;

			public string ID { get; set; }

			public string FirstName { get; set; }

			public string LastName { get; set; }

			public keyinfo[] Keys { get; set; }

			public string Group { get; set; }

			public int TeamId { get; set; }

			public bool ForceTeam { get; set; }

			public bool UpdateOnly { get; set; }

			public bool NoTeamRoles => false;

			public persidinfo[] AdditPersIds => new persidinfo[0];

			public string Nick => null;

			public string TeamName { get; set; }

			/// <summary>
			/// True only when the VYRAZEN cell is exactly "T".
			/// </summary>
			public bool Discarded { get; set; }
		}

		private static StravnePerson RecordToPerson(DbfRecord record, ChipImportFormat? chipformat1, ChipImportFormat? chipformat2, ChipImportFormat? chipformat3, ChipImportFormat? chipformat_d, ChipImportFormat? chipformat2_d, ChipImportFormat? chipformat3_d)
		{
			var keys = new List<keyinfo>();
			var brokenkeys = new List<string>();
			void ProcessCard(string karta_raw, ChipImportFormat? chipformat)
			{
				// A null format disables that column, and a blank cell is ignored. For example,
				// with chipformat2 null, KARTA2 is never parsed even when it is filled.
				if (chipformat.HasValue && !string.IsNullOrWhiteSpace(karta_raw))
				{
					try
					{
						var karta = karta_raw.Trim();
						var ki = new keyinfo(Import.GetKeyTechId(chipformat.Value), Import.GetKeyBytes(karta, chipformat.Value), karta);
						keys.Add(ki);
					}
					catch
					{
						// The untrimmed cell text is kept, and the person is still imported
						// without this card.
						brokenkeys.Add(karta_raw);
					}
				}
			}
			ProcessCard(record["KARTA"], chipformat1);
			ProcessCard(record["KARTA2"], chipformat2);
			ProcessCard(record["KARTA3"], chipformat3);
			ProcessCard(record["KARTA_D"], chipformat_d);
			ProcessCard(record["KARTA2_D"], chipformat2_d);
			ProcessCard(record["KARTA3_D"], chipformat3_d);
			var nr = new StravnePerson();
			nr.FirstName = record["JMENO"].Trim();
			nr.LastName = record["PRIJMENI"].Trim();
			nr.ID = record["ID_C"].Trim();
			nr.Group = record["TRIDA"].Trim();
			nr.BrokenKeys = brokenkeys.ToArray();
			nr.Keys = keys.ToArray();
			nr.TeamName = record["KAT_VRA"].Trim();
			nr.Discarded = record["VYRAZEN"] == "T";
			return nr;
		}

		/// <summary>
		/// Lazily yields only records with a blank DAT_IMPV. The stamp is written after the yield,
		/// so a record is marked only when the consumer asks for the next item. All stamps share
		/// one timestamp taken at the start, and Update changes only the in-memory copy.
		/// </summary>
		private static IEnumerable<StravnePerson> ImportProc(DbfTransaction transaction, ChipImportFormat? chipformat1, ChipImportFormat? chipformat2, ChipImportFormat? chipformat3, ChipImportFormat? chipformat_d, ChipImportFormat? chipformat2_d, ChipImportFormat? chipformat3_d)
		{
			var now = DateTime.Now;
			DbfRecord record = new DbfRecord(transaction.DbfFile.Header)
			{
				AllowDecimalTruncate = true
			};
			while (transaction.DbfFile.ReadNext(record))
			{
				if (string.IsNullOrWhiteSpace(record["DAT_IMPV"]))
				{
					yield return RecordToPerson(record, chipformat1, chipformat2, chipformat3, chipformat_d, chipformat2_d, chipformat3_d);
					record["DAT_IMPV"] = now.ToString();
					transaction.DbfFile.Update(record);
				}
			}
		}

		public Stravne5Import(Stravne5Settings astravnectx)
		{
			stravnectx = astravnectx;
			transaction = new DbfTransaction(stravnectx.DBFFile);
		}

		public ImportLog ImportPeople(bool isInteractive)
		{
			// Materialised at once, so every record is read and stamped before any mapping or
			// database work begins.
			var stravnepeople = ImportProc(transaction, stravnectx.ChipImportFormat1, stravnectx.ChipImportFormat2, stravnectx.ChipImportFormat3, stravnectx.ChipImportFormat1_D, stravnectx.ChipImportFormat2_D, stravnectx.ChipImportFormat3_D).ToList();
			// Discarded people go to the discarded team, so their team names are left out of the
			// mapping.
			var teamsinfile = (from p in stravnepeople
							   where !p.Discarded
							   select p.TeamName).Distinct();
			var teammapvm = new ExternalTeamMapVM(new HashSet<string>(teamsinfile), stravnectx.DefaultTeam);
			// When the mapping view model lists entries, the user resolves them in a dialog.
			// Scheduled runs apply AddAll and Save without asking.
			if (teammapvm.Mapping.Count > 0)
			{
				if (isInteractive)
				{
					if (!ShowTeamMap(teammapvm))
					{
						// Cancelling returns before Commit, so the DAT_IMPV cells on disk stay
						// blank.
						return null;
					}
				}
				else
				{
					teammapvm.AddAll();
					teammapvm.Save();
				}
			}
			if (!teammapvm.MappingValid)
			{
				throw new InvalidOperationException("team mapping could not be unambiguously resolved");
			}

			var persongrpmapvm = new CoursePersongroupMapVM(new HashSet<string>(from p in stravnepeople
																				where !string.IsNullOrEmpty(p.Group)
																				select p.Group));
			// Person groups get no automatic resolution in scheduled runs. If MappingValid is
			// false there, the import throws.
			if (isInteractive && persongrpmapvm.Mapping.Count > 0)
			{
				if (!ShowPersongroupMap(persongrpmapvm))
				{
					return null;
				}
			}
			if (!persongrpmapvm.MappingValid)
			{
				throw new InvalidOperationException("Persongroup mapping could not be unambiguously resolved");
			}
			ImportLog retval;
			using (var kdbctx = new CsbehereDbContext())
			{
				// Left-joins each team name from the file to its alias row, using a fresh context,
				// and keys the result by name.
				var teamdict = (from tn in teamsinfile
								join ta in kdbctx.teamaliases
								on tn equals ta.teamalias1 into talj
								from tal in talj.DefaultIfEmpty()
								select new { Name = tn, Team = tal.team }).ToDictionary(kv => kv.Name, kv => kv.Team);
				foreach (var person in stravnepeople)
				{
					// Discarded people are forced into the settings' discarded team and flagged
					// UpdateOnly.
					if (person.Discarded)
					{
						person.TeamId = stravnectx.DiscardedTeam.teamid;
					}
					else
					{
						person.TeamId = teamdict[person.TeamName].teamid;
					}
					person.ForceTeam = person.Discarded;
					person.UpdateOnly = person.Discarded;
				}
			}
			retval = Import.ImportPeopleSequentially(stravnepeople, new ImportOptions(), stravnectx.persidsetid, MissingCourseHandlingStrategy.Create, isInteractive, false);
			// Committing only after the import returns means a failed import leaves the file
			// unstamped, so the same records are read again on the next run.
			transaction.Commit();
			foreach (var person in stravnepeople.Where((StravnePerson i) => i.BrokenKeys.Any()))
			{
				// The wording is plural or singular depending on how many cards failed. Either
				// way, the person was imported without them.
				if (person.BrokenKeys.Length > 1)
					retval.AddMessage("Člověk " + person.FirstName + " " + person.LastName + " (" + person.ID + ") má neplatná čísla karet " + string.Join(", ", person.BrokenKeys) + ", importován bez těchto karet");
				else
					retval.AddMessage("Člověk " + person.FirstName + " " + person.LastName + " (" + person.ID + ") má neplatné číslo karty " + person.BrokenKeys.Single() + ", importován bez této karty");
			}
			return retval;
		}

		public void Dispose()
		{
			// Disposing without Commit discards the in-memory stamps.
			transaction.Dispose();
		}

		// The WPF dialogs sit in methods of their own, so that the scheduled (non-interactive)
		// imports never compile a method that names WPF types.
		internal static bool ShowTeamMap(ExternalTeamMapVM teammapvm)
		{
			// A null dialog result counts as cancelled.
			return new Window
			{
				Content = new ExternalTeamMapV(),
				DataContext = teammapvm,
				Width = 350,
				Height = 350
			}.ShowDialog() ?? false;
		}

		internal static bool ShowPersongroupMap(CoursePersongroupMapVM persongrpmapvm)
		{
			return new Window
			{
				Content = new CoursePersongroupMap(),
				DataContext = persongrpmapvm,
				Width = 300,
				Height = 350
			}.ShowDialog() ?? false;
		}

		// In-Memory DBF handling to abort transactions
		private class DbfTransaction : IDisposable
		{
			/// <summary>
			/// Whole-file copy of the DBF. All reads and Updates go to it until Commit.
			/// </summary>
			private readonly Stream _memStream;
			private readonly string _filename;

			public DbfFile DbfFile { get; }

			public DbfTransaction(string fileName)
			{
				_filename = fileName;
				_memStream = new MemoryStream();
				using (var fileStream = File.OpenRead(_filename))
				{
					fileStream.CopyTo(_memStream);
				}
				// The platform's default encoding decodes the text fields.
				DbfFile = new DbfFile(System.Text.Encoding.Default);
				// Rewound because CopyTo leaves the position at the end.
				_memStream.Seek(0, SeekOrigin.Begin);
				DbfFile.Open(_memStream);
			}

			public void Commit()
			{
				// The whole memory copy is written from offset zero over the existing file.
				using (var fileStream = File.OpenWrite(_filename))
				{
					// Copy in-Memory stream to the file
					_memStream.Seek(0, SeekOrigin.Begin);
					_memStream.CopyTo(fileStream);
				}
			}

			public void Dispose()
			{
				_memStream.Dispose();
				DbfFile.Close();
			}
		}
	}

	/// <summary>
	/// Older single-card import configured by StravneCtx.
	/// </summary>
	public static class StravneImport
	{
		private class StravnePerson : IPerson
		{
			public string ID { get; set; }

			public string FirstName { get; set; }

			public string LastName { get; set; }

			public keyinfo[] Keys { get; set; }

			public string Group { get; set; }

			public int TeamId { get; set; }

			public bool ForceTeam => false;

			public bool UpdateOnly => false;

			public bool NoTeamRoles => false;

			public persidinfo[] AdditPersIds => new persidinfo[0];

			public string Nick => null;

			/// <summary>
			/// Trimmed KARTA text, kept even when parsing fails so that the log can name the bad
			/// number.
			/// </summary>
			public string Karta { get; set; }

			public string TeamName { get; set; }
		}

		private class DbfTransaction : IDisposable
		{
			private Stream _memStream;
			private readonly string _filename;

			public DbfFile DbfFile { get; private set; }

			public DbfTransaction(string fileName)
			{
				_filename = fileName;
				// Loads through Rollback, which replaces both the memory copy and DbfFile with a
				// fresh read of the file.
				Rollback();
			}

			public void Rollback()
			{
				_memStream = new MemoryStream();
				using (var fileStream = File.OpenRead(_filename))
				{
					fileStream.CopyTo(_memStream);
					_memStream.Seek(0, SeekOrigin.Begin);
				}
				DbfFile = new DbfFile(System.Text.Encoding.Default);
				DbfFile.Open(_memStream);
			}

			public void Commit()
			{
				using (var fileStream = File.OpenWrite(_filename))
				{
					// Copy in-Memory stream to the file
					_memStream.Seek(0, SeekOrigin.Begin);
					_memStream.CopyTo(fileStream);
				}
			}

			public void Dispose()
			{
				_memStream?.Dispose();
				DbfFile?.Close();
			}
		}

		private static IEnumerable<StravnePerson> ImportProc(DbfTransaction transaction, ChipImportFormat chipformat)
		{
			var now = DateTime.Now;
			DbfRecord record = new DbfRecord(transaction.DbfFile.Header)
			{
				AllowDecimalTruncate = true
			};
			while (transaction.DbfFile.ReadNext(record))
			{
				// Records with VYRAZEN "T" are skipped without a stamp, so they are checked again
				// on every run.
				if ((record["VYRAZEN"] != "T") && string.IsNullOrWhiteSpace(record["DAT_IMPV"]))
				{
					yield return RecordToPerson(record, chipformat);
					record["DAT_IMPV"] = now.ToString();
					transaction.DbfFile.Update(record);
				}
			}
		}

		private static StravnePerson RecordToPerson(DbfRecord record, ChipImportFormat chipformat)
		{
			string karta = record["KARTA"].Trim();
			var techid = Import.GetKeyTechId(chipformat);
			byte[] keybytes;
			try
			{
				// A parsing exception leaves keybytes null, which gives the person no keys.
				keybytes = Import.GetKeyBytes_EmptyAware(karta, chipformat);
			}
			catch
			{
				keybytes = null;
			}
			var nr = new StravnePerson();
			nr.FirstName = record["JMENO"].Trim();
			nr.LastName = record["PRIJMENI"].Trim();
			nr.ID = record["ID_C"].Trim();
			nr.Group = record["TRIDA"].Trim();
			nr.Karta = karta;
			// For example, an unreadable KARTA yields an empty Keys while Karta still holds the
			// text. This is the case the closing log loop reports.
			nr.Keys = keybytes == null ? new keyinfo[0] : new keyinfo[1]
			{
				new keyinfo(techid, keybytes, karta)
			};
			nr.TeamName = record["KAT_VRA"].Trim();
			return nr;
		}

		public static ImportLog ImportPeople(StravneCtx stravnectx, bool isInteractive)
		{
			using (var fileStream = new DbfTransaction(stravnectx.DBFFile))
			{
				var liststravnepersons = ImportProc(fileStream, stravnectx.KeyTechId).ToList();
				var teamsinfile = from t in liststravnepersons select t.TeamName;
				var teamsinfiledistinct = teamsinfile.Distinct();
				var teammapvm = new ExternalTeamMapVM(new HashSet<string>(teamsinfiledistinct), stravnectx.DefaultTeam);
				if (teammapvm.Mapping.Count > 0)
				{
					if (isInteractive)
					{
						if (!Stravne5Import.ShowTeamMap(teammapvm))
						{
							return null;
						}
					}
					else
					{
						teammapvm.AddAll();
						teammapvm.Save();
					}
				}
				if (!teammapvm.MappingValid)
				{
					throw new InvalidOperationException("team mapping could not be unambiguously resolved");
				}

				var persongrpmapvm = new CoursePersongroupMapVM(new HashSet<string>(from p in liststravnepersons
																					where !string.IsNullOrEmpty(p.Group)
																					select p.Group));
				if (isInteractive && persongrpmapvm.Mapping.Count > 0)
				{
					if (!Stravne5Import.ShowPersongroupMap(persongrpmapvm))
					{
						return null;
					}
				}
				if (!persongrpmapvm.MappingValid)
				{
					throw new InvalidOperationException("Persongroup mapping could not be unambiguously resolved");
				}

				int persidsetid;
				using (var kdbctx = new CsbehereDbContext())
				{
					var teamdict = (from tn in teamsinfiledistinct
									join ta in kdbctx.teamaliases
									on tn equals ta.teamalias1 into talj
									from tal in talj.DefaultIfEmpty()
									select new { Name = tn, Team = tal.team }).ToDictionary(kv => kv.Name, kv => kv.Team);
					foreach (var person in liststravnepersons)
					{
						person.TeamId = teamdict[person.TeamName].teamid;
					}
					// Single throws unless exactly one persidsets row exists.
					var pidss = kdbctx.persidsets.Single();
					persidsetid = pidss.persidsetid;
				}
				// ImportChip follows DoImportKeys, which defaults to true.
				var importLog = Import.ImportPeopleSequentially(liststravnepersons, new ImportOptions
				{
					ImportChip = stravnectx.DoImportKeys
				}, persidsetid, MissingCourseHandlingStrategy.Create, isInteractive, false);
				fileStream.Commit();

				// Only cards with text that produced no key are reported. Blank cards produce no
				// message.
				foreach (var person in liststravnepersons.Where(i => !string.IsNullOrEmpty(i.Karta) && i.Keys.Length == 0))
				{
					importLog.AddMessage("Člověk " + person.FirstName + " " + person.LastName + " (" + person.ID + ") má neplatné číslo karty " + person.Karta + ", importován bez karty");
				}
				return importLog;
			}
		}
	}
}
