using System;
using System.Linq;
using CSBeHereEFModel;
using ImportExportLib.Sol;
using MilaLio.Scheduling.Jobs;

namespace brironex.Scheduling
{
	/// <summary>
	/// Exports the passages of the last DaysToExport days (from midnight) to SOL, as the add-in's
	/// export does, with no person as the initiator.
	/// </summary>
	class SolExportAuthenticationsJobImp : SolExportAuthenticationsJob
	{
		public override (bool, string) DoJob(int solsettingid)
		{
			using (var ctx = new CsbehereDbContext())
			{
				var soldbctx = ctx.SOLSettings.Single(s => s.solsettingid == solsettingid);
				return SolFunctions.ExportAuthentications(soldbctx, DateTime.Today.AddDays(-soldbctx.DaysToExport), null, null);
			}
		}
	}
}
