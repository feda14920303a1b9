/*
 * Backing state for a month overview tab: the selected month, two filter flags and a grouping
 * index. The constructor reads stored values keyed by the named strings, copies them into these
 * properties, and passes the stored person list to the subclass through InitCheckedPeople.
 * Subclasses supply the checked-people storage and Compute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lantavex.Base;
using Lantavex.Base.Annotations;
using CSBeHereEFModel;
using CSBeHereEFPlus;
using Csbehere.Properties;

namespace MilaLio.Modules
{
    public abstract class MonthOverviewBase : INotifyPropertyChanged
    {
        protected const string MonthOverviewPeople = "MonthOverviewPeople";

        public string TabTitle => Labels.TAB_MONTH_View;
        private DateTime _selectedMonth;
        public DateTime SelectedDate
        {
            get => _selectedMonth;
            set
            {
                // Any day other than the 1st throws, so callers must pass a month start such as
                // the result of StartOfMonth.
                if (value.Day != 1)
                {
                    throw new InvalidOperationException("Not the first day of month");
                }
                // Assigning the same month raises no PropertyChanged.
                if (_selectedMonth != value)
                {
                    _selectedMonth = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// These auto-properties raise no PropertyChanged when set.
        /// </summary>
        public bool OnlyWithDuty { get; set; }
        public bool OnlyPresentPersons { get; set; }
        public int PersonGroupingIndex { get; set; }
        protected int? LoggedPersonId { get; }

        protected abstract void InitCheckedPeople(IEnumerable<person> persons);
        protected abstract ICollection<person> GetCheckedPeople();
        protected abstract void Compute();
        public MonthOverviewBase(int? loggedPersonId)
        {
            LoggedPersonId = loggedPersonId;
            // Goes through the setter, so the first-of-month check applies here too.
            SelectedDate = DateTime.Today.StartOfMonth();
            using (var ctx = new CsbehereDbContext())
            {
                var fpPersons = CSBeHereFutures.PersonSettingsPersonList(ctx, LoggedPersonId, MonthOverviewPeople).Future_Empty();
                var fpPersonGroupingIndex = CSBeHereFutures.PreparePersonInt(ctx, LoggedPersonId, "MonthOverviewGroupingIndex");
                var fpCheckBoxes = CSBeHereFutures.PreparePersonCheckboxes(ctx, LoggedPersonId, "MonthOverviewWithDutyOnly", "MonthOverviewPresentOnly");
                // A missing stored value (null) falls back to false; the grouping index below
                // falls back to 0.
                OnlyWithDuty = fpCheckBoxes["MonthOverviewWithDutyOnly"] ?? false;
                OnlyPresentPersons = fpCheckBoxes["MonthOverviewPresentOnly"] ?? false;
                PersonGroupingIndex = fpPersonGroupingIndex.Value() ?? 0;
                // This override runs from the base constructor, before the derived constructor
                // body, so derived fields set there are not yet assigned.
                InitCheckedPeople(fpPersons.Value());
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
