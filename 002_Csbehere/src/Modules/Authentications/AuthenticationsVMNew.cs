/*
 * Loads authentications for a date range through the asynchronous base reader, newest first, and
 * filters them in the view by checked people, selected devices or terminals, and deletion state.
 * The constructor restores the filter choices from the logged-in person's saved settings, and a
 * context button saves them back. Changing a date reloads the data from the database. Changing any
 * other filter only refreshes the default collection view.
 */
using Lantavex.Base;
using Lantavex.UI.Desktop;
using CSBeHereEFModel;
using CSBeHereEFPlus;
using MilaLio.Entities;
using Csbehere;
using Csbehere.CommonControls;
using Csbehere.SpecificControls;
using Csbehere.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Lantavex.UI.Generic;
using Csbehere.Dialogs;
using Microsoft.Win32;
using Z.EntityFramework.Plus;
using System.Data;
using System.Windows.Controls;

namespace Csbehere.Modules.Authentications
{
	public class AuthenticationsVMNew : CSBeHereAsyncOverviewVMBase<authentication>, Lantavex.UI.Desktop.ICanSelect<authentication>
	{
		public PersonGroupByTreeVM PersonTree { get; }

		ObservableCollection<discardedsdentry> _failedSdWrites;
		/// <summary>
		/// Replaced with a new collection on every load, so bindings are notified through the
		/// setter.
		/// </summary>
		public ObservableCollection<discardedsdentry> FailedSdWrites
		{
			get => _failedSdWrites;
			set
			{
				_failedSdWrites = value;
				OnPropertyChanged();
			}
		}

		bool _onlyselecteddevices;
		public bool OnlySelectedDevices
		{
			get => _onlyselecteddevices;
			set
			{
				// Refilters only on an actual change. No reload is needed because the device test
				// runs client-side in FilterPeopleAndDevice.
				if (value != _onlyselecteddevices)
				{
					_onlyselecteddevices = value;
					Refilter();
				}
			}
		}
		public ObservableCollection<authentdeviceorterminal> SelectedDevices { get; }
		public ItemsAndChecked<authentdeviceorterminal> Devices { get; }

		/// <summary>
		/// Obecná funkce pro aktivaci CollectionViewSource <see cref="Items"/>a spuštení <see cref="CollectionView.Refresh"/>
		/// </summary>
		void Refilter()
		{
			// Items is null until the first load has filled it, so there is no view to refresh
			// yet.
			if (Items != null)
				CollectionViewSource.GetDefaultView(Items).Refresh();
		}

		// START FLAGS 
		public enum authenticationstatefilter
		{
			All,
			NonDeleted,
			Deleted
		}
		/// <summary>
		/// Defaults to NonDeleted, so deleted authentications stay hidden until the user picks
		/// another state.
		/// </summary>
		authenticationstatefilter _AuthStateFilter = authenticationstatefilter.NonDeleted;
		public authenticationstatefilter AuthStateFilter
		{
			get => _AuthStateFilter;
			set
			{
				if (_AuthStateFilter != value)
				{
					_AuthStateFilter = value;
					Refilter();
				}
			}
		}
		public KeyValueList<authenticationstatefilter, string> AuthenticationStates { get; }
		// END FLAGS

		protected override ItemReader<authentication> CreateItemReader()
		{
			return new DelegateItemReader<authentication>(() =>
			{
				CsbehereDbContext DBX = new CsbehereDbContext();

				// These queries are queued as Z.EntityFramework.Plus futures, and all pending
				// futures go to the database in one batch when the first of them is enumerated.
				// Enumerating the discarded-entries future below, inside the collection
				// constructor, runs that batch and loads the lookup tables into this context.
				DBX.persongroups.Future();
				DBX.relocationrules.Future();
				DBX.areas.Future();
				DBX.zones.Future();
				DBX.activities.Future();
				DBX.terminals.Future();
				DBX.authentdevices.Future();
				FailedSdWrites = new ObservableCollection<discardedsdentry>(DBX.discardedsdentries.Include(dse => dse.controller).Future());

				// The day after EndDate is passed as the upper bound so that the whole end day is
				// covered. For example, with EndDate set to 5 March, the bound is 6 March 00:00. A
				// null EndDate passes a null bound.
				return DBX.authentications.AuthenticationsFilterElletra(StartDate, EndDate == null ? new DateTime?() : EndDate.Value.AddDays(1))
					.Include(a => a.person)
					.Include(a => a.deletedwtc)
					.Include(a => a.personkey)
					.Include(a => a.terminal_buttons)
					.Include(a => a.authenticationexport)
					.OrderByDescending(a => a.requesttime);
			});
		}

		const string SettingsName_Devices = "AuthenticationsDevices";
		public AuthenticationsVMNew()
		{
			PersonTree = new PersonGroupByTreeVM("AuthenticationsWithDutyOnly", "AuthenticationsPresentOnly", "AuthenticationsGroupingIndex", "AuthenticationsPeople", null);

			var list = new KeyValueList<authenticationstatefilter, string>();
			list.Add(authenticationstatefilter.All, Properties.Labels.Vsechny);
			list.Add(authenticationstatefilter.NonDeleted, Properties.Labels.Nesmazane);
			list.Add(authenticationstatefilter.Deleted, Properties.Labels.Smazane);
			AuthenticationStates = list;



			// The backing fields are set directly because the property setters would each start a
			// load. The single StartFillingItems call that follows loads once.
			startdate = DateTime.Today;
			enddate = DateTime.Today;

			this.StartFillingItems();

			using (var DBX = new CsbehereDbContext())
			{
				SelectedDevices = new ObservableCollection<authentdeviceorterminal>();

				var checkboxes = CSBeHereFutures.PreparePersonCheckboxes(DBX, App.LoggedPersonId,
					"AuthenticationsOnlySelectedDevices",
					"AuthenticationsWithoutDevice");

				var terminals = CSBeHereFutures.PersonSettingsTerminalList(DBX, App.LoggedPersonId, SettingsName_Devices).Future_Empty();
				var authentDevices = CSBeHereFutures.PersonSettingsAuthentDeviceList(DBX, App.LoggedPersonId, SettingsName_Devices).Future_Empty();

				// A checkbox that was never saved is null, so the current default of false is
				// kept.
				_onlyselecteddevices = checkboxes["AuthenticationsOnlySelectedDevices"] ?? OnlySelectedDevices;
				// The NoDevice entry stands for authentications that have neither an
				// authentication device nor a terminal button.
				if (checkboxes["AuthenticationsWithoutDevice"] == true)
					SelectedDevices.Add(authentdeviceorterminal.NoDevice);

				foreach (var sd in authentDevices.Value().WhereNotNull())
					SelectedDevices.Add(new authentdeviceorterminal(sd));
				foreach (var t in terminals.Value())
					SelectedDevices.Add(new authentdeviceorterminal(t));

				// NoDevice comes first, then authentication devices and terminals, each sorted by
				// name. SelectedDevices is passed in as the checked set, so ticking an entry edits
				// that collection.
				Devices = new ItemsAndChecked<authentdeviceorterminal>(new[] { authentdeviceorterminal.NoDevice }
					.Concat(DBX.authentdevices.OrderBy(d => d.name).ToList().Select(d => new authentdeviceorterminal(d)))
					.Concat(DBX.terminals.OrderBy(t => t.name).ToList().Select(t => new authentdeviceorterminal(t))), SelectedDevices);
			}

			SelectedDevices.CollectionChanged += (s, e) =>
			{
				// Device choices only affect the result while OnlySelectedDevices is on.
				if (OnlySelectedDevices)
					Refilter();
			};
			PersonTree.CheckedPeople.CollectionChanged += (s, e) =>
			{
				Refilter();
			};

			ContextButtonList.Add(new ButtonData()
			{
				Command = new RelayCommand(SaveCheckboxes, () => App.LoggedPersonId.HasValue),
				Label = Properties.Labels.UlozitFiltr,
				Drawing = (System.Windows.Media.Drawing)Application.Current.FindResource("DG_Save"),
				HasFeedBack = true
			});

			SetupDelete(new AuthenticationDeleter());
		}

		/// <summary>
		/// Saves the person tree checkboxes first, then the device flags and lists, all into the
		/// logged-in person's settings. The command is enabled only when a person is logged in,
		/// which makes the .Value calls here valid.
		/// </summary>
		private void SaveCheckboxes()
		{
			PersonTree.SaveCheckboxesCommand.Execute(null);

			using (var DBX = new CsbehereDbContext())
			{
				var p = DBX.persons.Single(pe => pe.personid == App.LoggedPersonId.Value);

				p.checkboxes[$"AuthenticationsOnlySelectedDevices"] = OnlySelectedDevices;

				var devChecked = new PersonSettingsSetter(DBX, App.LoggedPersonId.Value, SettingsName_Devices);

				// Only entries that carry a device or a terminal go into these lists. Choosing
				// NoDevice is stored separately, as the AuthenticationsWithoutDevice checkbox.
				devChecked.SetAuthentDevices(SelectedDevices
					.Where(sd => sd.dev != null)
					.Select(sd => (int?)sd.dev.authentdeviceid)
					.ToArray());

				devChecked.SetTerminals(SelectedDevices
					.Where(sd => sd.ter != null)
					.Select(sd => (int?)sd.ter.terminalid)
					.ToArray());

				p.checkboxes["AuthenticationsWithoutDevice"] = SelectedDevices.Contains(authentdeviceorterminal.NoDevice);

				DBX.SaveChanges();
			}
		}

		public Predicate<object> FilterPeopleAndDevice
		{
			get
			{
				return obj =>
				{
					var auth = (authentication)obj;

					// Items whose person is not among the checked people are always rejected.
					var people = PersonTree.CheckedPeople.Any(cp => cp?.personid == auth.personid);

					bool selectedDevices;
					// With OnlySelectedDevices on, an item passes at once in two cases: it has no
					// device and no terminal button while NoDevice is selected, or its
					// authentdeviceid is a selected device. Otherwise it passes only through the
					// terminal of its terminal button. For example, an item with device null and a
					// button on terminal 3 enters this branch and passes only if terminal 3 is
					// selected.
					if (OnlySelectedDevices && // tohle zájem
						(auth.authentdeviceid != null || auth.terminalbuttonid != null || !SelectedDevices.Contains(authentdeviceorterminal.NoDevice)) &&
						(auth.authentdeviceid == null || !SelectedDevices.Any(d => d.dev?.authentdeviceid == auth.authentdeviceid)))
					{
						selectedDevices = auth.terminalbuttonid != null && SelectedDevices.Any(d => d.ter != null && d.ter.terminalid == auth.terminal_buttons.terminalid);
					}
					else
						selectedDevices = true;

					// True means the item passes the deletion-state test. An item counts as
					// deleted when deletedwtcid is set.
					bool stateNotOK;
					switch (AuthStateFilter)
					{
						case authenticationstatefilter.All:
							stateNotOK = true;
							break;
						case authenticationstatefilter.Deleted:
							stateNotOK = auth.deletedwtcid != null;
							break;
						case authenticationstatefilter.NonDeleted:
							stateNotOK = auth.deletedwtcid == null;
							break;
						default:
							throw new Exception("authstatefilter unexpected");
					}

					return people && selectedDevices && stateNotOK;
				};
			}
		}

		public async void SelectItem(authentication value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			// Awaits the base selection with a key-equality predicate, so an equal entity from
			// another context still matches.
			await SelectItem(i => value.KeyEquals(i));
		}

		protected override void ApplyRemovedItems(IEnumerable<authentication> a)
		{
			// Deleted items are removed from the list only under NonDeleted. Under All they stay
			// in the list, and deleting while showing Deleted is treated as an invalid state.
			switch (AuthStateFilter)
			{
				case authenticationstatefilter.NonDeleted:
					base.ApplyRemovedItems(a);
					break;
				case authenticationstatefilter.Deleted:
					throw new InvalidOperationException("deleting in filter state deleted?! wtf?");
				case authenticationstatefilter.All:
					// nic nedělá
					break;
				default:
					throw new ApplicationException("unknown AuthStateFilter");
			}
		}

		#region date filter

		DateTime? startdate;
		public DateTime? StartDate
		{
			get { return startdate; }
			set
			{
				startdate = value;
				// Every assignment restarts loading, even when the value is the same as before.
				this.StartFillingItems();
				OnPropertyChanged();
			}
		}
		DateTime? enddate;
		public DateTime? EndDate
		{
			get { return enddate; }
			set
			{
				enddate = value;
				this.StartFillingItems();
				OnPropertyChanged();
			}
		}
		#endregion

		public ICommand ShowWiegandRawDataCommand
		{
			// A new command is built on each get. It is enabled only for an authentication that
			// has raw Wiegand data.
			get => new RelayCommand<authentication>(ShowAuthenticationRawData, a => a?.rawwieganddata != null);
		}

		void ShowAuthenticationRawData(authentication a)
		{
			var w = new WiegandRawDataV()
			{
				DataContext = new WiegandRawDataVM(a)
			};
			// Opens the raw data window modally, so this call returns only after the user closes
			// it.
			w.ShowDialog();
		}
	}
}
