/*
 * Backs the editor for a single role. Its properties lazily build checkable lists of people,
 * teams, groups, activities, controllers, modules, areas, devices, terminal buttons and other
 * roles, each matched against the role's own collections by id. Change handlers keep each row's
 * Checked flag in step with its access type or access level, and they drop the RoleAllPeople cache
 * when membership changes. Save checks that consistency, syncs the role-to-role links, clears
 * schedule fields that don't fit the chosen access type, and then calls the base save. CurrentItem
 * must be set before any list property is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Resources;
using Lantavex.Base;
using Lantavex.UI.Generic;
using CSBeHereEFModel;
using Csbehere.Properties;
using MilaLio.Utils;
using Csbehere.commoncs;
using CSBeHereEFPlus;
using System.Windows.Controls;
using System.Data.Entity;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Csbehere.Modules.Roles
{

    /// <summary>
    /// Works on CurrentItem (the role being edited), dbctx and RaisePropertyChanged, all inherited
    /// from ItemVMBase; every cached list below belongs to one loaded CurrentItem.
    /// </summary>
    public class RoleVM : ItemVMBase<role>
    {

        public RoleVM()
        {
            // Listens to its own notifications so that whenever CurrentItem is replaced, edits to
            // the new role's rolenoarea mark AreasChanged; a further handler is added each time
            // CurrentItem is raised.
            PropertyChanged += (s, e) =>
            {
                // A role without a rolenoarea gets no handler here; the NoAreaAccess setter
                // subscribes when it creates one later.
                if (e.PropertyName == "CurrentItem" && CurrentItem != null && CurrentItem.rolenoarea != null)
                    CurrentItem.rolenoarea.PropertyChanged += (s2, e2) => AreasChanged = true;
            };
        }

        #region relay commandy k datagridu

        private RelayCommand<RoleAndCheckedRW> _writeChangedCommand;

        /// <summary>
        /// Bound to the write/authentication/vacation checkboxes of a RoleRoles2 row: ticking any
        /// of the three also ticks the row's command relation, so a higher right implies command
        /// over that role.
        /// </summary>
        public RelayCommand<RoleAndCheckedRW> WriteChangedCommand
        {
            get {
                return (_writeChangedCommand != null) ? _writeChangedCommand : (_writeChangedCommand = new RelayCommand<RoleAndCheckedRW>(rw =>
                    {
                        // Example: ticking VacationEditing on the row for role B sets rw.Checked,
                        // so Save also stores the roleroleCommand link to B.
                        if (rw.Write.Checked || rw.AuthenticationEditing.Checked || rw.VacationEditing.Checked)
                            rw.Checked = true;
                    }
                ));
            }
        }

        private RelayCommand<RoleAndCheckedRW> _readChangedCommand;

        /// <summary>
        /// Counterpart of WriteChangedCommand: unticking the command relation clears the other
        /// three, so no write, authentication or vacation right is left without command.
        /// </summary>
        public RelayCommand<RoleAndCheckedRW> ReadChangedCommand
        {
            get {
                return (_readChangedCommand != null) ? _readChangedCommand : (_readChangedCommand = new RelayCommand<RoleAndCheckedRW>(rw =>
                    {
                        // Runs only when the command box ends up unticked; ticking it leaves the
                        // other three as they were.
                        if (!rw.Checked)
                        {
                            rw.Write.Checked = false;
                            rw.AuthenticationEditing.Checked = false;
                            rw.VacationEditing.Checked = false;
                        }
                    }
                ));
            }
        }

        private RelayCommand<rolemoduleaccess> _modifysubitems;
        /// <summary>
        /// Row command of the module grid; it passes the row's rolemoduleaccess to
        /// DoModifySubItems, which opens the sub-item dialog.
        /// </summary>
        public RelayCommand<rolemoduleaccess> ModifySubItems
        {
            get
            {
                return (_modifysubitems != null) ? _modifysubitems : (_modifysubitems = new RelayCommand<rolemoduleaccess>(rma =>
                    {
                        DoModifySubItems(rma);
                    }
                ));
            }
        }

        #endregion

        #region members

        ItemsAndChecked<rolerole> _roleRoles2;
        /// <summary>
        /// Built once per view model with one row per role in dbctx.roles, the edited role
        /// included. Each row holds four relation slots (command, write, authentication editing,
        /// vacation editing), all using CurrentItem.roleroles as InnerSet.
        /// </summary>
        public ItemsAndChecked<rolerole> RoleRoles2
        {
            get
            {
                if (_roleRoles2 == null) {
                    List<ItemAndChecked<rolerole>> ret = new List<ItemAndChecked<rolerole>>();

                    foreach (var r in dbctx.roles)
                    {
                        // Looks up an existing link of each relation type to role r;
                        // FirstOrDefault takes the first match if duplicates exist.
                        var rrr = CurrentItem.roleroles.FirstOrDefault(i => i.relatedroleid == r.roleid && i.relationtype == RelationType.roleroleCommand);
                        var rrw = CurrentItem.roleroles.FirstOrDefault(i => i.relatedroleid == r.roleid && i.relationtype == RelationType.roleroleWrite);
                        var rra = CurrentItem.roleroles.FirstOrDefault(i => i.relatedroleid == r.roleid && i.relationtype == RelationType.roleroleAuthenticationsEditing);
                        var rrv = CurrentItem.roleroles.FirstOrDefault(i => i.relatedroleid == r.roleid && i.relationtype == RelationType.roleroleVacationEditing);

                        // Missing links get a fresh rolerole that is not added to roleroles here;
                        // Save adds it only when its box is ticked. Example: a role with only
                        // command and write links to B gets a row whose AuthenticationEditing and
                        // VacationEditing hold new, unattached objects.
                        ret.Add(new RoleAndCheckedRW
                        {
                            Item = rrr ?? new rolerole { masterroleid = CurrentItem.roleid, relatedroleid = r.roleid, relatedrole = r, relationtype = RelationType.roleroleCommand },
                            InnerSet = CurrentItem.roleroles,
                            Write = new ItemAndChecked<rolerole> {
                                Item = rrw ?? new rolerole { masterroleid = CurrentItem.roleid, relatedroleid = r.roleid, relatedrole = r, relationtype = RelationType.roleroleWrite },
                                InnerSet = CurrentItem.roleroles },
                            AuthenticationEditing = new ItemAndChecked<rolerole> {
                                Item = rra ?? new rolerole { masterroleid = CurrentItem.roleid, relatedroleid = r.roleid, relatedrole = r, relationtype = RelationType.roleroleAuthenticationsEditing },
                                InnerSet = CurrentItem.roleroles },
                            VacationEditing = new ItemAndChecked<rolerole> {
                                Item = rrv ?? new rolerole { masterroleid = CurrentItem.roleid, relatedroleid = r.roleid, relatedrole = r, relationtype = RelationType.roleroleVacationEditing },
                                InnerSet = CurrentItem.roleroles }
                        }
                    );
                    }
                    _roleRoles2 = new ItemsAndChecked<rolerole>(ret);
                }
                return _roleRoles2;
            }

        }



        ItemsAndChecked<person> _rolepeople;
        /// <summary>
        /// Lists all persons with their team eager-loaded, so the grid can show the team without
        /// further queries.
        /// </summary>
        public ItemsAndChecked<person> RolePeople
        {
            get
            {
                if (_rolepeople == null) {
                    var ret = new List<ItemAndChecked<person>>();

                    foreach (var p in dbctx.persons.Include(p => p.team).ToList())
                    {
                        var iac = new ItemAndChecked<person>
                        {
                            Item = p,
                            InnerSet = CurrentItem.persons
                        };

                        // Ticking or unticking a person fires "Checked" on the wrapper, which
                        // drops the RoleAllPeople cache so the summary is rebuilt.
                        iac.PropertyChanged += roleAllPeopleChanged;

                        ret.Add(iac);
                    }

                    _rolepeople = new ItemsAndChecked<person>(ret);

                }
                return _rolepeople;
            }
        }

        /// <summary>
        /// Builds a comma-separated explanation of why a person has this role. Example: everybody
        /// true and teamrole true with team name T gives the Kazdy_MalePismeno label, ", ", the
        /// Label_team resource, a space and T. The nullable flags count only when exactly true;
        /// null is treated like false.
        /// </summary>
        string allPeopleDescription(person_allroles person_Allroles)
        {
            var ret = new StringBuilder();
            // The comma is added only when something is already in the builder, so the first
            // reason never starts with a separator.
            if (person_Allroles.everybody)
                ret.Append(Labels.Kazdy_MalePismeno);
            if (person_Allroles.personrole == true)
            {
                if (ret.Length != 0) ret.Append(", ");
                ret.Append("explicitní");
            }
            if (person_Allroles.teamrole == true)
            {
                if (ret.Length != 0) ret.Append(", ");
                ret.Append(string.Format("{0} ", Application.Current.FindResource("Label_team")));
                ret.Append(person_Allroles?.team?.name);
            }
            if (person_Allroles.persongrouprole == true)
            {
                if (ret.Length != 0) ret.Append(", ");
                ret.Append(string.Format("{0} ", Application.Current.FindResource("Label_persongroup")));
                ret.Append(person_Allroles?.persongroup?.name);
            }
            return ret.ToString();
        }

        IDictionary<person, string> _roleAllPeople;

        /// <summary>
        /// Maps each person to their description, based on person_allroles rows for this role. It
        /// is rebuilt only after roleAllPeopleChanged sets the field to null.
        /// </summary>
        public IDictionary<person, string> RoleAllPeople
        {
            get {
                if (_roleAllPeople == null)
                {
                    // ToDictionary throws if two rows carry the same person object, so the query
                    // must give at most one row per person for this role.
                    _roleAllPeople = dbctx.person_allroles.Where(pa => pa.roleid == CurrentItem.roleid).ToDictionary(
                        pa => pa.person,
                        pa => allPeopleDescription(pa)
                    );
                }
                return _roleAllPeople;
            }
        }

        ItemsAndChecked<team> _roleteams;
        /// <summary>
        /// Lists all teams with weekschedule eager-loaded; ticking a team also invalidates
        /// RoleAllPeople through roleAllPeopleChanged.
        /// </summary>
        public ItemsAndChecked<team> RoleTeams
        {
            get {
                if (_roleteams == null) {
                    var ret = new List<ItemAndChecked<team>>();
                    foreach (var t in dbctx.teams.Include(t => t.weekschedule).ToList())
                    {
                        var iac = new ItemAndChecked<team>
                        {
                            Item = t,
                            InnerSet = CurrentItem.teams
                        };

                        iac.PropertyChanged += roleAllPeopleChanged;

                        ret.Add(iac);
                    }

                    _roleteams = new ItemsAndChecked<team>(ret);

                }
                return _roleteams;
            }
        }

        ItemsAndChecked<persongroup> _rolegroups;
        /// <summary>
        /// Lists all person groups against CurrentItem.persongroups; ticking one invalidates
        /// RoleAllPeople in the same way as for people and teams.
        /// </summary>
        public ItemsAndChecked<persongroup> RoleGroups
        {
            get {
                if (_rolegroups == null) {
                    var ret = new List<ItemAndChecked<persongroup>>();
                    foreach (var pg in dbctx.persongroups.ToList())
                    {
                        var rpg = new ItemAndChecked<persongroup>
                        {
                            Item = pg,
                            InnerSet = CurrentItem.persongroups
                        };
                        rpg.PropertyChanged += roleAllPeopleChanged;
                        ret.Add(rpg);
                    }
                    _rolegroups = new ItemsAndChecked<persongroup>(ret);
                }
                return _rolegroups;
            }
        }

        ItemsAndChecked<activity> _roleactivities;
        /// <summary>
        /// Offers only activities with passpresence set, in normalordering order. These rows have
        /// no change handler, so ticking them leaves RoleAllPeople untouched.
        /// </summary>
        public ItemsAndChecked<activity> RoleActivities
        {
            get {
                if (_roleactivities == null) {
                    _roleactivities = new ItemsAndChecked<activity>(
                        dbctx.activities.Where(a => a.passpresence).OrderBy(a => a.normalordering).ToList().Select(a => new ItemAndChecked<activity> {
                            Item = a,
                            InnerSet = CurrentItem.activities
                        }).ToList()
                    );
                }
                return _roleactivities;
            }
        }

        ItemsAndChecked<rolecontroller> _rolecontrollers;
        /// <summary>
        /// One row per controller; an existing rolecontroller for that controllerid is reused.
        /// Otherwise a new one is made with canOpenDoor true, so a freshly ticked controller grants
        /// door opening by default.
        /// </summary>
        public ItemsAndChecked<rolecontroller> RoleControllers
        {
            get {
                if (_rolecontrollers == null) {
                    _rolecontrollers = new ItemsAndChecked<rolecontroller>(
                        dbctx.controllers.ToList().Select(c =>
                        {
                            var iac = new ItemAndChecked<rolecontroller>();
                            iac.Item = CurrentItem.rolecontrollers.FirstOrDefault(rc => rc.controllerid == c.controllerid)
                                ?? new rolecontroller { controller = c, role = CurrentItem, canOpenDoor = true };
                            iac.InnerSet = CurrentItem.rolecontrollers;
                            return iac;
                        }
                    ).ToList());
                }
                return _rolecontrollers;
            }
        }

        ItemsAndChecked<rolemoduleaccess> _rolemodules;
        /// <summary>
        /// One row per registered module, sorted by caption; Modules.Items is used as a keyed
        /// collection where m.Key is the module name that rolemoduleaccess.modulename stores.
        /// </summary>
        public ItemsAndChecked<rolemoduleaccess> RoleModules
        {
            get
            {
                if (_rolemodules == null) {
                    // SingleOrDefault throws if the role holds two accesses with the same
                    // modulename. A missing access gets a new object with SubItemNoAccess.
                    // HasSubItems is false when ModuleSubItems is null or empty, because a null
                    // count compared with 0 is false. Such modules offer only the SubItemNoAccess
                    // option.
                    _rolemodules = new ItemsAndChecked<rolemoduleaccess>(
                        Modules.Items.OrderBy(p => Modules.Items[p.Key].Caption).Select(m => new CaptionAndChecked()
                        {
                            Item = CurrentItem.rolemoduleaccesses.SingleOrDefault(rma => rma.modulename == m.Key ) ?? new rolemoduleaccess { modulename = m.Key, subitemaccesstype = SubItemAccessType.SubItemNoAccess },
                            InnerSet = CurrentItem.rolemoduleaccesses,
                            Caption = m.Value.Caption,
                            AccessLevels = Modules.AccessLevelNamesForView(m.Value.view),
                            HasSubItems = m.Value.ModuleSubItems?.Count > 0,
                            SubItemAccessTypes = m.Value.ModuleSubItems?.Count > 0 ? EnumNames.SubItemAccessTypeNames : EnumNames.SubItemAccessTypeNames.Where(p => p.Key == SubItemAccessType.SubItemNoAccess)
                        }
                    ));
                    // Detaching before attaching keeps one handler per access object:
                    // DoModifySubItems clears _rolemodules and the list is rebuilt around the same
                    // rolemoduleaccess instances.
                    foreach (var ra in _rolemodules)
                    {
                        ra.Item.PropertyChanged -= RoleModulesAccessLevelChanged;
                        ra.Item.PropertyChanged += RoleModulesAccessLevelChanged;
                    }
                }
                return _rolemodules;
            }
        }

        /// <summary>
        /// Keeps a module row's Checked equal to accesslevel &gt; 0, the same rule Save enforces.
        /// Example: setting accesslevel from 2 to 0 unticks the row.
        /// </summary>
        private void RoleModulesAccessLevelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "accesslevel") {
                // Finds the row by module name; Single throws unless exactly one row matches,
                // which holds because the list has one row per module key.
                var module = _rolemodules.Single(rm => rm.Item.modulename == ((rolemoduleaccess)sender).modulename);
                module.Checked = module.Item.accesslevel > 0;
            }
        }


        ItemsAndChecked<rolearea> _roleareas;
        /// <summary>
        /// One row per area: the role's existing rolearea for that areaid if present, otherwise a
        /// new rolearea bound to the area and CurrentItem.roleid. CurrentItem.roleareas is passed
        /// as the collection the rows edit.
        /// </summary>
        public ItemsAndChecked<rolearea> RoleAreas
        {
            get {
                if (_roleareas == null) {
                    _roleareas = new ItemsAndChecked<rolearea>(
                        dbctx.areas.ToList().Select(a =>
                        {
                            // SingleOrDefault throws if the role has two rolearea rows for the
                            // same area.
                            return CurrentItem.roleareas.SingleOrDefault(ra => ra.areaid == a.areaid) ?? new rolearea { area = a, areaid = a.areaid, roleid = CurrentItem.roleid };
                        }),
                        CurrentItem.roleareas
                    );

                    // As with modules, detaching first keeps each rolearea from collecting
                    // duplicate handlers when the list is rebuilt around the same objects.
                    foreach (var ra in _roleareas)
                    {
                        ra.Item.PropertyChanged -= RoleAreaAccessTypeChanged;
                        ra.Item.PropertyChanged += RoleAreaAccessTypeChanged;
                    }
                }
                return _roleareas;
            }
        }

        /// <summary>
        /// Keeps an area row ticked exactly when its accesstype is not AreaNoAccess, and refreshes
        /// HasAreas.
        /// </summary>
        private void RoleAreaAccessTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "accesstype") {
                var roleArea = _roleareas.Single(ra => ra.Item.areaid == ((rolearea)sender).areaid);
                roleArea.Checked = roleArea.Item.accesstype != AreaAccessType.AreaNoAccess;
                RaisePropertyChanged("HasAreas");
            }
            // This line runs for every property change of a rolearea, not only accesstype, so
            // editing a schedule or reference date also sets AreasChanged.
            AreasChanged = true;
        }

        ItemsAndChecked<roledevice> _roledevices;
        /// <summary>
        /// Same pattern as RoleAreas for authentication devices, listed by device name; unmatched
        /// devices get a new roledevice for this role.
        /// </summary>
        public ItemsAndChecked<roledevice> RoleDevices
        {
            get {
                if (_roledevices == null) {
                    _roledevices = new ItemsAndChecked<roledevice>(
                        dbctx.authentdevices.OrderBy(ad => ad.name).ToList().Select(a =>
                        {
                            return CurrentItem.roledevices.SingleOrDefault(rd => rd.authentdeviceid == a.authentdeviceid) ?? new roledevice { authentdevice = a, authentdeviceid = a.authentdeviceid, roleid = CurrentItem.roleid };
                        }),
                        CurrentItem.roledevices
                    );

                    // Detaching before attaching keeps one access-type handler per roledevice
                    // across rebuilds.
                    foreach (var rd in _roledevices)
                    {
                        rd.Item.PropertyChanged -= RoleDeviceAccessTypeChanged;
                        rd.Item.PropertyChanged += RoleDeviceAccessTypeChanged;
                    }
                }
                return _roledevices;
            }
        }

        /// <summary>
        /// Keeps a device row ticked exactly when its accesstype is not DeviceNoAccess; unlike
        /// areas, it does not touch AreasChanged.
        /// </summary>
        private void RoleDeviceAccessTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "accesstype") {
                var device = _roledevices.Single(rd => rd.Item.authentdeviceid == ((roledevice)sender).authentdeviceid);
                device.Checked = device.Item.accesstype != DeviceAccessType.DeviceNoAccess;
            }
        }

        ObservableCollection<RoleAreaRoleChecked> _rolearearoles;
        /// <summary>
        /// Builds, per area row, a checkable list of every role against that rolearea's roles
        /// collection. Reading it loads RoleAreas first. It queries dbctx.roles once per area.
        /// </summary>
        public ObservableCollection<RoleAreaRoleChecked> RoleAreaRoles
        {
            get
            {
                if (_rolearearoles == null) {
                    _rolearearoles = new ObservableCollection<RoleAreaRoleChecked>();
                    foreach (var ra in RoleAreas)
                    {
                        var _r = new List<ItemAndChecked<role>>();
                        foreach (var r in dbctx.roles)
                        {
                            _r.Add(new ItemAndChecked<role> {
                                Item = r,
                                InnerSet = ra.Item.roles
                            });
                        }
                        _rolearearoles.Add(new RoleAreaRoleChecked(_r, ra.Item));
                    }
                }
                return _rolearearoles;
            }
        }

        ItemAndChecked<rolearea> _selectedRoleArea;
        /// <summary>
        /// Selecting an area row switches RoleRoles to that area's role list. The lookup runs
        /// before both notifications so the bindings read the new list; null clears it.
        /// </summary>
        public ItemAndChecked<rolearea> SelectedRoleArea
        {
            get
            {
                return _selectedRoleArea;
            }
            set
            {
                // Matches on roleid and areaid; every RoleAreas row carries CurrentItem.roleid, so
                // areaid is what tells the rows apart.
                if (value == null)
                    _roleRoles = null;
                else
                    _roleRoles = RoleAreaRoles.FirstOrDefault(rar => rar.RoleArea.roleid ==  value.Item.roleid && rar.RoleArea.areaid == value.Item.areaid);

                _selectedRoleArea = value;
                RaisePropertyChanged("SelectedRoleArea");
                RaisePropertyChanged("RoleRoles");
            }
        }

        public ItemsAndChecked<role> _roleRoles;
        /// <summary>
        /// Has no setter and is changed only through SelectedRoleArea; it is null until an area is
        /// selected.
        /// </summary>
        public ItemsAndChecked<role> RoleRoles
        {
            get
            {
                return _roleRoles;
            }
        }

        IEnumerable<weekschedule> _weekschedules;
        /// <summary>
        /// Loaded once per view model, ordered by name; schedules added elsewhere appear only in a
        /// new view model.
        /// </summary>
        public IEnumerable<weekschedule> WeekSchedules
        {
            get
            {
                return _weekschedules ?? (_weekschedules = dbctx.weekschedules.OrderBy(ws => ws.name).ToList());
            }
        }

        IEnumerable<advancedschedule> _advancedschedules;
        public IEnumerable<advancedschedule> AdvancedSchedules
        {
            get
            {
                // Cached the same way as WeekSchedules, ordered by name.
                return _advancedschedules ?? (_advancedschedules = dbctx.advancedschedules.OrderBy(advs => advs.name).ToList());
            }
        }

        ObservableCollection<rolearea> _masterroleof;
        /// <summary>
        /// Copies CurrentItem.roleareas1 into a new ObservableCollection on first read, so later
        /// changes to roleareas1 are not reflected.
        /// </summary>
        public ObservableCollection<rolearea> MasterRoleOf
        {
            get {
                return _masterroleof ?? (_masterroleof = new ObservableCollection<rolearea>( CurrentItem.roleareas1 ));
            }
        }

        private bool _areaschanged;
        /// <summary>
        /// Notifies only on a real change, so repeated true assignments from the area handlers
        /// raise one notification.
        /// </summary>
        public bool AreasChanged
        {
            get { return _areaschanged; }
            set {
                if (value != _areaschanged) {
                    _areaschanged = value;
                    RaisePropertyChanged("AreasChanged");
                }
            }
        }

        /// <summary>
        /// Reading this builds RoleRoles2 if needed. It looks only at the command ticks, which
        /// WriteChangedCommand sets whenever any of the other three rights is ticked.
        /// </summary>
        public bool RoleRoles2HasChecked
        {
            get
            {
                return RoleRoles2.Any(rr => rr.Checked);
            }
        }

        #endregion

        #region Method overrides

        /// <summary>
        /// při přidávání nové role dáme jako defaultní AccessControlType role ReadOnly - kvuli
        /// nějaké vazbě v kódu někde 
        /// </summary>
        protected override role CreateNewItem()
        {
            // The base creates the role; only the access control type is overridden afterwards.
            var ret = base.CreateNewItem();
            ret.accesscontroltype = AccessControlLevel.ReadOnly;
            return ret;
        }

        /// <summary>
        /// Forwards role property changes to roleAllPeopleChanged, so toggling the role's everybody
        /// flag also rebuilds RoleAllPeople.
        /// </summary>
        protected override void CurrentItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.CurrentItemPropertyChanged(sender, e);
            roleAllPeopleChanged(sender, e);
        }

        /// <summary>
        /// metoda pro načtení role se vším potřebným pro další práci
        /// </summary>
        protected override role TryGetItemForEdit(role a)
        {
            // Reloads the role by id with roleareas, rolemoduleaccesses, roledevices and
            // roleterminalbuttons, plus their week and advanced schedules. It returns null if no
            // role has that id. Other collections used above, such as roleroles, persons or teams,
            // are not in the Include list.
            return dbctx.roles.Include(r => r.roleareas.Select(ra => ra.weekschedule)).Include(r => r.roleareas.Select(ra => ra.advancedschedule)).Include(r => r.rolemoduleaccesses)
            .Include(r => r.roledevices.Select(rz => rz.weekschedule)).Include(r => r.roledevices.Select(rz => rz.advancedschedule))
            .Include(r => r.roleterminalbuttons.Select(rz => rz.weekschedule)).Include(r => r.roleterminalbuttons.Select(rz => rz.advancedschedule))
                .SingleOrDefault(r => r.roleid == a.roleid);
        }

        /// <summary>
        /// Concatenates the singular label with the role name; a null name yields just the label.
        /// </summary>
        public override string TabTitle
        {
            get
            {
                return Labels.Role_Singular_Dvojtecka + CurrentItem.name;
            }
        }

        /// <summary>
        /// Runs the base checks first. It then scans areas, devices and terminal buttons in that
        /// order and stops at the first row with a schedule access type but no schedule. Its
        /// message names that area, device or button.
        /// </summary>
        protected override bool Validate()
        {
            if (!base.Validate())
                return false;

            // It reads the backing fields directly, so RoleAreas, RoleDevices and
            // RoleTerminalButtons must have been built before Validate runs.
            var area = _roleareas.FirstOrDefault(ra => ra.Item.accesstype == AreaAccessType.AreaWeekSchedule && ra.Item.weekscheduleid == null);
            if (area != null) {
                MessageBox.Show(string.Format(Labels.ZadejteTydenniRozvrhMista, area.Item.area.name));
                return false;
            }

            // An advanced schedule needs both the schedule id and a reference date; missing either
            // one fails the check.
            area = _roleareas.FirstOrDefault(ra => ra.Item.accesstype == AreaAccessType.AreaAdvSchedule && (ra.Item.advancedscheduleid == null || ra.Item.advancedschedulerefdate == null));
            if (area != null) {
                MessageBox.Show(string.Format(Labels.ZadejtePokrocilyRozvrhMista, area.Item.area.name));
                return false;
            }

            // The device rules mirror the area rules: a week schedule needs weekscheduleid, and an
            // advanced schedule needs advancedscheduleid and advancedschedulerefdate.
            var device = _roledevices.FirstOrDefault(ra => ra.Item.accesstype == DeviceAccessType.DeviceWeekSchedule && ra.Item.weekscheduleid == null);
            if (device != null) {
                MessageBox.Show(string.Format(Labels.ZadejteTydenniRozvrhZarizeni, device.Item.authentdevice.name));
                return false;
            }

            device = _roledevices.FirstOrDefault(ra => ra.Item.accesstype == DeviceAccessType.DeviceAdvSchedule && (ra.Item.advancedscheduleid == null || ra.Item.advancedschedulerefdate == null));
            if (device != null) {
                MessageBox.Show(string.Format(Labels.ZadejtePokrocilyRozvrhZarizeni, device.Item.authentdevice.name));
                return false;
            }

            // The terminal button rules mirror them too; the message uses the linked button's
            // caption.
            var button = _roleterminalbuttons.FirstOrDefault(ra => ra.Item.accesstype == TerminalButtonAccessType.ButtonWeekSchedule && ra.Item.weekscheduleid == null);
            if (button != null) {
                MessageBox.Show(string.Format(Labels.ZadejteTydenniRozvrhTlacitko, button.Item.terminal_buttons.caption));
                return false;
            }

            button = _roleterminalbuttons.FirstOrDefault(ra => ra.Item.accesstype == TerminalButtonAccessType.ButtonAdvSchedule && (ra.Item.advancedscheduleid == null || ra.Item.advancedschedulerefdate == null));
            if (button != null) {
                MessageBox.Show(string.Format(Labels.ZadejtePokrocilyRozvrhTlacitka, button.Item.terminal_buttons.caption));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Before saving, it removes tracked role_keepvacationintervals entities that are Modified
        /// and no longer linked to any role. After a successful base save, it clears the change
        /// flags and drops the area, device and button caches.
        /// </summary>
        protected override bool Save()
        {
            // Each row's tick must match its access type or level; a mismatch throws
            // InvalidOperationException instead of returning false. The handlers above exist to
            // keep these pairs equal.
            RoleAreas.ForEach(ra =>
            {
                if (ra.Checked != (ra.Item.accesstype != AreaAccessType.AreaNoAccess))
                    throw new InvalidOperationException("Role either has access to area but access type is NoAccess or vice versa");
            }
            );
            // For modules the rule is numeric: ticked exactly when accesslevel > 0.
            RoleModules.ForEach(ra =>
            {
                if (ra.Checked != ra.Item.accesslevel > 0)
                    throw new InvalidOperationException("Role either has access to module and no access level or vice versa");
            }
            );
            RoleDevices.ForEach(rd =>
            {
                if (rd.Checked != (rd.Item.accesstype != DeviceAccessType.DeviceNoAccess))
                    throw new InvalidOperationException("Role either has access to device but device access type is NoAccess or vice versa");
            }
            );
            RoleTerminalButtons.ForEach(rd =>
            {
                if (rd.Checked != (rd.Item.accesstype != TerminalButtonAccessType.ButtonNoAccess))
                    throw new InvalidOperationException("Role either has access to terminal button but terminal button access type is NoAccess or vice versa");
            }
            );
            // Turns the four ticks of each RoleRoles2 row into membership of
            // CurrentItem.roleroles. A ticked item is added if absent; an unticked one is removed
            // if present. Example: unticking Write for role B removes that rolerole, and a new
            // link built in RoleRoles2 is added only once ticked.
            foreach(RoleAndCheckedRW rr in RoleRoles2) {
                if (rr.Checked) {
                    // The Contains checks make the sync idempotent, so saving twice neither
                    // duplicates a link nor fails removing one that is already gone.
                    if (!CurrentItem.roleroles.Contains(rr.Item))
                        CurrentItem.roleroles.Add(rr.Item);
                }
                else {
                    if (CurrentItem.roleroles.Contains(rr.Item))
                        CurrentItem.roleroles.Remove(rr.Item);
                }

                if (rr.Write.Checked) {
                    if (!CurrentItem.roleroles.Contains(rr.Write.Item))
                        CurrentItem.roleroles.Add(rr.Write.Item);
                }
                else {
                    if (CurrentItem.roleroles.Contains(rr.Write.Item))
                        CurrentItem.roleroles.Remove(rr.Write.Item);
                }

                if (rr.AuthenticationEditing.Checked) {
                    if (!CurrentItem.roleroles.Contains(rr.AuthenticationEditing.Item))
                        CurrentItem.roleroles.Add(rr.AuthenticationEditing.Item);
                }
                else {
                    if (CurrentItem.roleroles.Contains(rr.AuthenticationEditing.Item))
                        CurrentItem.roleroles.Remove(rr.AuthenticationEditing.Item);
                }

                if (rr.VacationEditing.Checked) {
                    if (!CurrentItem.roleroles.Contains(rr.VacationEditing.Item))
                        CurrentItem.roleroles.Add(rr.VacationEditing.Item);
                }
                else {
                    if (CurrentItem.roleroles.Contains(rr.VacationEditing.Item))
                        CurrentItem.roleroles.Remove(rr.VacationEditing.Item);
                }
                // Clears the row's flag set by SubPropertyChanged; the list-level flag is cleared
                // only after a successful save.
                rr.ChangedFlag = false;
            }
            // Clears schedule references that the chosen access type does not use. Example: an
            // area switched from week schedule to advanced schedule loses weekscheduleid but keeps
            // its advanced schedule and reference date.
            _roleareas.Where(ra => ra.Item.accesstype != AreaAccessType.AreaWeekSchedule).ForEach(ra => ra.Item.weekscheduleid = null);
            _roleareas.Where(ra => ra.Item.accesstype != AreaAccessType.AreaAdvSchedule).ForEach(ra => {
                ra.Item.advancedscheduleid = null;
                ra.Item.advancedschedulerefdate = null;
            });
            // The same cleanup for the no-area access, which exists only while NoAreaAccess is not
            // NoAccess.
            if (CurrentItem.rolenoarea != null) {
                if (CurrentItem.rolenoarea.accesstype != NoAreaAccessType.NoAreaWeekSchedule)
                    CurrentItem.rolenoarea.weekscheduleid = null;
                if (CurrentItem.rolenoarea.accesstype != NoAreaAccessType.NoAreaAdvSchedule) {
                    CurrentItem.rolenoarea.advancedscheduleid = null;
                    CurrentItem.rolenoarea.advancedschedulerefdate = null;
                }
            }
            // Device and terminal button rows get the same cleanup as areas.
            _roledevices.Where(ra => ra.Item.accesstype != DeviceAccessType.DeviceWeekSchedule).ForEach(rd => rd.Item.weekscheduleid = null);
            _roledevices.Where(ra => ra.Item.accesstype != DeviceAccessType.DeviceAdvSchedule).ForEach(rd => {
                rd.Item.advancedscheduleid = null;
                rd.Item.advancedschedulerefdate = null;
            });
            _roleterminalbuttons.Where(ra => ra.Item.accesstype != TerminalButtonAccessType.ButtonWeekSchedule).ForEach(rd => rd.Item.weekscheduleid = null);
            _roleterminalbuttons.Where(ra => ra.Item.accesstype != TerminalButtonAccessType.ButtonAdvSchedule).ForEach(rd => {
                rd.Item.advancedscheduleid = null;
                rd.Item.advancedschedulerefdate = null;
            });
            // upravené intervaly, které už nepatří žádné roli, se odstraní
            dbctx.role_keepvacationintervals.RemoveRange(dbctx.ChangeTracker.Entries<role_keepvacationintervals>().Where(kvi => kvi.State == EntityState.Modified && kvi.Entity.role == null).Select(kvi => kvi.Entity).ToList());

            // On failure it returns false without resetting any flags; the roleroles sync and
            // schedule cleanup done above stay on the entities.
            if (base.Save()) {
                // Each list's ItemChangedFlag is reset after the save; reading any list that was
                // never built creates it here.
                RoleRoles2.ItemChangedFlag = false;
                RolePeople.ItemChangedFlag = false;
                RoleTeams.ItemChangedFlag = false;
                RoleGroups.ItemChangedFlag = false;
                RoleActivities.ItemChangedFlag = false;
                RoleModules.ItemChangedFlag = false;
                RoleAreas.ItemChangedFlag = false;
                RoleDevices.ItemChangedFlag = false;
                RoleTerminalButtons.ItemChangedFlag = false;
                AreasChanged = false;
                // Dropping these caches makes the next read rebuild them from the saved role, so
                // new placeholder rows get fresh handlers.
                _roleareas = null;
                RaisePropertyChanged("RoleAreas");
                _roledevices = null;
                RaisePropertyChanged("RoleDevices");
                _roleterminalbuttons = null;
                RaisePropertyChanged("RoleTerminalButtons");
                return true;
            }
            return false;

        }

        #endregion

        #region Události instanční

        /// <summary>
        /// Reacts to "Checked" from the people, team and group rows and to "everybody" from the
        /// role itself. It drops the cached dictionary and notifies, so the getter queries again.
        /// </summary>
        private void roleAllPeopleChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Checked" || e.PropertyName == "everybody") {
                _roleAllPeople = null;
                RaisePropertyChanged("RoleAllPeople");
            }
        }

        /// <summary>
        /// Opens the sub-item access dialog for one module. On confirmation it replaces the
        /// module's rolecontrolaccesses with the dialog result and rebuilds RoleModules.
        /// </summary>
        private void DoModifySubItems(rolemoduleaccess rma)
        {
            var dialog = new ModifyRoleControlAccess(rma);
            // ShowDialog().Value reads the nullable result, so the dialog must return true or
            // false here.
            if (dialog.ShowDialog().Value) {
                rma.rolecontrolaccesses = (ICollection<rolecontrolaccess>)dialog.Result;
                // The rebuild reuses the same rolemoduleaccess objects, which is why the
                // RoleModules getter detaches its handler before attaching it.
                _rolemodules = null;
                RaisePropertyChanged("RoleModules");
            }
        }

        #endregion

        #region Události statické



        #endregion

        #region Event handlery



        #endregion

        // třídy partikulárních přístupů

        /// <summary>
        ///     pro správu přístupu do oblastí
        /// </summary>
        public class RoleAreaRoleChecked : ItemsAndChecked<role>
        {
            /// <summary>
            /// The rolearea whose roles collection the rows edit; SelectedRoleArea matches on its
            /// roleid and areaid.
            /// </summary>
            public rolearea RoleArea { get; set; }

            /// <summary>
            /// Passes the prepared rows straight to the base list; this class only adds the
            /// RoleArea reference.
            /// </summary>
            public RoleAreaRoleChecked(ICollection<ItemAndChecked<role>> OutterSet, rolearea rolearea) : base(OutterSet)
            {
                RoleArea = rolearea;
            }
        }

        /// <summary>
        ///     pro správu přístupu do modulů
        /// </summary>
        public class CaptionAndChecked : ItemAndChecked<rolemoduleaccess>
        {
            /// <summary>
            /// Extra display data for a module row, filled in the RoleModules getter.
            /// </summary>
            public string Caption { get; set; }
            /// <summary>
            /// Keyed by access level value; Save treats any level above 0 as access.
            /// </summary>
            public Dictionary<short, string> AccessLevels { get; set; }
            public bool HasSubItems { get; set; }
            /// <summary>
            /// Holds the full set of sub-item access options, or only SubItemNoAccess when the
            /// module has no sub-items.
            /// </summary>
            public IEnumerable<KeyValuePair<SubItemAccessType, string>> SubItemAccessTypes { get; set; }
        }

        /// <summary>
        ///     pro správu vztahů k jiné roli: velení, zápis, editace autentizací a editace dovolených
        /// </summary>
        public class RoleAndCheckedRW : ItemAndChecked<rolerole>
        {
            /// <summary>
            /// Write, AuthenticationEditing and VacationEditing setters share one pattern: detach
            /// SubPropertyChanged from the old wrapper, attach it to the new one, then notify. A
            /// change inside any slot therefore marks this row changed.
            /// </summary>
            private ItemAndChecked<rolerole> _write;
            public ItemAndChecked<rolerole> Write
            {
                get { return _write; }
                set
                {
                    // When the current value is null, the block runs even if the new value is also
                    // null, and it still raises the notification.
                    if (_write == null || !_write.Equals(value)) {
                        INotifyPropertyChanged notifier = _write;
                        if (notifier != null)
                            notifier.PropertyChanged -= SubPropertyChanged;
                        _write = value;
                        notifier = _write;
                        if (notifier != null)
                            notifier.PropertyChanged += SubPropertyChanged;
                        RaisePropertyChanged("Write");
                    }
                }
            }
            private ItemAndChecked<rolerole> _authenticationEditing;
            public ItemAndChecked<rolerole> AuthenticationEditing
            {
                get { return _authenticationEditing; }
                set
                {
                    if (_authenticationEditing == null || !_authenticationEditing.Equals(value)) {
                        INotifyPropertyChanged notifier = _authenticationEditing;
                        if (notifier != null)
                            notifier.PropertyChanged -= SubPropertyChanged;
                        _authenticationEditing = value;
                        notifier = _authenticationEditing;
                        if (notifier != null)
                            notifier.PropertyChanged += SubPropertyChanged;
                        RaisePropertyChanged("AuthenticationEditing");
                    }
                }
            }
            /// <summary>
            /// A private auto-property serves as backing store here; the setter below behaves like
            /// the two above.
            /// </summary>
            private ItemAndChecked<rolerole> _vacationEditing { get; set; }
            public ItemAndChecked<rolerole> VacationEditing
            {
                get { return _vacationEditing; }
                set
                {
                    if (_vacationEditing == null || !_vacationEditing.Equals(value)) {
                        INotifyPropertyChanged notifier = _vacationEditing;
                        if (notifier != null)
                            notifier.PropertyChanged -= SubPropertyChanged;
                        _vacationEditing = value;
                        notifier = _vacationEditing;
                        if (notifier != null)
                            notifier.PropertyChanged += SubPropertyChanged;
                        RaisePropertyChanged("VacationEditing");
                    }
                }
            }

            /// <summary>
            /// Any property change on a sub-wrapper sets this row's ChangedFlag; Save sets it back
            /// to false after syncing the row.
            /// </summary>
            private void SubPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                ChangedFlag = true;
            }
        }

        /// <summary>
        /// při přidání řádku do datagridu vytvoří nový interval s dnešním datem
        /// </summary>
        public void NewKeepVacationInterval(object sender, System.Windows.Controls.AddingNewItemEventArgs e)
        {
            // The new interval starts and ends today, so the user only needs to widen it.
            e.NewItem = new role_keepvacationintervals
            {
                keepvacationsfrom = DateTime.Today,
                keepvacationsto = DateTime.Today
            };
        }

        /// <summary>
        /// Converts CurrentItem.rolenoarea.accesstype to Checked property. When setting accesstype creates rolenoarea object if it was not created so far
        /// </summary>
        public NoAreaAccessType NoAreaAccess
        {
            // The getter reports NoAccess when the role has no rolenoarea object.
            get {
                return CurrentItem.rolenoarea?.accesstype ?? NoAreaAccessType.NoAccess;
            }
            set {
                // Choosing NoAccess removes the rolenoarea object, so any schedule data it held
                // goes with it.
                if (value == NoAreaAccessType.NoAccess)
                    CurrentItem.rolenoarea = null;
                else {
                    if (CurrentItem.rolenoarea == null)
                        CurrentItem.rolenoarea = new rolenoarea();
                    CurrentItem.rolenoarea.accesstype = value;
                    // A further AreasChanged handler is attached on every non-NoAccess assignment,
                    // including to an object that already existed.
                    CurrentItem.rolenoarea.PropertyChanged += (s, e) => AreasChanged = true;
                }
                // Every assignment sets AreasChanged and refreshes HasAreas, even when the value
                // is unchanged.
                AreasChanged = true;
                RaisePropertyChanged("HasAreas");
            }
        }

        ItemsAndChecked<roleterminalbutton> _roleterminalbuttons;
        /// <summary>
        /// vrací popis přístupových práv na terminálová tlačítka - načte je, neexistují-li 
        /// </summary>
        public ItemsAndChecked<roleterminalbutton> RoleTerminalButtons
        {
            get {
                // One row per terminal button: the role's existing roleterminalbutton with that
                // terminalbuttonid, or a new one for this role. SingleOrDefault throws if the role
                // has two rows for the same button.
                if (_roleterminalbuttons == null) {
                    _roleterminalbuttons = new ItemsAndChecked<roleterminalbutton>(
                        dbctx.terminal_buttons.ToList().Select(tb =>
                        {
                            return CurrentItem.roleterminalbuttons.SingleOrDefault(rtb => rtb.terminalbuttonid == tb.terminalbuttonid) ?? new roleterminalbutton { terminal_buttons = tb, terminalbuttonid = tb.terminalbuttonid, roleid = CurrentItem.roleid };
                        }),
                        CurrentItem.roleterminalbuttons
                    );

                    // Detaching before attaching keeps one handler per roleterminalbutton across
                    // rebuilds, as with areas and devices.
                    foreach (var rtb in _roleterminalbuttons)
                    {
                        rtb.Item.PropertyChanged -= RoleTerminalButtonAccessTypeChanged;
                        rtb.Item.PropertyChanged += RoleTerminalButtonAccessTypeChanged;
                    }
                }
                return _roleterminalbuttons;
            }
        }

        /// <summary>
        /// Keeps a button row ticked exactly when its accesstype is not ButtonNoAccess, which is
        /// the pairing Save checks.
        /// </summary>
        private void RoleTerminalButtonAccessTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "accesstype") {
                var rtb = _roleterminalbuttons.Single(btn => btn.Item.terminalbuttonid == ((roleterminalbutton)sender).terminalbuttonid);
                rtb.Checked = rtb.Item.accesstype != TerminalButtonAccessType.ButtonNoAccess;
            }
        }
    }

}
