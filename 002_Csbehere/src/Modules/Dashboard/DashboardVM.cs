/*
 * Backs the personal dashboard of the logged-in person: today's presence and shifts, month and
 * year balances of fund-managed activities, vacations, colleagues' states and the software devices
 * the user may pass through. The constructor subscribes to presence and vacation change
 * notifications for that person and then calls Refresh. Refresh builds a new database context,
 * queues most of its queries as Z.EntityFramework.Plus futures so they run in one batch, and fills
 * the bound properties. When no person is logged in, Refresh clears the personal data and lists
 * all software devices instead. Changing either selected-month date recomputes only that month's
 * grid or statistics.
 */
using Lantavex.Base;
using Lantavex.UI.Generic;
using CSBeHereEFModel;
using Csbehere.Data.Other;
using CSBeHereSrvAccess;
using Csbehere.commoncs;
using Csbehere.SpecificControls;
using Csbehere.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Lantavex.UI.Desktop;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using MilaLio;
using MilaLio.Utils;
using System.Data.SqlClient;
using System.Data.Entity;
using Z.EntityFramework.Plus;
using Csbehere.Modules.MyWorkTimeChanges;
using Csbehere.Modules.Vacations;
using MilaLio.Data;

namespace Csbehere.Modules.Dashboard
{
	internal sealed class DashboardVM : VMBase,IHasContextButtons,IRefreshable, IDisposable
	{
		/// <summary>
		/// Created on first access and cached in _enterCommand, so bindings always get the same
		/// command instance; executing it tries to pass through the given device.
		/// </summary>
		public RelayCommand<authentdevice> EnterCommand { get { return _enterCommand ?? (_enterCommand = new RelayCommand<authentdevice>(passDevice)); } }

		/// <summary>
		/// Also raises HasDevicesAvailable, because that property is derived from this one and has
		/// no setter of its own.
		/// </summary>
		public IEnumerable<authentdevice> AvailableDevices { get { return _swDevices; } private set { if (SetProperty(ref _swDevices, value)) RaisePropertyChanged("HasDevicesAvailable"); } }

		public PersonDayVM CurrentPersonDay { get { return _currentItemDay; } set { SetProperty(ref _currentItemDay, value); } }
		public PresenceGridVM SelectedPersonPresenceMonth { get {return _currentItemMonth;} internal set { SetProperty(ref _currentItemMonth, value); } }

		/// <summary>
		/// Combined presences of today, filled by Refresh (empty when no one is logged in); both
		/// TodayPresenceRounded properties read it, so Refresh must run before they are bound.
		/// </summary>
		List<combinedpresences> todaypresences;

		public TimeSpan Balance { get { return _balance; } internal set { SetProperty(ref _balance, value); } }
		public double? BalanceDays { get { return _balancedays; } internal set { SetProperty(ref _balancedays, value); } }

		public TimeSpan TodayPresenceRounded
		{
			get
			{
				// Lengths are taken against DateTime.Today when the property is read, so a
				// still-open presence can grow between reads; UpdateTodayPresence makes the view
				// read it again.
				return todaypresences.Sum(p => p.presence.Sum(pr => pr.getlength(DateTime.Today)));
			}
		}

		public double? TodayPresenceRoundedDays
		{
			get
			{
				// Each length becomes days by dividing its hours by the duty's dayhours, e.g. 4 h
				// at 8 dayhours adds 0.5; a missing duty or dayhours makes that item null, which
				// Sum skips.
				return todaypresences.Sum(p => p.presence.Sum(pr => pr.getlength(DateTime.Today).TotalHours / (double?)p.personduty?.dayhours));
			}
		}

		public IEnumerable<TitleTimeSpanAndNullableDays> ThisMonthActSums { get { return thisMonthActSums; } set { SetProperty(ref thisMonthActSums,value); } }
		public IEnumerable<TitleTimeSpanAndNullableDays> ThisYearActSums { get { return thisYearActSums; } set { SetProperty(ref thisYearActSums, value); } }

		public bool HasDevicesAvailable { get { return AvailableDevices.Any();} }

		public VacationEditVM Vacations { get { return _vacations; } set { SetProperty(ref _vacations, value); } }

		public area Area { get { return _area; } set {SetProperty(ref _area,value); } }

		public person CurrentItem { get; private set; }

		DateTime _selectedMonthPresenceDate = DateTimeExtensions.StartOfMonth(DateTime.Today);

		public DateTime SelectedMonthPresenceDate {
			get { return _selectedMonthPresenceDate; }
			set {
				// Only a real change rebuilds the grid, since SetProperty returns false when the
				// value is equal.
				if (SetProperty(ref _selectedMonthPresenceDate, value))
					ComputeSelectedMonthPresence();
			}
		}

		/// <summary>
		/// Start of the previous month, the default month for the statistics.
		/// </summary>
		DateTime _selectedMonthStatDate = DateTimeExtensions.StartOfMonth(DateTime.Today).AddMonths(-1);

		public DateTime SelectedMonthStatDate {
			get { return _selectedMonthStatDate; }
			set {
				if (SetProperty(ref _selectedMonthStatDate, value)) {
					// Uses its own short-lived context, disposed when the setter ends, instead of
					// _dbctx; the fund-activity future is resolved together with the statistics
					// queries inside ComputeSelectedMonthStat.
					using var ctx = new CsbehereDbContext();
					var actswithfund = ctx.activities.Where(a => a.fundmanagement).Future();
					ComputeSelectedMonthStat(ctx,actswithfund);
				}
			}
		}

		public TimeSpan SelectedMonthStatSaldo { get { return _SelectedMonthStatSaldo; } internal set {SetProperty(ref _SelectedMonthStatSaldo,value); } }
		public double? SelectedMonthStatSaldoDays { get { return selectedMonthStatSaldoDays; } internal set { SetProperty(ref selectedMonthStatSaldoDays, value); } }
		public IEnumerable<TitleTimeSpanAndNullableDays> SelectedMonthActSums { get { return selectedMonthActSums; } set { SetProperty(ref selectedMonthActSums, value); } }

		/// <summary>
		/// Replaced by each Refresh and kept because the vacation and people-state view models
		/// built at its end receive it.
		/// </summary>
		CsbehereDbContext _dbctx;

		void passDevice(authentdevice ad)
		{
			// InvokeNoThrow yields whether the server was reachable and the call's result; the
			// message appears only when the server answered and refused the pass, so an
			// unreachable server shows nothing here.
			var (isavail, success) = ServerAccess.InvokeNoThrow(cbha => cbha.TryPassSWDevice(ad.authentdeviceid, AuthType.tablet));
			if (isavail && !success)
				MessageBox.Show("Průchod se nezdařil (máte přístup k zařízení?)");

		}

		/// <summary>
		/// Fills the selected-month saldo and fund-activity rows for the logged person, or zero,
		/// null and empty when no one is logged in. The caller supplies the context and a future
		/// query of fund-managed activities so they can share one batch.
		/// </summary>
		void ComputeSelectedMonthStat(CsbehereDbContext ctx,IEnumerable<activity> actswithfund)
		{
			if (App.LoggedPersonId != null)
			{
				// Queued as a future: stored month-end sums of the person's duties, matched on the
				// month's start date.
				var stats = ctx.persondutymonthactivitysums.Where(pdmas => pdmas.personduty.personid == App.LoggedPersonId.Value && pdmas.month == SelectedMonthStatDate).Future();

				// The range runs from the month start to its last day: AddMonths(1) gives the next
				// month's first day and AddDays(-1) steps back, so a 31-day month ends on the
				// 31st.
				var data = PresenceUtils.computepersonstats(ctx, SelectedMonthStatDate, SelectedMonthStatDate.AddMonths(1).AddDays(-1), new[] { App.LoggedPersonId.Value });

				// Grouped by activity id; indexing a lookup with an activity that has no rows
				// returns an empty sequence instead of throwing.
				var enddata = stats.ToLookup(pdmas => pdmas.activity.activityid);

				SelectedMonthStatSaldo = data.Sum(d => d.balance);
				SelectedMonthStatSaldoDays = data.Sum(d => d.balance.TotalHours / (double?)d.personduty.dayhours);
				SelectedMonthActSums = actswithfund.SelectMany(a =>
				{
					// One drawn row per activity; a duty with no activitysums counts as zero time
					// and as a null (skipped) day value.
					var actsums = new List<TitleTimeSpanAndNullableDays>{
								new TitleTimeSpanAndNullableDays{ Title = "Čerpáno "+a.name, Timespan=data.Sum(d => d.activitysums?[a.activityid]??TimeSpan.Zero), Days=data.Sum(d => d.activitysums?[a.activityid]?.TotalHours/(double?)d.personduty.dayhours)}
							};
					// A remaining-balance row is added only when some duty has a recorded
					// month-end value, so other activities show just the drawn row.
					var ed = enddata[a.activityid].Where(ed => ed.monthendhours != null).ToList();
					if (ed.Any())
						actsums.Add(new TitleTimeSpanAndNullableDays
						{
							Title = $"Zůstatek " + a.name + " na konci měsíce",
							Timespan = TimeSpan.FromHours((double)ed.Sum(d => d.monthendhours)),
							Days = (double?)ed.Sum(d => d.monthendhours /d.personduty.dayhours)
						});
					return actsums;
				}).ToList();

			}
			else
			{
				SelectedMonthStatSaldo = TimeSpan.Zero;
				SelectedMonthStatSaldoDays = null;
				SelectedMonthActSums = Enumerable.Empty<TitleTimeSpanAndNullableDays>();
			}
		}



		void ComputeSelectedMonthPresence()
		{
			if (App.LoggedPersonId != null)
			{
				SelectedPersonPresenceMonth = new PresenceGridVM(new[] { App.LoggedPersonId.Value }, new MilaLio.Data.Interval(SelectedMonthPresenceDate, SelectedMonthPresenceDate.AddMonths(1)), ignoreheldactivity:false);
			}
			else
			{
				SelectedPersonPresenceMonth = null;
			}
		}

		public void Refresh()
		{
			// Marks the application busy before the synchronous database work below.
			AppBusyManager.SetBusyState();
			_dbctx = new CsbehereDbContext();

			var dayfrom = DateTime.Today;
			var dayto = dayfrom.AddDays(1);

			var personsstates = _dbctx.GetVisiblePersons(App.LoggedPersonId).Select(p => p.personstate).Include(p => p.person.personduties).Where(p => p.area != null).OrderBy(p => p.lastname).ThenBy(p => p.firstname).Future();
			var actswithfund = _dbctx.activities.Where(a => a.fundmanagement).Future();

			if (App.LoggedPersonId.HasValue)
			{
				// Queued as futures and executed together when the first of them is read.
				var areas = _dbctx.areas.Future();
				var devices = _dbctx.personswdevices.Where(psd => psd.personid == App.LoggedPersonId.Value).Select(psd => psd.authentdevice).Future();
				// True when the person has any role with desktop access; only then are the
				// person's own devices offered.
				var isadmin = _dbctx.person_allroles.Where(p => p.personid == App.LoggedPersonId.Value && p.swaccess_desktop).DeferredAny().FutureValue();
				var area = _dbctx.personstates.Where(ps=>ps.personid== App.LoggedPersonId).Select(ps=>ps.area).DeferredSingleOrDefault().FutureValue();
				var person = _dbctx.persons.Include(p => p.team).DeferredSingle(p => p.personid == App.LoggedPersonId).FutureValue();

				var accountant = new ActivityFundComputer(_dbctx, DateTimeExtensions.FirstDayOfYear(DateTime.Today), DateTimeExtensions.LastDayOfYear(DateTime.Today), DateTime.Today, new[] { App.LoggedPersonId.Value });

				var pc = new PresenceComputer(_dbctx, dayfrom, dayto, new[] { App.LoggedPersonId.Value }, true);
				// The result is indexed by person id and a null entry gives an empty list; every
				// item is bound to today's interval, from today to tomorrow.
				var presence = PresenceUtils.FindPresenceAndPauses(pc)[App.LoggedPersonId.Value]?.Select(pres => new PersonDayPassPresence(new MilaLio.Data.Interval(dayfrom, dayto)) { PersonPresence = pres }) ?? Enumerable.Empty<PersonDayPassPresence>();
				
				// SingleOrDefault allows at most one holiday result for the one requested person;
				// none gives an empty list.
				var blockPresence = PresenceGridUtils.FindHolidayPresence(pc).SingleOrDefault()?.Presence.Select(pres => new PersonDayBlockPresence(new MilaLio.Data.Interval(dayfrom, dayto)) { PersonPresence = pres }) ?? Enumerable.Empty<PersonDayBlockPresence>();

				CurrentItem = person.Value;

				CurrentPersonDay = new PersonDayVM(new ObservableCollection<PersonDayPassPresence>(presence), new ObservableCollection<PersonDayBlockPresence>(blockPresence), CurrentItem, new MilaLio.Data.Interval(dayfrom, dayto))
				{
					Shifts = pc.personshifts[CurrentItem.personid]
				};

				// Materialized so the today-presence properties enumerate a fixed list.
				todaypresences = PresenceUtils.computecombinedpresence(pc).ToList();

				AvailableDevices = isadmin.Value ? devices.ToList() : Enumerable.Empty<authentdevice>();
				Area = area.Value;

				// Month balance from the first of the month through yesterday, leaving the ongoing
				// day out.
				var data = PresenceUtils.computepersonstats(_dbctx, DateTime.Today.StartOfMonth(), DateTime.Today.AddDays(-1), new[] { App.LoggedPersonId.Value });

				Balance = data.Sum(d => d.balance);
				// Hours divided by dayhours: a 12-hour balance at 8 dayhours gives 1.5 days.
				BalanceDays = data.Sum(d => d.balance.TotalHours / (double?)d.personduty.dayhours);

				ThisMonthActSums = actswithfund.Select(a =>
				{
					return new TitleTimeSpanAndNullableDays { Title = a.name, Timespan = data.Sum(d => d.activitysums?[a.activityid]??TimeSpan.Zero), Days = data.Sum(d => d.activitysums?[a.activityid]?.TotalHours / (double?)d.personduty.dayhours) };
				}).ToList();

				// Year figures come from the fund computer over the whole calendar year with today
				// as its reference day; each activity group yields four rows: previous days,
				// planned, remaining and future remaining.
				ThisYearActSums = accountant.Compute().GroupBy(i => i.activity).SelectMany(a =>
					new[]
					{
						new TitleTimeSpanAndNullableDays
						{
							Title = a.Key.name+" předchozí dny",
							Timespan = a.Sum(d => d.lastdays_ts),
							Days=a.Sum(d=>d.lastdays_ts.TotalHours/(double?)d.personduty.dayhours)
						},
						new TitleTimeSpanAndNullableDays
						{
							Title=a.Key.name+" plánovaná",
							Timespan=a.Sum(d => d.planned_ts),
							Days=a.Sum(d=>d.planned_ts.TotalHours/(double?)d.personduty.dayhours)
						},
						new TitleTimeSpanAndNullableDays
						{
							Title=$"Zůstatek "+a.Key.name,
							Timespan=a.Sum(d => d.fundtodayearly_ts),
							Days=a.Sum(d=>d.fundtodayearly_ts.TotalHours/(double?)d.personduty.dayhours)
						},
						new TitleTimeSpanAndNullableDays
						{
							Title=$"Zůstatek "+a.Key.name+" - budoucí",
							Timespan=a.Sum(d => d.futurefundyearly_ts),
							Days=a.Sum(d=>d.futurefundyearly_ts.TotalHours/(double?)d.personduty.dayhours)
						}
					}
				).ToList();
			}
			else
			{
				// Without a logged person every software-technology device is offered, with its
				// target area loaded.
				var ad = _dbctx.authentdevices.Where(ad=>ad.devicetechid==DeviceTechId.SW).Include(ad=>ad.toarea).Future();
				CurrentItem = null;
				CurrentPersonDay = null;
				todaypresences = new List<combinedpresences>();
				AvailableDevices = ad.ToList();
				Area = null;
				Balance = TimeSpan.Zero;
				ThisMonthActSums = Enumerable.Empty<TitleTimeSpanAndNullableDays>();
				ThisYearActSums = Enumerable.Empty<TitleTimeSpanAndNullableDays>();
			}

			// Runs in both branches, so the month grid and statistics follow the logged person or
			// are cleared.
			ComputeSelectedMonthPresence();
			ComputeSelectedMonthStat(_dbctx,actswithfund);

			this.Vacations = new VacationEditVM(CurrentItem,_dbctx,true);

			// Carries the team-only absence filter over from the previous view model; on the first
			// refresh none exists and the filter starts off.
			PeopleStates = new PeopleStatesVM(_dbctx,CurrentItem) {AbsentFilterTeamOnly=_absentPeople?.AbsentFilterTeamOnly??false };
		}

		public PeopleStatesVM PeopleStates { get { return _absentPeople; } set { SetProperty(ref _absentPeople, value); } }

		TimeSpan _balance;
		double? _balancedays;
		IEnumerable<TitleTimeSpanAndNullableDays> thisMonthActSums;
		IEnumerable<TitleTimeSpanAndNullableDays> thisYearActSums;
		RelayCommand<authentdevice> _enterCommand;
		private IEnumerable<authentdevice> _swDevices;
		PersonDayVM _currentItemDay;
		PresenceGridVM _currentItemMonth;
		VacationEditVM _vacations;
		CSBeHereEFModel.area _area;
		TimeSpan _SelectedMonthStatSaldo;
		double? selectedMonthStatSaldoDays;
		IEnumerable<TitleTimeSpanAndNullableDays> selectedMonthActSums;
		PeopleStatesVM _absentPeople;

		public DashboardVM()
		{
			if (App.LoggedPersonId != null) {
				// Presence and vacation changes share one handler, so either leads to a full
				// refresh.
				DBStateMonitor.RegisterPresenceChanged(presenceChanged,App.LoggedPersonId.Value);
				DBStateMonitor.RegisterVacationChanged(presenceChanged, App.LoggedPersonId.Value);
			}
			// Refresh runs in the constructor, so the properties are filled before the view binds.
			Refresh();

		}

		void presenceChanged(SqlNotificationEventArgs obj)
		{
			// Only Change notifications refresh; other types are ignored. Invoke runs the refresh
			// on the UI thread and waits, because the bound properties are set there.
			if(obj.Type==SqlNotificationType.Change)
				Application.Current.Dispatcher.Invoke(Refresh);
		}

		/// <summary>
		/// Built on first access and cached: F5 or the first button refreshes, the second opens the
		/// presence changes.
		/// </summary>
		public IEnumerable<ButtonData> ContextButtons { get { return _contextButtons ?? (_contextButtons = new ButtonData[]
				{
					new ButtonData{Action=Refresh,Label="Aktualizovat",Drawing=(Drawing)Application.Current.FindResource("DG_Refresh"),Key=Key.F5},
					new ButtonData{Action=ShowMyWtcs,Label="Změny prezence",Image=(DrawingImage)Application.Current.FindResource("_186_list_numberedDrawingImage")}
				});
			}
		}

		ButtonData[] _contextButtons;

		internal void UpdateTodayPresence()
		{
			// Both today properties are computed, so raising their names is the only way the view
			// learns to read them again.
			RaisePropertyChanged("TodayPresenceRounded");
			RaisePropertyChanged("TodayPresenceRoundedDays");
		}

		void ShowMyWtcs()
		{
			// Opens the presence-changes document, or finds it when it already exists.
			DocumentManager.FindOrCreateDocument_DDC<MyWorkTimeChangesV>();
		}

		public void Dispose()
		{
			// Disposes the people-states view model last assigned by Refresh.
			PeopleStates.Dispose();
		}
	}
}
