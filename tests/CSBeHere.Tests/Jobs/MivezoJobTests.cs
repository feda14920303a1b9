using System;
using System.Linq;
using CSBeHereEFModel;
using OutsideHosts;
using RalvaRel;
using Xunit;

namespace CSBeHere.Tests.Jobs
{
    public partial class JobTests
    {
        /// <summary>
        /// The port of appSetting MIVEZOHolidayUrl.
        /// </summary>
        const int MivezoPort = 47812;

        [Fact]
        public void J12_MIVEZOHolidayImport()
        {
            // This is December 31 of the current year. The block below runs from five days before
            // it to the day before, December 26 to 30.
            var day = new DateTime(DateTime.Today.Year, 12, 31);
            string holidayid = U("S"), blockid = U("P"), blocktype = U("Prázdniny");
            var mivezo = new MivezoHolidayStandIn();
            // Its TypSvatku is the constant that the import treats as a holiday.
            mivezo.Holidays.Add(new MivezoHolidayStandIn.Holiday { ID = holidayid, From = day, To = day, Popis = "Silvestr", TypSvatku = Constants.MIVEZOHolidayHolidayType });
            mivezo.Holidays.Add(new MivezoHolidayStandIn.Holiday { ID = blockid, From = day.AddDays(-5), To = day.AddDays(-1), Popis = "Vánoční prázdniny", TypSvatku = blocktype });
            // This entry has Country SK, and the final assertion checks that its Popis never
            // appears among the holidays.
            mivezo.Holidays.Add(new MivezoHolidayStandIn.Holiday { Country = "SK", ID = U("SK"), From = day, To = day, Popis = "Silvester", TypSvatku = Constants.MIVEZOHolidayHolidayType });
            mivezo.Start(MivezoPort);
            try
            {
                freeblockcat category;
                using (var ctx = new CsbehereDbContext())
                {
                    ctx.activities.Add(new activity { name = U("Svátek"), activitycategory = new activitycategory { name = U("Volno") }, presencemode = PresenceMode.Vacation, holidays1 = true });
                    category = ctx.freeblockcats.Add(new freeblockcat { name = U("Školní prázdniny") });
                    // This maps the block's random type name to the new category, so the imported
                    // block lands in that category.
                    ctx.freedayimportmappings.Add(new freedayimportmapping { freedaytype = blocktype, freeblockcat = category });
                    ctx.SaveChanges();
                }

                Run(typeof(MIVEZOHolidayImportJob));

                using (var ctx = new CsbehereDbContext())
                {
                    var holiday = ctx.holidays.Single(h => h.externalid == holidayid);
                    Assert.Equal((day, "Silvestr", 0m, 1m), (holiday.dt, holiday.name, holiday.timefrom, holiday.timeto));
                    var block = ctx.freedayblocks.Single(b => b.externalid == blockid);
                    Assert.Equal((category.freeblockcatid, day.AddDays(-5), day.AddDays(-1)), (block.freeblockcatid, block.fromdate, block.todate));
                    Assert.False(ctx.holidays.Any(h => h.name == "Silvester"));
                }
            }
            finally
            {
                mivezo.Stop();
            }
        }
    }
}
