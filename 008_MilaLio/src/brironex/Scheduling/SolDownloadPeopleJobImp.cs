using System.Linq;
using CSBeHereEFModel;
using ImportExportLib.Sol;
using MilaLio.Scheduling.Jobs;

namespace brironex.Scheduling
{
	/// <summary>
	/// Imports the people of one SOL setting without asking: a class that no person group alias
	/// names becomes a new person group.
	/// </summary>
	class SolDownloadPeopleJobImp : SolDownloadPeopleJob
	{
		public override (bool, string) DoJob(int solsettingid)
		{
			using (var ctx = new CsbehereDbContext())
			{
				var soldbctx = ctx.SOLSettings.Single(s => s.solsettingid == solsettingid);
				var (ensure, message) = SolFunctions.EnsureConnectionInformation(soldbctx);
				if (!ensure)
					return (false, message);

				var importedpeople = SolFunctions.ReadPersons(soldbctx);
				if (!importedpeople.Any())
					return (true, "Nebyly importovány žádné záznamy. To může být způsobeno, že filtru neodpovídají žádné záznamy a nebo chybou volání služby SOL.");

				var pgmapping = SolFunctions.CreatePersongroupMap(importedpeople);
				pgmapping.CreateAllMissingPersonGroups();
				var (succ, report) = SolFunctions.ImportPeople(soldbctx, importedpeople, pgmapping, false);
				return (succ, report.Summary);
			}
		}
	}
}
