/*
 * Edits a week schedule and its shifts, which come in a floating form (earliest and latest start
 * and end plus a standard start) and a fixed form (one start and one end). Adding and editing
 * shifts go through a ShiftEditorV dialog that takes values by ref and returns whether the user
 * confirmed. Every shift of the current item has item_PropertyChanged attached, so any change to a
 * shift re-announces the weekly hour totals. DoSetCurrentItem moves those handlers to the new
 * item, clears the cached IsFloating and free-block selection, and sorts the shift view. Validate
 * and Save check the start-time rules and drop tracked shifts that have no schedule before the
 * base save.
 */
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using CSBeHereEFModel;
using Csbehere.Modules.CommonUI;
using MilaLio.Utils;
using Lantavex.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Csbehere.Modules.WeekShedules
{
    public class WeekScheduleVM : ItemVMBase<weekschedule>
    {

        public override string TabTitle => null;

        /// <summary>
        /// Recomputed on each read from the maxtime of every shift. For example, shifts of 8:30 and
        /// 4:00 give 12.5. item_PropertyChanged raises its change notice.
        /// </summary>
        public double MaxWeekHours => CurrentItem.shifts.Sum(ss => ss.maxtime.TotalHours);

        /// <summary>
        /// Null means not yet read from CurrentItem.
        /// </summary>
        private bool? _isFloating = null;
        public bool IsFloating
        {
            // Cached after the first read. The cache is cleared when CurrentItem changes.
            get { return _isFloating ?? (_isFloating = CurrentItem.IsFloating).Value; }
            set
            {
                if (SetProperty(ref _isFloating, value, nameof(IsFloating)))
                {
                    // Turning floating off converts the item through MakeNotFloating. Turning it
                    // on only changes the flag.
                    if (!value)
                    {
                        CurrentItem.MakeNotFloating();
                    }
                }
            }
        }


        /// <summary>
        /// A new command object is built on every read of this property.
        /// </summary>
        public RelayCommand AppendShift => new RelayCommand(appendShift);

        private void appendShift()
        {
            // Ends any edit still open on the default view, so the Add and Refresh below do not
            // run inside an edit transaction.
            CollectionViewSource.GetDefaultView(CurrentItem.shifts).CancelEdit();

            // The template is the shift with the last weekday and, within that day, the latest
            // earliest start. It is null when there are no shifts.
            var ls = CurrentItem.shifts.OrderBy(s => s.weekday).ThenBy(s => s.minfromtime).LastOrDefault();

            // With no shifts the new shift starts on Mo. Otherwise it takes the next EnumDay value
            // after the template's day, except that Su stays Su.
            var wday = ls == null ? EnumDay.Mo : (ls.weekday == EnumDay.Su ? EnumDay.Su : ls.weekday + 1);
            if (IsFloating)
            {
                // Without a template the dialog opens at 8:00 to 16:30 with 8 hours. Otherwise it
                // copies the template's values.
                var frommin = ls?.minfromtime ?? new System.TimeSpan(8, 0, 0);
                var frommax = ls?.maxfromtime ?? new System.TimeSpan(8, 0, 0);
                var tomin = ls?.mintotime ?? new System.TimeSpan(16, 30, 0);
                var tomax = ls?.maxtotime ?? new System.TimeSpan(16, 30, 0);
                var hours = ls?.hours ?? 8;
                var fromStandard = ls?.standardfromtime ?? new System.TimeSpan(8, 0, 0);
                // Nothing is added if the dialog is not confirmed. On confirmation the edited
                // values come back through the ref arguments.
                if (new ShiftEditorV().Execute(ref wday, ref frommin, ref frommax, ref tomin, ref tomax, ref hours, ref fromStandard))
                {
                    var newserver = new shift()
                    {
                        weekday = wday,
                        minfromtime = frommin,
                        maxfromtime = frommax,
                        mintotime = tomin,
                        maxtotime = tomax,
                        hours = hours,
                        standardfromtime = fromStandard
                    };
                    // DoSetCurrentItem only wires shifts that exist when the item is set, so a new
                    // shift needs its handler here or its edits would not update the totals.
                    newserver.PropertyChanged += item_PropertyChanged;
                    CurrentItem.shifts.Add(newserver);
                    // Refresh re-applies the sort, so the new shift appears in weekday and start
                    // order.
                    CollectionViewSource.GetDefaultView(CurrentItem.shifts).Refresh();
                }
            }
            else
            {
                // The fixed form prefills from the template's earliest start and end, but writes
                // the result to fromtime and totime.
                var from = ls?.minfromtime ?? new System.TimeSpan(8, 0, 0);
                var to = ls?.mintotime ?? new System.TimeSpan(16, 30, 0);
                var hours = ls?.hours ?? 8;
                if (new ShiftEditorV().Execute(ref wday, ref from, ref to, ref hours))
                {
                    var newserver = new shift()
                    {
                        weekday = wday,
                        fromtime = from,
                        totime = to,
                        hours = hours
                    };
                    newserver.PropertyChanged += item_PropertyChanged;
                    CurrentItem.shifts.Add(newserver);
                    CollectionViewSource.GetDefaultView(CurrentItem.shifts).Refresh();
                }
            }
        }

        public RelayCommand<shift> EditShift => new RelayCommand<shift>(editShift);
        private void editShift(shift s)
        {
            CollectionViewSource.GetDefaultView(CurrentItem.shifts).CancelEdit();

            // The dialog works on local copies, so cancelling leaves the shift unchanged.
            var wd = s.weekday;

            if (IsFloating)
            {
                var frommin = s.minfromtime;
                var frommax = s.maxfromtime;
                var tomin = s.mintotime;
                var tomax = s.maxtotime;
                var hours = s.hours;
                var fromStandard = s.standardfromtime;
                if (new ShiftEditorV().Execute(ref wd, ref frommin, ref frommax, ref tomin, ref tomax, ref hours, ref fromStandard))
                {
                    s.weekday = wd;
                    s.minfromtime = frommin;
                    s.maxfromtime = frommax;
                    s.mintotime = tomin;
                    s.maxtotime = tomax;
                    s.hours = hours;
                    s.standardfromtime = fromStandard;
                    // Refresh re-sorts, because the weekday or start may have changed.
                    CollectionViewSource.GetDefaultView(CurrentItem.shifts).Refresh();
                }
            }
            else
            {
                var from = s.minfromtime;
                var to = s.mintotime;
                var hours = s.hours;
                if (new ShiftEditorV().Execute(ref wd, ref from, ref to, ref hours))
                {
                    s.weekday = wd;
                    s.fromtime = from;
                    s.totime = to;
                    s.hours = hours;
                    CollectionViewSource.GetDefaultView(CurrentItem.shifts).Refresh();
                }
            }
        }



        public IEnumerable<weekschedcategory> Categories => dbctx.weekschedcategories.Local;

        public WeekScheduleVM()
        {
            // Loads every category into the context, so Local is filled for Categories and
            // CreateNewItem.
            dbctx.weekschedcategories.Load();
        }

        protected override weekschedule CreateNewItem()
        {
            var item = base.CreateNewItem();
            item.weekschedcategory = dbctx.weekschedcategories.Local.DefaultIfNotSingle();
            return item;
        }
        protected override void DoSetCurrentItem(weekschedule value)
        {
            // Detaches the handlers from the old item's shifts, so they no longer raise this view
            // model's notices.
            if (CurrentItem != null)
                foreach (var item in CurrentItem.shifts)
                {
                    item.PropertyChanged -= item_PropertyChanged;
                }
            base.DoSetCurrentItem(value);
            // The caches are cleared after the base switch, so the next read rebuilds them from
            // the new item. The change notices make bindings re-read.
            _isFloating = null;
            _scheduleFreeBlockCats = null;
            RaisePropertyChanged(nameof(IsFloating));
            RaisePropertyChanged(nameof(ScheduleFreeBlockCats));
            foreach (var item in CurrentItem.shifts)
            {
                item.PropertyChanged += item_PropertyChanged;
            }

            // Sorts by weekday and then earliest start, the same order appendShift uses to pick
            // its template.
            CollectionViewSource.GetDefaultView(CurrentItem.shifts).SortDescriptions.Add(new SortDescription(nameof(shift.weekday), ListSortDirection.Ascending));
            CollectionViewSource.GetDefaultView(CurrentItem.shifts).SortDescriptions.Add(new SortDescription(nameof(shift.minfromtime), ListSortDirection.Ascending));
        }

        protected override bool Validate()
        {
            if (!base.Validate())
                return false;

            if (CurrentItem.weekschedcategory == null)
            {
                MessageBox.Show("Není zadána kategorie rozvrhu");
                return false;
            }
            if (IsFloating)
            {
                foreach (var shift in CurrentItem.shifts)
                {
                    // With a normal window the standard start must lie within earliest and latest.
                    // For example, 7:00 to 9:00 rejects 6:30 and 9:30.
                    if (shift.maxfromtime > shift.minfromtime)
                    {
                        if (shift.standardfromtime < shift.minfromtime)
                        {
                            MessageBox.Show("Standardní začátek směny nesmí ležet před nejčasnějším začátkem směny!");
                            return false;
                        }
                        if (shift.standardfromtime > shift.maxfromtime)
                        {
                            MessageBox.Show("Standardní začátek směny nesmí ležet po nejpozdějším začátku směny!");
                            return false;
                        }
                    }
                    else
                    {
                        // When latest is not after earliest, the window is treated as crossing
                        // midnight. For example, with earliest 22:00 and latest 2:00, a standard
                        // of 1:00 passes and 10:00 fails. When latest equals earliest this check
                        // can never fail.
                        if (shift.standardfromtime < shift.minfromtime && shift.standardfromtime > shift.maxfromtime)
                        {
                            MessageBox.Show("Standardní začátek směny nesmí ležet před nejčasnějším začátkem směny!");
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        protected override bool Save()
        {
            // A fixed shift must have equal earliest and latest start, a standard start equal to
            // the earliest start, and equal earliest and latest end. A violation throws instead of
            // showing a message.
            if (!IsFloating)
            {
                foreach (var shift in CurrentItem.shifts)
                {
                    if (shift.maxfromtime != shift.minfromtime)
                        throw new InvalidOperationException("maxfromtime != minfromtime");
                    if (shift.standardfromtime != shift.minfromtime)
                        throw new InvalidOperationException("standardfromtime != minfromtime");
                    if (shift.maxtotime != shift.mintotime)
                        throw new InvalidOperationException("maxtotime != mintotime");
                }
            }
            // Any shift the context tracks whose weekschedule reference is null is marked for
            // removal before the base save runs.
            foreach (var item in dbctx.ChangeTracker.Entries<shift>())
            {
                if (item.Entity.weekschedule == null)
                    dbctx.shifts.Remove(item.Entity);
            }
            return base.Save();
        }

        /// <summary>
        /// Fires for any property of any attached shift, and re-announces both MaxWeekHours and the
        /// item's HoursSum.
        /// </summary>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(MaxWeekHours));
            CurrentItem.RaisePropertyChanged("HoursSum");
        }

        /// <summary>
        /// On each rebuild, freeblockcats.ToList runs a fresh query against the context.
        /// </summary>
        private ItemsAndChecked<freeblockcat> _scheduleFreeBlockCats;
        /// <summary>
        /// Built once from all freeblockcats, linked to the current item's selection. It is
        /// rebuilt when CurrentItem changes.
        /// </summary>
        public ItemsAndChecked<freeblockcat> ScheduleFreeBlockCats => _scheduleFreeBlockCats ?? (_scheduleFreeBlockCats
            = new ItemsAndChecked<freeblockcat>(dbctx.freeblockcats.ToList(), CurrentItem.freeblockcats));
    }
}
