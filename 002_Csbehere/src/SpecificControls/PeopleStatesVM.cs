/*
 * Keeps two filtered views, absent and present, over one in-memory list of person states loaded
 * for the people visible to the given person and sorted by last name, then first name. Each view
 * has its own team-only and has-duty switches, and their setters re-run only that view's filter.
 * An authentication event from the shared server connection reloads the authenticated person's
 * state from the database and refreshes both views. A failed lookup instead blanks both views.
 * Dispose detaches the instance from that event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CSBeHereEFModel;
using CSBeHereSrvAccess;
using Lantavex.Base;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Csbehere.SpecificControls
{
    class PeopleStatesVM : BaseModel, IDisposable
    {
		private bool _absentFilterTeamOnly;
        private bool _presentFilterTeamOnly;
		/// <summary>
		/// Single shared source of both views, loaded once in the constructor; entries are later
		/// updated in place, never added or removed.
		/// </summary>
		private readonly ObservableCollection<personstate> AllPeople;
		/// <summary>
		/// Goes false when an authentication lookup throws, after which AbsentPeople and
		/// PresentPeople return null; only the constructor sets it to true.
		/// </summary>
		private bool _valid;
		private readonly CollectionViewSource _absentPeople;
		private readonly CollectionViewSource _presentPeople;
        private readonly CsbehereDbContext useddbctx;

		private bool _absentFilterHasDuty = true;
	    public bool AbsentFilterTeamOnly
		{
			get => _absentFilterTeamOnly;
		    set
		    {
				// SetProperty returns true only when the value actually changed, so the filter is
				// re-run only then.
				if(SetProperty(ref _absentFilterTeamOnly, value, nameof(AbsentFilterTeamOnly)))
				    _absentPeople.View.Refresh();
			}
		}
		public bool AbsentFilterHasDuty
		{
			get => _absentFilterHasDuty;
		    set
		    {
				if(SetProperty(ref _absentFilterHasDuty, value, nameof(AbsentFilterHasDuty)))
				    _absentPeople.View.Refresh();
			}
		}

		private bool _presentFilterHasDuty = true;
        public bool PresentFilterTeamOnly
		{
			get => _presentFilterTeamOnly;
		    set
		    {
				if(SetProperty(ref _presentFilterTeamOnly, value, nameof(PresentFilterTeamOnly)))
				    _presentPeople.View.Refresh();
			}
		}
		public bool PresentFilterHasDuty
		{
			get => _presentFilterHasDuty;
		    set
		    {
				if(SetProperty(ref _presentFilterHasDuty, value, nameof(PresentFilterHasDuty)))
				    _presentPeople.View.Refresh();
			}
		}

		public ICollectionView AbsentPeople
		{
			get => _valid ? _absentPeople.View : null;
		}
		public ICollectionView PresentPeople
		{
			get => _valid ? _presentPeople.View : null;
		}

		public person Person { get; }

		public PeopleStatesVM(CsbehereDbContext ctx, person person)
		{
            useddbctx = ctx;
			Person = person;
			CSBehereSrvConnection.Instance.OnAuthentication += ServerConnections_OnAuthentication;
			AllPeople = new ObservableCollection<personstate>(ctx.GetVisiblePersons(Person?.personid)
				.Select(p => p.personstate)
				.Include(p => p.area)
				.Include(p => p.person.team)
				.Include(p => p.person.personduties)
				.OrderBy(p => p.lastname)
				.ThenBy(p => p.firstname));
	        _absentPeople = new CollectionViewSource{Source = AllPeople};
	        // Keeps a state only when every active test passes: it has no toareaid, and, with the
	        // switches on, its person is in Person's team and has a duty covering today. Example:
	        // toareaid null, same team, a duty from yesterday with no todate gives res false, so
	        // the state shows here and is hidden from the present view.
	        _absentPeople.View.Filter = o =>
	        {
		        var stt = (personstate)o;
		        bool res = stt.toareaid != null;
		        if (_absentFilterTeamOnly)
			        res |= !(stt.person.teamid == Person?.teamid);
		        if (_absentFilterHasDuty)
			        res |= !stt.person.personduties.Any(pd => pd.fromdate <= DateTime.Today && (pd.todate == null || pd.todate >= DateTime.Today));
		        return !res;
	        };
	        _presentPeople = new CollectionViewSource{Source = AllPeople};
	        _presentPeople.View.Filter = o =>
	        {
		        var stt = (personstate)o;
		        bool res = stt.toareaid == null;
		        if (_presentFilterTeamOnly)
			        res |= !(stt.person.teamid == Person?.teamid);
		        if (_presentFilterHasDuty)
			        res |= !stt.person.personduties.Any(pd => pd.fromdate <= DateTime.Today && (pd.todate == null || pd.todate >= DateTime.Today));
		        return !res;
	        };
	        _valid = true;
		}

		private void ServerConnections_OnAuthentication(object sender, AuthenticationEventArgs e)
		{
			effauthentication authinfo;
			try{
				// SingleOrDefault throws when more than one row matches, and so does a database
				// failure; both end in the catch below.
				authinfo = useddbctx.effauthentications
					.SingleOrDefault(a => a.authenticationid == e.AuthenticationID && a.personid != null);
			}catch{
				_valid = false;
				RaisePropertyChanged(nameof(AbsentPeople));
				RaisePropertyChanged(nameof(PresentPeople));
				return;
			}
			if(_valid && authinfo != null)
			{
				var ps = AllPeople.SingleOrDefault(p => p.personid == authinfo.personid);
				if(ps != null)
				{
					// Reload refetches the tracked entity's values in place, so the object already
					// in AllPeople changes and the refreshes move it between the two views
					// according to its new toareaid.
					useddbctx.Entry(ps).Reload();
					_absentPeople.View.Refresh();
					_presentPeople.View.Refresh();
				}
			}
		}

		#region IDisposable Support
		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			if(!disposedValue)
			{
				if(disposing)
				{
					// The connection is a shared singleton, so without this it keeps a reference
					// to this instance and keeps reloading through its context.
					CSBehereSrvConnection.Instance.OnAuthentication -= ServerConnections_OnAuthentication;
				}
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion
	}
}
