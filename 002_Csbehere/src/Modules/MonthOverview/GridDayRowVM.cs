/*
 * One row of the day grid: a date and the PersonDayVM values for that day, in a dictionary keyed
 * by int.
 */
using Csbehere.Data.Other;
using System;
using System.Collections.Generic;

namespace Csbehere.Modules.MonthOverview
{
    public sealed class GridDayRowVM
    {
        public GridDayRowVM(DateTime day, IDictionary<int, PersonDayVM> dayPresences)
        {
            Day = day;
            this.dayPresences = dayPresences;
        }

        public DateTime Day { get; }

        public IDictionary<int, PersonDayVM> dayPresences { get; }
    }
}
