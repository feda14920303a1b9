/*
 * Scheduled job that runs the Stravne 5 people import without dialogs, using the single
 * Stravne5Settings row, and returns success with the import log summary.
 */
namespace RalvaRel
{
	using System;
	using System.Linq;
	using MilaLio;
	using CSBeHereEFModel;
	using MilaLio.Scheduling.Jobs;
	using static ImportExportLib.Import;
	using ImportExportLib.Stravne;

	internal class Stravne5ImportPeopleJobImp : Stravne5ImportPeopleJob
	{
		public override (bool, string) DoJob()
		{
			using (Stravne5Import stims = new Stravne5Import((new CsbehereDbContext()).Stravne5Settings.Single()))
			{
				ImportLog message = stims.ImportPeople(false);
				return new ValueTuple<bool, string>(true, message.Summary);
			}
		}
	}
}
