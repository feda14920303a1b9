/*
 * Holds one person's measured and holiday presences for a month, plus the person's shift rows, and
 * splits them into one PersonDayVM per day. The day view models are generated lazily and cached by
 * PersonDays. The first read of PersonDays also builds the TotalTimeRounder and raises the change
 * for TotalTimeRounded, which can only be read after that. Dates reads PersonDays and so triggers
 * this too. The callbacks given to the constructor are passed to every day and to each presence
 * wrapper, so additions and changes made from a day row reach whoever created this object.
 */
using Lantavex.Base;
using Lantavex.Base.Annotations;
using Csbehere.Properties;
using Csbehere.SpecificControls;
using Csbehere.Utils;
using CSBeHereEFModel;
using MilaLio.Data;
using MilaLio.Modules;
using MilaLio.Utils.Converters;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Csbehere.Data.Other
{
    /// <summary>
    /// DataContext pro MonthUserRow
    /// DataModel
    /// </summary>
    public class PersonMonth : INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first read of PersonDays.
        /// </summary>
        private TotalTimeRounder totalTimeRounder;
        private List<computepersonshifts_Result> _shifts;

        /// <summary>
        /// Zobrazovaná osoba
        /// </summary>
        public person Person { get; private set; }

        /// <summary>
        /// Rozsah zobrazovaného měsíce
        /// </summary>
        public Interval Month { get; private set; }

        /// <summary>
        /// Akce vyvolaná při přidání prezence
        /// </summary>
        private WeakAction PresenceAddedCallback;

        /// <summary>
        /// Akce vyvolaná při přidání dovolené
        /// </summary>
        private WeakAction VacationAddedCallback;

        /// <summary>
        /// Akce vyvolaná při změně prezence
        /// </summary>
        private WeakAction PresenceChangedCallback;

        /// <summary>
        /// Akce vyvolaná při změně dovolené
        /// </summary>
        private WeakAction VacationChangedCallback;

        /// <summary>
        /// Prezence změřená
        /// </summary>
        public List<PersonPresence> PersonPresence { get; private set; }

        /// <summary>
        /// Prezence kvůli svátkům, dovolene, marode atd.
        /// </summary>
        public List<PersonPresence> PersonHolidays { get; private set; }

        /// <summary>
        /// Vrať stavové informace o celé prezenci v měsíci
        /// </summary>
        public string TotalTimeRounded => totalTimeRounder.Total;

        /// <summary>
        /// Pro generování hlavičky s datumy
        /// </summary>
        public IEnumerable<string> Dates => PersonDays.Select(pd => pd.Day.From.ToString("dd.MM. ddd")).ToList();

        public PersonMonth(person person, Interval month, IEnumerable<PersonPresence> openpresence, IEnumerable<PersonPresence> holidays, List<computepersonshifts_Result> personshifts,
            WeakAction setpersencecommand = null, WeakAction changepersencecommand = null, WeakAction refreshpersencecommand = null)
        {
            this.Person = person;
            this.Month = month;
            // Copies the inputs into lists, so later changes to the source sequences are not seen.
            this.PersonPresence = openpresence.ToList();
            this.PersonHolidays = holidays.ToList();
            this.PresenceAddedCallback = setpersencecommand;
            // refreshpersencecommand serves both added and changed vacations, while
            // changepersencecommand goes to each pass presence wrapper.
            this.VacationAddedCallback = refreshpersencecommand;

            PresenceChangedCallback = changepersencecommand;
            VacationChangedCallback = refreshpersencecommand;
            this._shifts = personshifts;
        }

        /// <summary>
        /// Generuj denní datamdoely
        /// </summary>
        /// <returns></returns>
        private IEnumerable<PersonDayVM> Days()
        {
            // The first day runs from Month.From to one tick before the same time on the next day.
            var ddt = Month.From;
            var d = Month.From;
            d = d.AddDays(1);
            var currentdaydt = new Interval(ddt, d.AddTicks(-1));

            // A day is produced while its start is before Month.To, so a month from the 1st to the
            // 1st of the next month yields one row per calendar day.
            while (!(currentdaydt.From >= this.Month.To))
            {
                // A per-iteration copy for the shift filter lambda, because currentdaydt is
                // reassigned below. The presence lambdas run at once, inside the
                // ObservableCollection constructors.
                var day = currentdaydt;
                yield return new PersonDayVM(
                    new ObservableCollection<PersonDayPassPresence>(PersonPresence.Where(pp => pp.Interval.IsIntersecting(currentdaydt))
                        .Select(pp => new PersonDayPassPresence(currentdaydt) { PersonPresence = pp, PassPresenceAddedOrChanged = PresenceChangedCallback })),
                    new ObservableCollection<PersonDayBlockPresence>(PersonHolidays.Where(pp => pp.Interval.IsIntersecting(currentdaydt))
                        .Select(pp => new PersonDayBlockPresence(currentdaydt) { PersonPresence = pp, VacationAddedOrChanged = VacationChangedCallback })),
                    Person,
                    currentdaydt)
                {
                    // Setting Shifts fills ShiftTime and InnerShiftTime from the shifts that
                    // overlap this day.
                    PresenceAddedCallback = this.PresenceAddedCallback,
                    VacationAddedCallback = this.VacationAddedCallback,
                    Shifts = _shifts.Where(sh => day.IsIntersecting(sh.mindatetimefrom.Value, sh.maxdatetimeto.Value))
                };
                currentdaydt = currentdaydt.AddDays(1);
            }
        }

        internal bool ContainsNonAuthorized()
        {
            // Looks only at holidays, not at measured presence.
            return PersonHolidays.Any(ph => ph.AuthorizationState == AuthState.NotAuthorized);
        }

        private List<PersonDayVM> _persondays;
        public List<PersonDayVM> PersonDays
        {
            get
            {
                // Built once; later changes to PersonPresence or PersonHolidays rebuild neither
                // the days nor the total.
                if (_persondays == null)
                {
                    _persondays = Days().ToList();
                    totalTimeRounder = new TotalTimeRounder(Month, PersonHolidays, PersonPresence);
                    OnPropertyChanged("TotalTimeRounded");
                }
                return _persondays;
            }
        }
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
