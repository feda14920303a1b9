/*
 * Backs one person's row for one day. It holds the pass presences and block presences (holidays)
 * that fall in that day, and derives the day's totals and per-activity sums from them. It also
 * turns a click position into a new-presence dialog, and selected grid rows into an add-vacation
 * dialog. PersonMonth builds it with the day's collections and then sets the callbacks and Shifts;
 * the UI reads the shifts back as ShiftTime and InnerShiftTime. After a successful save, the
 * dialogs report back only through PresenceAddedCallback or VacationAddedCallback, and reloading
 * is left to their owner.
 */
using Lantavex.Base;
using Lantavex.UI.Generic;
using Csbehere.Modules.MonthOverview;
using Csbehere.Modules.Vacations;
using Csbehere.Properties;
using Csbehere.SpecificControls;
using Csbehere.Utils;
using CSBeHereEFModel;
using MilaLio.Data;
using MilaLio.Modules;
using MilaLio.Utils;
using MilaLio.Utils.Converters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Csbehere.Data.Other
{
    /// <summary>
    /// DataContext pro DayRow
    /// ViewModel
    /// </summary>
    public sealed class PersonDayVM : VMBase
    {
        /// <summary>
        /// Přidaj dovolenou zaškrtnutého dne
        /// </summary>
        private RelayCommand<ObservableCollection<object>> _addVacation;
        public RelayCommand<ObservableCollection<object>> AddVacation
        {
            get
            {
                // Created once, on first read. Each selected row is a GridDayRowVM, and it
                // contributes the start of this person's day in that row, looked up by
                // Person.personid, so the dialog gets one date per selected row.
                return _addVacation ?? (_addVacation = new RelayCommand<ObservableCollection<object>>
                    (e => ShowAddVacationDialog(e.EmptyIfNull().Cast<GridDayRowVM>().Select(
                        vm => vm.dayPresences[Person.personid].Day.From))));
            }
        }

        /// <summary>
        /// Akce vyvolaná při přidání prezence
        /// </summary>
        public WeakAction PresenceAddedCallback { get; set; }

        /// <summary>
        /// Akce vyvolaná při přidání dovolené
        /// </summary>
        public WeakAction VacationAddedCallback { get; set; }

        /// <summary>
        /// Najdi mezeru, do které se vejde nova prezence
        /// </summary>
        /// <returns></returns>
        private Interval findDefaultInterval(DateTime currentDateTime)
        {
            DateTime intervalFrom, intervalTo;
            // Example: with presences 08:00–12:00 and 13:00–17:00 and a click at 12:30, the latest
            // one ending before the click is the first, so the gap starts at 12:00. The earliest
            // one starting after the click is the second, so the gap ends at 12:59:59.
            if (Presence != null && Presence.Count > 0)
            {
                var presbefore = Presence.Where(p => p.IntervalInDay.To < currentDateTime);
                if (presbefore.Count() > 0)
                {
                    // Picks the presence that ends latest. If it is still open, no gap can start
                    // after it, and null tells the caller to refuse.
                    var prespr = presbefore.Aggregate((i1, i2) => i1.IntervalInDay.To > i2.IntervalInDay.To ? i1 : i2);
                    if (prespr.PersonPresence.IsOpen) return null;
                    intervalFrom = prespr.IntervalInDay.To;
                }
                else intervalFrom = Day.From;

                var presafter = Presence.Where(p => p.IntervalInDay.From > currentDateTime);
                // With nothing after the click, the gap runs to the current time, not to the end
                // of the day.
                intervalTo = presafter.Count() > 0 ? presafter.Min(p => p.IntervalInDay.From).AddSeconds(-1) : DateTime.Now;
            }
            else
            {
                // With no presence, the day from its start up to now is free; for a past day that
                // is the full day.
                intervalFrom = Day.From;
                intervalTo = GenericMinMax.Min(Day.To, DateTime.Now);
            }
            return new Interval(intervalFrom, intervalTo);
        }

        /// <summary>
        /// Prezence do dnešního dne celé nebo do prvníhon dne v měsíci (do teď), která je první
        /// </summary>
        public ObservableCollection<PersonDayPassPresence> Presence { get; private set; }

        /// <summary>
        /// Prezence do dnešního dne celé nebo do prvníhon dne v měsíci (do teď), která je první
        /// </summary>
        public ObservableCollection<PersonDayBlockPresence> Holidays { get; private set; }

        public IEnumerable<computepersonshifts_Result> Shifts
        {
            set
            {
                // Outer span of each shift, from mindatetimefrom to maxdatetimeto. Value throws if
                // a row lacks either time, and ToList runs the query once, at set time.
                this.ShiftTime =
                    value.Select(r => new Interval(r.mindatetimefrom.Value, r.maxdatetimeto.Value)).ToList();
                // Inner span of each shift, from maxdatetimefrom to mindatetimeto.
                this.InnerShiftTime =
                    value.Select(r => new Interval(r.maxdatetimefrom.Value, r.mindatetimeto.Value)).ToList();
            }
        }

        private IEnumerable<Interval> _shifttime;
        public IEnumerable<Interval> ShiftTime
        {
            get => _shifttime;
            set
            {
                _shifttime = value;
                OnPropertyChanged();
            }
        }

        private IEnumerable<Interval> _innerShift;
        public IEnumerable<Interval> InnerShiftTime
        {
            get => _innerShift;
            set
            {
                _innerShift = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gross time: the lengths of every pass and block presence's IntervalInDay added together,
        /// with no net adjustment.
        /// </summary>
        public TimeSpan PresenceInDay => Presence.Sum(p => p.IntervalInDay.Length) + Holidays.Sum(h => h.IntervalInDay.Length);

        public string ProcessedPresenceInDayStr
        {
            get
            {
                // Included time is always shown. Registered time is appended after " + " only when
                // it is positive, so 7:30 included and 0:45 registered show as the two formatted
                // values joined by " + ".
                var included = Presence.Sum(p => p.NetIncludedLength) + Holidays.Sum(h => h.NetIncludedLength);
                var registered = Presence.Sum(p => p.NetRegisteredLength) + Holidays.Sum(h => h.NetRegisteredLength);
                var result = TimeSpanHMSConverterLib.ToString(included);
                if (registered.Ticks > 0)
                    result = result + " + " + TimeSpanHMSConverterLib.ToString(registered);
                return result;
            }
        }

        /// <summary>
        /// Zobrazovaná osoba
        /// </summary>
        public person Person { get; private set; }

        /// <summary>
        /// Den pro zobrazení
        /// </summary>
        public Interval Day { get; private set; }

        public PersonDayVM(ObservableCollection<PersonDayPassPresence> presence, ObservableCollection<PersonDayBlockPresence> holidays, person person, Interval day)
        {
            // Stores the collections by reference, so items the caller later adds to them are
            // counted by the sums.
            this.Presence = presence;
            this.Holidays = holidays;
            this.Person = person;
            this.Day = day;
        }

        /// <summary>
        /// Sumarizuj dny podle aktivití 
        /// </summary>
        /// <returns></returns>
        public Dictionary<activity, ActivitySum> ActivitySums()
        {
            // Pass and block presences are merged under their common base type, so each activity
            // gets a single entry across both.
            var personholidays = Presence.Cast<PersonDayPresence>().Concat(Holidays);
            var phwa = personholidays.Where(p => p.PersonPresence.Activity != null);
            var grouped = phwa.GroupBy(p => p.PersonPresence.Activity);
            // For each activity: the summed NetLength, distinct authorization ids, distinct
            // work-time-change ids, and every non-null vacation change date, with duplicates kept.
            var dict = grouped.ToDictionary(g => g.Key, g =>
                new ActivitySum
                (
                    g.Sum(i => i.NetLength),
                    g.SelectMany(i => i.PersonPresence.GetPresAuthIds()).Distinct().ToList(),
                    g.SelectMany(i => i.PersonPresence.GetWorkTimeChangeIds()).Distinct().ToList(),
                    g.Select(i => i.PersonPresence.GetVacationChangeDate()).WhereNotNull().ToList()
                )
            );
            return dict;
        }

        private void ShowAddVacationDialog(IEnumerable<DateTime> selectedDays)
        {
            // This day's start is always added. With no selection the range is this day alone;
            // otherwise it runs from the earliest to the latest of the selected days and this day.
            // For example, selecting the 3rd and 5th from the 10th's row gives the 3rd to the
            // 10th.
            var dtsorted = selectedDays.Concat(Day.From).ToList();
            // A new database context is created for each dialog.
            var vacVm = new VacationVM(new CSBeHereEFModel.CsbehereDbContext(), Person, dtsorted.Min(), dtsorted.Max());
            vacationex resvac;
            if (vacVm.ShowAddDialog(out resvac))
            {
                // The callback fires only when the dialog is confirmed and the save with overlap
                // check reports success.
                if (vacVm.SaveChangesAndCheckOverlap())
                    VacationAddedCallback?.Invoke();
            }
        }

        public void ShowInsertDialog(double relativeX)
        {
            // relativeX is the click position as a fraction of the day, 0 at Day.From and 1 at
            // Day.To; for example, 0.5 on a midnight-to-midnight day gives about noon.
            var dt = MathUtils.Lerp(Day.From, Day.To, (float)relativeX);
            if (dt > DateTime.Now)
            {
                // A click in the future is refused while any presence in the day is still open at
                // its end.
                if (Presence.Any(p => p.IsRightOpen))
                {
                    MessageBox.Show("Nelze vložit nový záznam před neukončenou prezenci.");
                    return;
                }
            }
            {
                var pastmonthday = MathUtils.Lerp(Day.From, Day.To, (float)relativeX);

                // Also refuses when the latest presence ending before the click is still open.
                var interval = findDefaultInterval(pastmonthday);
                if (interval == null)
                {
                    MessageBox.Show("Nelze vložit před neukončenou prezenci.");
                    return;
                }
                var dlg = new EditPresenceDialog();
                // The dialog starts at the clicked time, clamped to now, so a future click starts
                // at the current time.
                EditPresenceDialogVM editVM = new EditPresenceDialogVM(Person.personid, GenericMinMax.Min(DateTime.Now, pastmonthday));
                dlg.DataContext = editVM;

                if (editVM.CanEdit)
                {
                    if (dlg.ShowDialog() == true)
                    {
                        // An authorization conflict ends here without the callback, so the owner
                        // is not told to refresh.
                        try
                        {
                            editVM.Save();
                        }
                        catch (PresenceAlreadyAuthorizedException)
                        {
                            MessageBox.Show("Požadovaná úprava by pozměnila už autorizovanou prezenci.", "Úprava zamítnuta");
                            return;
                        }
                        PresenceAddedCallback?.Invoke(); //směr do MainWindow
                    }
                }
                else
                {
                    MessageBox.Show("Nemáte oprávnění k úpravám prezence.");
                }
            }
        }

        /// <summary>
        /// Per-activity result built by ActivitySums.
        /// </summary>
        public record ActivitySum(TimeSpan NetLength, IEnumerable<int> PresAuthIds, IEnumerable<int> wtcids, IEnumerable<DateTime> vacationchangedates);
    }
}
