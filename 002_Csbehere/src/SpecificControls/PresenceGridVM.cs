using Lantavex.Base;
using Csbehere.Data.Other;
using Csbehere.Modules.MonthOverview;
using CSBeHereEFModel;
using MilaLio;
using MilaLio.Data;
using MilaLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Csbehere.SpecificControls
{
    /// <summary>
    /// One row per day, one column per person: the month's presence of the given people.
    /// </summary>
    public sealed class PresenceGridVM : VMBase
    {
        private readonly int[] _personids;
        private readonly Interval _month;

        public PresenceGridVM(int[] personids, Interval month, bool ignoreheldactivity)
        {
            _personids = personids;
            _month = month;
            Compute();
        }

        public List<PersonMonth> Months { get; private set; }

        public List<GridDayRowVM> Rows { get; private set; }

        /// <summary>
        /// Per person its header (name and the month's total) and the template of its day cells.
        /// </summary>
        public IEnumerable<Tuple<string, DataTemplate>> Columns { get; private set; }

        private void Compute()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var pc = new PresenceComputer(ctx, _month.From, _month.To, _personids, true);
                var presences = pc.FindPresenceAndPauses();
                var holidays = pc.FindHolidayPresence();
                var refresh = new WeakAction(Compute);
                Months = pc.persons.Values.OrderBy(p => p.lastname).ThenBy(p => p.firstname)
                    .Select(p => new PersonMonth(p, _month,
                        openpresence: presences[p.personid] ?? Enumerable.Empty<PersonPresence>(),
                        holidays: holidays.SingleOrDefault(h => h.Person.personid == p.personid)?.Presence ?? Enumerable.Empty<PersonPresence>(),
                        personshifts: pc.personshifts[p.personid].ToList(),
                        setpersencecommand: refresh, changepersencecommand: refresh, refreshpersencecommand: refresh))
                    .ToList();
            }
            var days = Months.FirstOrDefault()?.PersonDays.Count ?? 0;
            Rows = Enumerable.Range(0, days)
                .Select(i => new GridDayRowVM(_month.From.AddDays(i), Months.ToDictionary(m => m.Person.personid, m => m.PersonDays[i])))
                .ToList();
            Columns = Months.Select(m =>
            {
                var host = new FrameworkElementFactory(typeof(PersonDayVisualHost));
                host.SetBinding(FrameworkElement.DataContextProperty, new Binding($"{nameof(GridDayRowVM.dayPresences)}[{m.Person.personid}]"));
                host.SetValue(FrameworkElement.WidthProperty, 200d);
                return Tuple.Create(m.Person.firstnamelastname + " " + m.TotalTimeRounded, new DataTemplate(typeof(GridDayRowVM)) { VisualTree = host });
            }).ToList();
            RaisePropertyChanged(nameof(Months));
            RaisePropertyChanged(nameof(Rows));
            RaisePropertyChanged(nameof(Columns));
        }
    }
}
