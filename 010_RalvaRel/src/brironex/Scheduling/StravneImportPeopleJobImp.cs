/*
 * Runs the legacy people import as a job and returns its log summary.
 */
using MilaLio;
using MilaLio.Scheduling.Jobs;
using CSBeHereEFModel;
using ImportExportLib.Stravne;

namespace brironex.Scheduling
{
	class StravneImportPeopleJobImp : StravneImportPeopleJob
	{
		public override (bool success, string message) DoJob()
		{
			var context = new StravneCtx(new CsbehereDbContext());

			var log = StravneImport.ImportPeople(context, false);

			// Reports success whenever ImportPeople returns without throwing.
			return (true, log.Summary);
		}
	}
}
