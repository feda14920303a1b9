/*
 * Backs the person edit screen: it loads one person with their roles, keys, external numbers,
 * duties and mails, shows what that person's effective roles grant, and checks and saves the edit.
 * PersonRoles merges the person's own role checks with roles inherited from everybody-roles, the
 * team and the person group, and AllPersonRoles feeds every access view (devices, doors, modules,
 * activities, rights over other people, software access). Changing a role check, the team, the
 * group or ignoreteamroles clears the cached views through UpdateRoleDependencies, so bindings
 * read them again. The constructor queues reference-data queries as Z.EntityFramework.Plus futures
 * on the shared dbctx, and their Local views are read throughout. Validate checks logins,
 * passwords and identifier uniqueness, and InternalSave stores the notification persons before the
 * save call that checks vacation overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lantavex.Base;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using Csbehere.CommonControls;
using Csbehere.Dialogs.EnterPersonKey;
using Csbehere.Modules.PersonDutyEdit;
using Csbehere.Modules.Vacations;
using Csbehere.SpecificControls;
using Csbehere.Utils;
using CSBeHereEFModel;
using CSBeHereEFModel.Migrations;
using CSBeHereEFPlus;
using MilaLio.Utils;
using Xceed.Wpf.Toolkit;
using Z.EntityFramework.Plus;
using MessageBox = System.Windows.MessageBox;

namespace Csbehere.Modules.Persons
{
	using Modules=Csbehere.Modules.Modules;

	/// <summary>
	/// View model for editing one person entity; dbctx and CurrentItem are inherited, not declared
	/// here.
	/// </summary>
	public class PersonVM : ItemVMBase<person>
	{
		public DbSetDependency<team> _allTeams;
		public DbSetDependency<persongroup> _allGroups;

		/// <summary>
		/// Each list is created on first read and then reused, built from dbctx with an ordering by
		/// name.
		/// </summary>
		public DbSetDependency<team> AllTeams { get { return _allTeams ?? (_allTeams = new DbSetDependency<team>(dbctx, teams => teams.OrderBy(t => t.name))); } }
		public DbSetDependency<persongroup> AllGroups { get { return _allGroups ?? (_allGroups = new DbSetDependency<persongroup>(dbctx, groups => groups.OrderBy(pg => pg.name))); } }

		/// <summary>
		/// One role row in the role checklist: Checked is kept in the person's own role set, and
		/// SourcesList names every place the role is inherited from.
		/// </summary>
		public class ItemAndCheckedSource: ItemAndChecked<role>
		{
			/// <summary>
			/// Joins the sources with newlines, so two sources give two lines and an empty list
			/// gives an empty string.
			/// </summary>
			public string Sources { get { return string.Join("\n", SourcesList); } }
			public List<string> SourcesList { get; set; } = new List<string>();

			public ItemAndCheckedSource(role item, ICollection<role> InnerSet): base(item, InnerSet) { }

			/// <summary>
			/// Hides the base member: reading it returns true for an inherited role even when it is
			/// unchecked, while writing it sets only the person's own Checked. Inheritance
			/// therefore cannot be switched off from this row.
			/// </summary>
			public new bool CheckedOrInherited
			{
				get { return HasInherited || Checked; }
				set { Checked = value; }
			}

			public bool HasInherited { get { return SourcesList.Count > 0; } }
		}

		ICollection<authentication> _authentications;

		/// <summary>
		/// Local holds only the entities already loaded into the context, which the constructor's
		/// futures fill.
		/// </summary>
		public ICollection<worktimerounding> Worktimeroundings { get { return dbctx.worktimeroundings.Local; } }

		public ICollection<personkeycat> PersonKeyCats { get { return dbctx.personkeycats.Local; } }

		ItemsAndChecked<role> _personRoles;

		/// <summary>
		/// Built once and cached in _personRoles; CurrentItemPropertyChanged clears it when team,
		/// persongroup or ignoreteamroles change, because the inherited sources depend on them.
		/// </summary>
		public ItemsAndChecked<role> PersonRoles
		{
			get
			{
				if(_personRoles == null)
				{
					List<ItemAndChecked<role>> items = new List<ItemAndChecked<role>>();
					// Walks the roles loaded in the context, sorted by name; each row reads and
					// writes CurrentItem.roles.
					foreach(var role in dbctx.roles.Local.OrderBy(r => r.name))
					{
						ItemAndCheckedSource ic = new ItemAndCheckedSource(role, CurrentItem.roles);
						if(role.everybody) ic.SourcesList.Add("Každý");
						// A team role counts only if the person has a team, that team holds the
						// role, and ignoreteamroles is off. The source text is the team label
						// resource, " : " and the team name.
						if((CurrentItem.team!=null) && CurrentItem.team.roles.Contains(role) && (!CurrentItem.ignoreteamroles)) ic.SourcesList.Add(string.Format("{0} : {1}", Application.Current.FindResource("Label_team"), CurrentItem.team.name));
						// Group roles have no ignore flag, so they always count when the group
						// holds the role.
						if((CurrentItem.persongroup!=null) && (CurrentItem.persongroup.roles.Contains(role))) ic.SourcesList.Add(string.Format("{0} : {1}", Application.Current.FindResource("Label_persongroup"), CurrentItem.persongroup.name));
						items.Add(ic);
						// Any property change on a row, such as toggling its check, clears the
						// views that depend on the effective roles.
						ic.PropertyChanged+=(s, e)=>UpdateRoleDependencies();
					}
					_personRoles=new ItemsAndChecked<role>(items);
				}
				return _personRoles;
			}
		}

		/// <summary>
		/// Effective roles are those checked or inherited, so a role that is unchecked but comes
		/// from the team is included. The cast holds because every row built above is an
		/// ItemAndCheckedSource.
		/// </summary>
		public IEnumerable<role> AllPersonRoles { get { return PersonRoles.Where(r => ((ItemAndCheckedSource)r).CheckedOrInherited).Select(r => r.Item); } }

		#region vse pristupy k zarizenim
		public ICollection<authentication> Authentications
		{
			get
			{
				// The first read loads the list for IntervalFrom and IntervalTo; later reads
				// return the cached list until an interval setter reloads it.
				if(_authentications==null) updateAuthenticationsView();
				return _authentications;
			}
		}
		#endregion
		#region pristupova prava k osobam
		/// <summary>
		/// One other person together with, for each kind of right, the set of the current person's
		/// roles that grant that right; each Can flag is true when its set is non-empty, and each
		/// Text joins the role names with commas.
		/// </summary>
		public class PersonAndRights
		{
			public person Person { get; set; }
			public HashSet<role> CanSeeRoles { get; } = new HashSet<role>();
			public HashSet<role> CanEditRoles { get; } = new HashSet<role>();
			public HashSet<role> CanChangePresenceRoles { get; } = new HashSet<role>();
			public HashSet<role> CanChangeVacationsRoles { get; } = new HashSet<role>();
			public bool CanSee { get { return CanSeeRoles.Any(); } }
			public bool CanEdit { get { return CanEditRoles.Any(); } }
			public bool CanChangePresence { get { return CanChangePresenceRoles.Any(); } }
			public bool CanChangeVacations { get { return CanChangeVacationsRoles.Any(); } }
			public string CanSeeText { get { return string.Join(", ", CanSeeRoles.Select(r => r.name)); } }
			public string CanEditText { get { return string.Join(", ", CanEditRoles.Select(r => r.name)); } }
			public string CanChangePresenceText { get { return string.Join(", ", CanChangePresenceRoles.Select(r => r.name)); } }
			public string CanChangeVacationsText { get { return string.Join(", ", CanChangeVacationsRoles.Select(r => r.name)); } }
		}

		ObservableCollection<PersonAndRights> _allOtherPersonRights;

		/// <summary>
		/// Returns the cached collection, or builds and stores it through UpdatePeopleRights.
		/// </summary>
		public ObservableCollection<PersonAndRights> PeopleRights { get { return _allOtherPersonRights ?? UpdatePeopleRights(); } }

		ObservableCollection<PersonAndRights> UpdatePeopleRights()
		{
			// The ids are materialized into a list so that Contains can be turned into a SQL IN
			// filter on masterroleid.
			var roleids = AllPersonRoles.Select(r => r.roleid).ToList();

			var relations = from rr in dbctx.roleroles
							where roleids.Contains(rr.masterroleid)
							select rr;
			//1. relace je *nacitat* roli nekym *jinym*, zajimaji nas konkretni *osoby*; 2. nezajimaji nas *role* nacitaneho jinym, dosazuji tedy do hashsetu master role
			//3. v tuto chvili nacitam _relatedrole_.person_allroles, nikoliv _masterrole_
			ILookup<RelationType, rolerole> relss=relations.Include(rr => rr.relatedrole.person_allroles.Select(par => par.person)).ToLookup(rr => rr.relationtype);
			// Keyed by the person entity, so a person reached through several relations or roles
			// shares one row. Example: the current person holds role A, a Write relation links A
			// to role B, and persons X and Y hold B, so X and Y each get A in CanEditRoles.
			Dictionary<person, PersonAndRights> pars = new Dictionary<person, PersonAndRights>();

			foreach(var relationtype in relss)
			{
				// Distinct drops repeated rolerole objects within one relation type before their
				// persons are walked.
				foreach(var roleroles in relationtype.Distinct())
				{
					foreach(person p in roleroles.relatedrole.person_allroles.Select(pa => pa.person))
					{
						PersonAndRights par;
						if(!pars.TryGetValue(p, out par))
						{
							par=new PersonAndRights { Person = p };
							pars[p]=par;
						}
						switch(relationtype.Key)
						{
							case RelationType.roleroleCommand: par.CanSeeRoles.Add(roleroles.masterrole); break;
							case RelationType.roleroleWrite: par.CanEditRoles.Add(roleroles.masterrole); break;
							case RelationType.roleroleAuthenticationsEditing: par.CanChangePresenceRoles.Add(roleroles.masterrole); break;
							case RelationType.roleroleVacationEditing: par.CanChangeVacationsRoles.Add(roleroles.masterrole); break;
						}
					}
				}
			}

			// Each rebuild produces a new collection; UpdateRoleDependencies clears the field so
			// the next read rebuilds it.
			_allOtherPersonRights = new ObservableCollection<PersonAndRights>(pars.Values);
			return _allOtherPersonRights;
		}
		#endregion
		#region aktivity zarizeni
		/// <summary>
		/// Lists each activity granted by any effective role once, paired with the granting role
		/// that has the lowest roleid. For example, an activity in roles 7 and 3 is shown with role
		/// 3. It is recomputed on every read, and the anonymous items are returned as a non-generic
		/// IList for binding.
		/// </summary>
		public IList AllCurrentPersonActivities
		{
			get
			{
				return AllPersonRoles.SelectMany(r => r.activities.Select(a => new
				{
					activity = a,
					role = r
				})).GroupBy(a => a.activity).Select(g => new
				{
					ActivityName = g.Key.name,
					Role = g.MinBy(i => i.role.roleid).role
				}).ToList();
			}
		}
		#endregion
		#region pristupy k modulum
		public class AccessAndRole
		{
			public string AccessDescription { get; set; }
			public role role { get; set; }
		}
		public class ModuleAccessDescription
		{
			public string Name { get; set; }
			public List<AccessAndRole> AccessesAndRoles { get; set; }
		}

		/// <summary>
		/// Flattens the module accesses of all effective roles and groups them by module name. Name
		/// is the registered module caption, or the raw module name when the module is not in
		/// Modules.Items. Within a module, the accesses are grouped by access level, with one role
		/// taken per level. Levels for which AccessLevelName returns null are left out. Only the
		/// grouping is materialized; the outer Select runs again on each enumeration.
		/// </summary>
		public IEnumerable<ModuleAccessDescription> AllCurrentPersonModules
		{
			get
			{
				return AllPersonRoles.SelectMany(par => par.rolemoduleaccesses, (par, rm) => new
					{
						role = par,
						rm = rm
					})
					.GroupBy(a => a.rm.modulename, a => new
					{
						role = a.rm.role,
						accesslevel = a.rm.accesslevel
					}).ToList()
					.Select(
						gr => new ModuleAccessDescription
						{
							Name = (Modules.Items.TryGetValue(gr.Key, out var moduleinfo) ? moduleinfo.Caption : gr.Key),
							AccessesAndRoles = gr
								.GroupBy(aar => aar.accesslevel, aar => aar.role)
								.Select(aar => new { Access = Modules.AccessLevelName(gr.Key, aar.Key), Role = aar.First() })
								.Where(aar => aar.Access!=null)
								.Select(aar => new AccessAndRole { AccessDescription = aar.Access + ": " + aar.Role.name, role = aar.Role })
								.ToList(),
						}
					);
			}
		}
		#endregion
		#region pristupy k dverim
		ICollection _allCurrentPersonDevices;
		public ICollection AllCurrentPersonDevices
		{
			get
			{
				// Cached until UpdateRoleDependencies clears it. The devices accessible to the
				// effective role ids are sorted by their Key's name.
				if(_allCurrentPersonDevices == null)
					_allCurrentPersonDevices = dbctx.GetAccessibleDevices(AllPersonRoles.Select(r => r.roleid).ToArray()).OrderBy(d => d.Key.name).ToList();
				return _allCurrentPersonDevices;
			}
		}
		IEnumerable<object> _allCurrentPersonDoors;
		public IEnumerable<object> AllCurrentPersonDoors
		{
			get
			{
				// Cached like the devices: each allowed controller appears with a comma-joined
				// list of the roles that allow it, sorted by controller name.
				if(_allCurrentPersonDoors == null)
					_allCurrentPersonDoors = dbctx.AllowedControllersForRoles(AllPersonRoles.Select(r => r.roleid).ToArray()).OrderBy(car => car.controller.name).Select(car => new
					{
						door = car.controller.name,
						roles = string.Join(", ", car.roles.Select(r => r.name))
					}).ToList();
				return _allCurrentPersonDoors;
			}
		}
		#endregion
		#region klice
		#region add person key
		/// <summary>
		/// Resolves read key data in four steps. A key already on this person only gets
		/// PreciseInfos and a message. A key loaded in the context for someone else, or one found
		/// by FindPersonKey in the personkeys set, is moved to this person. Anything else becomes a
		/// new key in the default category from the single global settings row. KeysAdded is set
		/// only in the last three cases.
		/// </summary>
		private void AddKey(KeyTechId kti, byte[] binarydata)
		{
			var existingpk=personkey.FindPersonKeyLocal(dbctx, CurrentItem.personkeys, kti, binarydata);
			if(existingpk!=null)
			{
				existingpk.PreciseInfos(kti, binarydata);
				MessageBox.Show("Tato osoba má už tento čip zaregistrován pod jménem "+existingpk.name);
				return;
			}
			// This searches dbctx.personkeys.Local, so keys already loaded and changed in this
			// context are found before the set-wide search.
			var otherpersonpk=personkey.FindPersonKeyLocal(dbctx, dbctx.personkeys.Local, kti, binarydata);
			if(otherpersonpk!=null)
			{
				otherpersonpk.personid=CurrentItem.personid;
				CurrentItem.personkeys.Add(otherpersonpk);
				otherpersonpk.PreciseInfos(kti, binarydata);
				KeysAdded=true;
				return;
			}
			var existingsystempk=personkey.FindPersonKey(dbctx, dbctx.personkeys, kti, binarydata);
			if(existingsystempk==null)
			{
				var newpk=new personkey
				{
					personid=CurrentItem.personid,
					personkeycat=dbctx.csbehereglobals.Single().personkeycat
				};
				newpk.SetData(kti, binarydata);
				CurrentItem.personkeys.Add(newpk);
				KeysAdded=true;
				return;
			}
			existingsystempk.personid=CurrentItem.personid;
			CurrentItem.personkeys.Add(existingsystempk);
			existingsystempk.PreciseInfos(kti, binarydata);
			KeysAdded=true;
		}
		RelayCommand<DropDownButton> readAndAddPersonKey;
		/// <summary>
		/// Created once. It opens WaitForChip owned by the main window, and if the dialog cannot be
		/// constructed, the exception message is shown instead. A true dialog result passes the
		/// dialog's KeyTechId and BinaryData to AddKey.
		/// </summary>
		public RelayCommand<DropDownButton> ReadAndAddPersonKey
		{
			get
			{
				if(readAndAddPersonKey == null)
					readAndAddPersonKey=new RelayCommand<DropDownButton>(
						o =>
						{
							Csbehere.View.Other.WaitForChip w;
							try { w = new Csbehere.View.Other.WaitForChip { Owner=Application.Current.MainWindow }; }
							catch(Exception ex)
							{
								MessageBox.Show(ex.Message, "Inicializace čtečky se nezdařila");
								return;
							}
							if(w.ShowDialog().Value) AddKey(w.KeyTechId, w.BinaryData);
						}
					);
				return readAndAddPersonKey;
			}
		}
		public RelayCommand<object> _addPersonKeyExisting;
		/// <summary>
		/// Picks a key id through ChooseKeyDialog, loads the key with Find and attaches it to the
		/// current person directly, without the duplicate checks in AddKey.
		/// </summary>
		public RelayCommand<object> AddPersonKeyExisting
		{
			get { return _addPersonKeyExisting ?? (_addPersonKeyExisting=new RelayCommand<object>(o =>
						  {
							  var chooseKeyDialog = new ChooseKeyDialog();
							  if(chooseKeyDialog.Execute(out int ikey))
							  {
								  personkey key = dbctx.personkeys.Find(ikey);
								  key.person=CurrentItem;
								  CurrentItem.personkeys.Add(key);
								  KeysAdded=true;
							  }
						  })); }
		}
		#region add person key manually
		/// <summary>
		/// The Lazy delays the global settings query until the first CanExecute check and then
		/// keeps that one value. Manual entry is disabled when allowwiegand26 is set.
		/// </summary>
		readonly System.Lazy<bool> CanAddPersonKeyManual;
		public RelayCommand AddPersonKeyManual
		{
			get
			{
				// A new command object is returned on every read of the property.
				return new RelayCommand(()=>_addPersonKeyManual(), ()=> CanAddPersonKeyManual.Value);
			}
		}

		void _addPersonKeyManual()
		{
			EnterPersonKeyVM enterPersonKeyVm = new EnterPersonKeyVM();
			// A cancelled or closed dialog returns null or false, and GetValueOrDefault turns both
			// into false, so nothing is added.
			if(!new Csbehere.Dialogs.EnterPersonKey.EnterPersonKey { DataContext=enterPersonKeyVm }.ShowDialog().GetValueOrDefault()) return;

			AddKey(enterPersonKeyVm.GetKeyTechId(), enterPersonKeyVm.GetBinaryData());
		}
		#endregion
		RelayCommand<personkey> deletePersonKey;
		public RelayCommand<personkey> DeletePersonKey
		{
			get
			{
				return deletePersonKey ?? (deletePersonKey=new RelayCommand<personkey>(
					pk =>
					{
						// Only removes the key from the person's collection; the key entity is not
						// removed from dbctx.
						CurrentItem.personkeys.Remove(pk);
					}));
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// PasswordBox.Password cannot be bound in WPF, so the controls themselves are captured
		/// when their change commands fire; Validate reads both.
		/// </summary>
		PasswordBox passwordBox1;
		RelayCommand<PasswordBox> password1Changed;
		public RelayCommand<PasswordBox> Password1Changed
		{
			get { return password1Changed ?? (password1Changed=new RelayCommand<PasswordBox>(pb => passwordBox1=pb)); }
		}

		PasswordBox passwordBox2;
		RelayCommand<PasswordBox> password2Changed;
		public RelayCommand<PasswordBox> Password2Changed
		{
			get { return password2Changed ?? (password2Changed=new RelayCommand<PasswordBox>(pb => passwordBox2=pb)); }
		}

		#region person duties
		/// <summary>
		/// Refuses deletion while vacations are attached or any authentication row references the
		/// duty (a database query). Otherwise it removes the duty from dbctx.personduties, to be
		/// deleted on save.
		/// </summary>
		public RelayCommand<personduty> DeletePersonDuty
		{
			get
			{
				return new RelayCommand<personduty>(
					pd =>
					{
						if(pd.vacations.Count>0)
						{
							MessageBox.Show("Nelze smazat úvazek ke kterému jsou přiřazeny dovolené.");
							return;
						}
						if(dbctx.authentications.Any(a => a.persondutyid==pd.persondutyid))
						{
							MessageBox.Show("Nelze smazat úvazek, neboť jsou na něj navázány průchody.");
							return;
						}
						dbctx.personduties.Remove(pd);
					});
			}
		}

		/// <summary>
		/// Opens the duty editor with lookup lists from the local cache: week schedules, advanced
		/// schedules and templates, plus activities split by passpresence and fundmanagement. It
		/// returns true when the edit is confirmed, and Value throws if Edit returns null.
		/// </summary>
		bool EditPD(personduty pd2)
		{
			return PersonDutyEditV.Edit(pd2, dbctx.weekschedules.Local.OrderBy(ws => ws.name), dbctx.advancedschedules.Local.OrderBy(advs => advs.name), dbctx.persondutytemplates.Local.OrderBy(pdt => pdt.name),
							 dbctx.activities.Local.Where(a => a.passpresence).OrderBy(a => a.name),
							 dbctx.activities.Local.Where(a => a.fundmanagement).OrderBy(a => a.name)).Value;
		}

		public RelayCommand<personduty> EditPersonDuty
		{
			get
			{
				return new RelayCommand<personduty>(

					pd =>
					{
						// Edits a copy, so cancelling leaves the original duty untouched; the data
						// is copied back only on confirmation.
						personduty myduty = new personduty();
						myduty.AssignBaseData(pd, dbctx);
						if(EditPD(myduty)) pd.AssignBaseData(myduty, dbctx);
					});
			}
		}
		public RelayCommand InsertPersonDuty
		{
			get
			{
				return new RelayCommand(
					() => {
						// New duties start today with 40 weekly hours and are added only when the
						// editor is confirmed.
						personduty pd=new personduty { fromdate = DateTime.Today, weekhours = 40 };
						if(EditPD(pd)) PersonDuties.Duties.Add(pd);
					});
			}
		}
		#endregion

		#region rozsirene pristupy
		void SetMainExternalNr(persid p)
		{
			// Marks p as the main number and clears ismain on every other number in the same
			// persidset, leaving other sets untouched. Example: set S holds 1 (main) and 2, and
			// choosing 2 sets 1 to false and 2 to true.
			foreach(var mypersid in CurrentItem.persids.Where(pid => pid.persidset == p.persidset)) mypersid.ismain=mypersid==p;
		}
		public RelayCommand<persid> SetMainExternalNrCommand { get { return new RelayCommand<persid>(SetMainExternalNr); } }
		#endregion

		#region nick
		/// <summary>
		/// Null until first read, when it is derived from whether the nick is non-empty.
		/// </summary>
		bool? _logintosystem;
		public bool LoginToSystem
		{
			get { return _logintosystem ?? (this._logintosystem=CurrentItem.nick != null && CurrentItem.nick != "").Value; }
			set
			{
				if(value!=_logintosystem)
				{
					this._logintosystem=value;
					if(value)
					{
						// Builds the base nick from first name plus last name: normalized,
						// upper-cased, and keeping only uppercase letters, which drops spaces,
						// digits and punctuation. The result is then encoded with ISO-8859-8 and
						// those bytes are read back as ASCII.
						string basenick = new string((CurrentItem.firstname+CurrentItem.lastname).Normalize().ToUpper().Where(c => char.GetUnicodeCategory(c) == UnicodeCategory.UppercaseLetter).ToArray());
						byte[] asciiBytes = Encoding.GetEncoding("ISO-8859-8").GetBytes(basenick);
						basenick = Encoding.ASCII.GetString(asciiBytes);
						// Collects the nick suffixes of persons whose nick starts with the base.
						// An empty suffix counts as 0, numeric suffixes are parsed, and others are
						// ignored. With existing BASE and BASE2, the suffixes are 0 and 2, so the
						// new nick is BASE3; with no matches it is the plain base.
						var existingnums = dbctx.persons.Where(p => p.nick.StartsWith(basenick)).Select(p => p.nick.Substring(basenick.Length)).ToList()
												 .Select(num =>
														 {
															if(num.Length==0) return Tuple.Create(0, true);
															int num2;
															bool parsed = int.TryParse(num, out num2);
															return Tuple.Create(num2, parsed);
														 })
												 .Where(t => t.Item2)
												 .Select(t => t.Item1);
						if(existingnums.Any()) CurrentItem.nick=basenick+(existingnums.Max()+1);
						else CurrentItem.nick=basenick;
					}
					else CurrentItem.nick="";
					RaisePropertyChanged("LoginToSystem");
				}
			}
		}
		#endregion

		protected override void CreateContextButtons(List<ButtonData> list)
		{
			base.CreateContextButtons(list);
			// Inserts a Ctrl+N "save and new" button right after save-and-close, visible only for
			// new items. If save-and-close is missing, FindIndex gives -1 and the button goes to
			// position 0.
			list.Insert(list.FindIndex(bd => bd.Command==this.SaveAndCloseCommand) + 1, new ButtonData { Command = SaveAddAnotherItem,
				Key = System.Windows.Input.Key.N, Label = Csbehere.Properties.Labels.UlozitANovy,
				Drawing = (System.Windows.Media.Drawing)System.Windows.Application.Current.FindResource("DG_New"),
				Modifiers = System.Windows.Input.ModifierKeys.Control,
				IsVisible=IsNew });
		}

		#region roles
		/// <summary>
		/// Names of effective roles carrying each software access flag, materialized into a
		/// snapshot on every read.
		/// </summary>
		public IEnumerable<string> Roles_SWDesktop {get {return AllPersonRoles.Where(r => r.swaccess_desktop).Select(r=>r.name).ToList();} }
		public IEnumerable<string> Roles_SWMobile {get {return AllPersonRoles.Where(r => r.swaccess_mobile).Select(r=>r.name).ToList();} }
		public IEnumerable<string> Roles_SWWWW {get {return AllPersonRoles.Where(r => r.swaccess_www).Select(r=>r.name).ToList();} }
		public IEnumerable<role> Roles_EditOwnPresence {get {return AllPersonRoles.Where(r => r.caneditownpresence);} }

		#endregion

		#region notification persons
		public SuppressableObservableCollection<person> NotificationPersons { get; set; }

		protected override void DoSetCurrentItem(person value)
		{
			base.DoSetCurrentItem(value);
			// After the base sets the item, loads the persons stored under the NotificationPersons
			// setting of this person. The change is raised explicitly because the property's
			// setter does not raise it.
			NotificationPersons=new SuppressableObservableCollection<person>(dbctx.PersonSettingsPersonList(CurrentItem.personid, "NotificationPersons").Immediate_Empty());
			RaisePropertyChanged("NotificationPersons");
		}
		#endregion
		/// <summary>
		/// Binding proxy for one activity category: activity reads and writes person.stdactivities
		/// at the category id, and activities holds that category's choices.
		/// </summary>
		public class stdactivityhelper
		{
			public activitycategory category { get; set; }
			public person person { get; set; }
			public activity activity {get{return person.stdactivities[category.actcatid];} set {person.stdactivities[category.actcatid]=value;}}
			public IEnumerable<activity> activities { get; set; }
		}
		public IEnumerable<stdactivityhelper> ActivityCategories
		{
			get
			{
				// Builds fresh helpers on every read, one per loaded category, each with its
				// activities sorted by name.
				return dbctx.activitycategories.Local.OrderBy(ac=>ac.name).AsEnumerable().Select(ac=>new stdactivityhelper
				{
					category=ac,
					person=CurrentItem,
					activities=dbctx.activities.Local.Where(a => a.actcatid==ac.actcatid).OrderBy(a => a.name).ToList()
				}).ToList();
			}
		}

		/// <summary>
		/// Cached fields are cleared before their notification so the next read rebuilds them; the
		/// uncached views only need the notification. SomeAccess is raised too because it reads all
		/// of them.
		/// </summary>
		private void UpdateRoleDependencies()
		{
			_allCurrentPersonDevices=null;
			RaisePropertyChanged("AllCurrentPersonDevices");
			_allOtherPersonRights=null;
			RaisePropertyChanged("PeopleRights");
			_allCurrentPersonDoors=null;
			RaisePropertyChanged("AllCurrentPersonDoors");
			RaisePropertyChanged("AllCurrentPersonModules");
			RaisePropertyChanged("AllCurrentPersonActivities");
			RaisePropertyChanged("Roles_SWDesktop");
			RaisePropertyChanged("Roles_SWMobile");
			RaisePropertyChanged("Roles_SWWWW");
			RaisePropertyChanged("Roles_EditOwnPresence");
			RaisePropertyChanged("SomeAccess");
		}

		#region person duties
		DateTime? _intervalFrom;
		public DateTime? IntervalFrom {
			get { return _intervalFrom; }
			// An equal value returns early, so no reload happens; any change reloads the
			// authentication list.
			set { if(value == _intervalFrom) return;
				_intervalFrom = value;
				RaisePropertyChanged("IntervalFrom");
				updateAuthenticationsView();
			} }
		DateTime? _intervalTo;
		public DateTime? IntervalTo {
			get { return _intervalTo; }
			set
			{
				if(value == _intervalTo) return;
				_intervalTo = value;
				RaisePropertyChanged("IntervalTo");
				updateAuthenticationsView();
			} }

		PersonDutyVM _duties;
		public PersonDutyVM PersonDuties
		{
			get
			{
				// Created once, for the CurrentItem present at the first read.
				if(_duties==null) _duties=new PersonDutyVM(CurrentItem);
				return _duties;
			}
		}
		#endregion

		public override string TabTitle { get { return Properties.Labels.Osoba+": "+CurrentItem.firstnamelastname; } }

		bool? worktimeroundingselected;
		public bool WorktimeroundingSelected
		{
			get
			{
				// Derived on first read from whether a rounding is assigned. Unchecking clears the
				// rounding, while checking alone assigns none.
				if(!worktimeroundingselected.HasValue) worktimeroundingselected=CurrentItem.worktimerounding!=null;
				return worktimeroundingselected.Value;
			}
			set
			{
				if(worktimeroundingselected!=value)
				{
					worktimeroundingselected=value;
					if(!value) CurrentItem.worktimerounding=null;
					RaisePropertyChanged("WorktimeroundingSelected");
				}
			}
		}

		bool _keysAdded;
		/// <summary>
		/// Set by AddKey and AddPersonKeyExisting; Save resets it after a successful save.
		/// </summary>
		public bool KeysAdded
		{
			get { return _keysAdded; }
			set
			{
				_keysAdded=value;
				RaisePropertyChanged("KeysAdded");
			}
		}

		#region is some access given
		public bool SomeAccess
		{
			get
			{
				// Short-circuit evaluation: later views are built only when earlier ones are
				// empty, and reading the cached ones fills their caches.
				return AllCurrentPersonDevices.Count>0 || AllCurrentPersonModules.Any() || AllCurrentPersonActivities.Count>0 || AllCurrentPersonDoors.Any() ||
					PeopleRights.Any() || Roles_SWDesktop.Any() || Roles_SWMobile.Any() || Roles_SWWWW.Any() || Roles_EditOwnPresence.Any();
			}
		}
		#endregion

		public PersonVM()
		{
			// The default interval is the current month: for a day in March, the first day of the
			// month plus one month minus one day gives March 1 to March 31.
			_intervalFrom = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
			_intervalTo = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);

			// Future only queues each query; the ToList on rolenoareas runs all queued queries in
			// one batch, filling the Local views that PersonRoles, EditPD, ActivityCategories and
			// the lookup properties read.
			dbctx.worktimeroundings.Future();
			dbctx.weekschedules.Future();
			dbctx.advancedschedules.Future();
			dbctx.activities.Future();
			dbctx.persondutytemplates.Future();
			dbctx.teams.OrderBy(t => t.name).Future();
			dbctx.persongroups.OrderBy(pg=>pg.name).Future();
			dbctx.roles.Include(r => r.activities).Include(r => r.rolemoduleaccesses).Future();
			dbctx.activitycategories.OrderBy(ac=>ac.name).Future();
			dbctx.persidsets.Future();
			dbctx.personkeycats.OrderBy(pkc=>pkc.name).Future();
			dbctx.rolenoareas.Future().ToList();
			// A no-op logger discards Entity Framework's SQL log output.
			dbctx.Database.Log=_ => { };

			CanAddPersonKeyManual=new System.Lazy<bool>(()=> !dbctx.csbehereglobals.Single().allowwiegand26);
		}

		protected override person TryGetItemForEdit(person a)
		{
			// Loads the person with their own, team and group roles for the role sources, plus the
			// collections shown on the screen; returns null when no person has that id.
			return dbctx.persons.Include(p => p.roles)
				.Include(p => p.team.roles)
				.Include(p => p.persongroup.roles)
				.IncludeOptimized(p => p.persids)
				.IncludeOptimized(p => p.personkeys)
				.IncludeOptimized(p => p.personkeys.Select(pk => pk.personkeyassignmenthistories))
				.IncludeOptimized(p => p.personduties)
				.IncludeOptimized(p => p.personmails)
				.SingleOrDefault(p => p.personid == a.personid);
		}

		protected override void CurrentItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
			{
				// These three properties change the inherited role sources, so the checklist is
				// rebuilt and every dependent view is cleared.
				case "team":
				case "persongroup":
				case "ignoreteamroles":
					_personRoles=null;
					RaisePropertyChanged("PersonRoles");
					UpdateRoleDependencies();
					break;
			}
			base.CurrentItemPropertyChanged(sender, e);
		}

		private VacationEditVM _vacations;
		public VacationEditVM Vacations
		{
			// Created once with the shared dbctx, passing the false argument as it stands.
			get { return _vacations ?? (_vacations=new VacationEditVM(this.CurrentItem, dbctx, false)); }
		}

		/// <summary>
		/// Checks run in a fixed order, and the first failure shows a message and returns false.
		/// The order is: deleted duties with authentications, base validation, null names set to
		/// empty, login and password, external numbers held by others, personal number, required
		/// group, emails, and then per-set rules for external numbers.
		/// </summary>
		protected override bool Validate()
		{
			// Deleted duties are taken from the change tracker, so removals made through
			// DeletePersonDuty are checked against stored authentications here, before saving.
			var deletedduties = dbctx.ChangeTracker.Entries<personduty>().Where(e => e.State==EntityState.Deleted).Select(e=>e.Entity.persondutyid).ToList();

			if(dbctx.authentications.Any(a => a.persondutyid.HasValue && deletedduties.Contains(a.persondutyid.Value)))
			{
				MessageBox.Show(Properties.Labels.NelzeSmazatUvazek_MaPruchody);
				return false;
			}

			if(!base.Validate()) return false;

			if(CurrentItem.firstname==null) CurrentItem.firstname=string.Empty;
			if(CurrentItem.lastname==null) CurrentItem.lastname=string.Empty;

			if(LoginToSystem)
			{
				if(string.IsNullOrEmpty(CurrentItem.nick))
				{
					MessageBox.Show(Properties.Labels.ZadejteLogin);
					return false;
				}
				if(dbctx.persons.Any(p => p.nick == CurrentItem.nick && p.personid != CurrentItem.personid))
				{
					MessageBox.Show(Properties.Labels.TentoLoginSePouziva);
					return false;
				}
				// Both boxes being captured means the user typed passwords: they must match, and
				// the password is then set through SetPassword.
				if(passwordBox1 != null && passwordBox2 != null)
				{//pokud je zmena (neni to teda pouhe nacteni puvodniho hesla)
					if(passwordBox1.Password != passwordBox2.Password)
					{
						MessageBox.Show(Properties.Labels.HeslaRuzna);
						return false;
					}
					CurrentItem.SetPassword(passwordBox1.Password);
				}
				else if(passwordBox1 == null && passwordBox2 == null)
				{
					//muze se stat, ze login je povolen ale pole pro zad. pwd jeste neni kliknuto, v tomto kroku se nenacita puvodni heslo v EF
					if((dbctx.Entry(CurrentItem).State == EntityState.Added))
					{
						// Neither box was touched: a new person must get a password, while an
						// existing person keeps the stored one.
						MessageBox.Show(Properties.Labels.NezadanoHeslo);
						return false;
					}
					else if(dbctx.Entry(CurrentItem).State != EntityState.Modified && dbctx.Entry(CurrentItem).State != EntityState.Unchanged)
						throw new InvalidOperationException("State is neither modified nor eunganged");
				}
				else
				{
					// Only one of the two boxes was touched.
					MessageBox.Show(Properties.Labels.NezadanaObeHesla);
					return false;
				}
			}
			else
			{
				// With login off, the nick, password hash and salt are cleared.
				CurrentItem.nick="";
				CurrentItem.passwordhash=new byte[0];
				CurrentItem.passwordsalt="";
			}
			if(CurrentItem.persids.Any())
			{
				// Loads all other persons' external numbers and matches set id and number in
				// memory. For example, set 1 number A12 held by someone else fails and names that
				// person.
				var mypersids = CurrentItem.persids.Select(pid => new { pid.persidsetid, pid.persid1 }).ToArray();
				var otherpersons = dbctx.persids.Where(p => p.personid != CurrentItem.personid).AsEnumerable().Where(p =>
					mypersids.Any(mp => mp.persidsetid == p.persidsetid && mp.persid1 == p.persid1)
					).ToList();
				if(otherpersons.Any())
				{
					persid p = otherpersons.First();
					MessageBox.Show(string.Format(Properties.Labels.ExtIDJizPouziva, p.persid1, p.person.firstnamelastname));
					return false;
				}
			}

			if(CurrentItem.personalnr != null)
			{
				// The personal number must not belong to any other person; only the first match is
				// named.
				List<person> otherpersons = dbctx.persons.Where(p => p.personalnr == CurrentItem.personalnr && p.personid != CurrentItem.personid).ToList();
				if(otherpersons.Any())
				{
					MessageBox.Show(string.Format(Properties.Labels.OsCislo0JizPouziva1, CurrentItem.personalnr, otherpersons.First().firstnamelastname));
					return false;
				}
			}

			// A team with requiresgroup makes the person group mandatory.
			if(CurrentItem.team?.requiresgroup == true)
				if(CurrentItem.persongroup == null)
				{
					MessageBox.Show(string.Format(Properties.Labels.Pole0JePovinne, Application.Current.FindResource("Label_persongroup")));
					return false;
				}

			// Reports the first mail that fails ValidateEmailAdress; a null mail is shown with the
			// not-entered label.
			personmail invalidmail = CurrentItem.personmails.FirstOrDefault(pm => !personmail.ValidateEmailAdress(pm.mail));
			if(invalidmail != null)
			{
				MessageBox.Show(string.Format(Properties.Labels.Email0ProUpozorneniNeplatny, invalidmail.mail ?? Properties.Labels.Nezadano));
				return false;
			}

			if(CurrentItem.persids.GroupBy(pid => pid.persidset).Any(pg => pg.Count(pid => pid.ismain) > 1))
			{
				MessageBox.Show("V jednom systému číslování osob smí být definováno jen jedno hlavní číslo!");
				return false;
			}
			if(CurrentItem.persids.GroupBy(pid => new { pid.persidset, pid.persid1 }).Any(pg => pg.Count() > 1))
			{
				MessageBox.Show("V jednom systému číslování osob smí být definováno každé číslo jen jednou!");
				return false;
			}

			if(CurrentItem.persids.GroupBy(pid => pid.persidset).Any(pg => !pg.Any(pid => pid.ismain)))
			{
				MessageBox.Show(Properties.Labels.VarovaniNeniHlavniIKdyzJsouVedlejsi);
				return false;
			}
			return true;
		}
		#region save
		protected override bool Save()
		{
			// After a successful save, clears the change flags and KeysAdded, then reloads each
			// key's assignment history and raises AssignedOn so the view shows current assignment
			// data.
			if(base.Save())
			{
				PersonRoles.ItemChangedFlag=false;
				Vacations.ItemChangedFlag=false;
				PersonDuties.ItemChangedFlag=false;
				KeysAdded=false;
				foreach(var pk in CurrentItem.personkeys)
				{
					dbctx.Entry(pk).Collection(pke => pke.personkeyassignmenthistories).Load();
					pk.RaisePropertyChanged("AssignedOn");
				}
				return true;
			}
			else return false;
		}

		protected override bool InternalSave()
		{
			// Entity Framework validation errors are gathered from all entities and shown one per
			// line; this runs before the save that skips validation.
			var valerrors = dbctx.GetValidationErrors();
			if(valerrors.Any())
			{
				MessageBox.Show(string.Join(Environment.NewLine, valerrors.SelectMany(e => e.ValidationErrors).Select(ve => ve.ErrorMessage)));
				return false;
			}
			// Notification persons are written through PersonSettingsSetter before the save call.
			// A false result from that save means an overlapping vacation, and a message is shown.
			var s = new CSBeHereEFModel.PersonSettingsSetter(dbctx, this.CurrentItem.personid, "NotificationPersons");
			s.SetPersons(NotificationPersons.Select(cp => (int?)cp.personid).ToArray());
			if(dbctx.SaveChangesWithoutValidationAndWithVacationOverlapCheck()) return true;
			else MessageBox.Show(Properties.Labels.NelzeUlozitDovolenouPrekryv, Csbehere.Properties.Labels.ChybaUkladaniDovolenych);
			return false;
		}
        #endregion

		private void updateAuthenticationsView()
		{
			// Reads this person's authentications where deletedwtc is null, filtered by the
			// interval, newest first. The upper bound passed is one day after IntervalTo, so an
			// end of March 31 is passed as April 1 at midnight.
			_authentications = dbctx.authentications.Where(a => a.personid == CurrentItem.personid && a.deletedwtc == null)
			                        .AuthenticationsFilterElletra(IntervalFrom, IntervalTo + TimeSpan.FromDays(1))
			                        .OrderByDescending(i => i.requesttime).ToList();
			this.RaisePropertyChanged("Authentications");
		}
	}
}
