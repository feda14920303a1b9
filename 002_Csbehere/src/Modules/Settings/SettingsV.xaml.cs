/*
 * Backs a settings screen where the logged-in person edits their own record: favourite modules,
 * door-controller favourites and two application settings. SettingsV creates SettingsVM and starts
 * editing App.LoggedPerson. PersonFavourites lists the modules the person has access rows for and
 * tracks the checked ones in FavouriteModules. A handler copies every add or remove on that
 * collection into the person's personmodulefavourites entities. Save persists the entity first and
 * only then stores the application settings, clears the favourites change flag and broadcasts a
 * refresh message.
 */
using Csbehere.Messages;
using Csbehere.Utils;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Csbehere.Properties;
using static Csbehere.Utils.DesktopUtils;
using CSBeHereEFModel;

namespace Csbehere.Modules.Settings
{
    /// <summary>
    /// Fixed base-constructor arguments let the attribute be applied to SettingsV without
    /// parameters.
    /// </summary>
    internal class SettingsModuleInfo : ModuleInfoAttribute
    {
        public SettingsModuleInfo()
            : base("Favourites", TreePositions.BazovaData.Ostatni, Properties.Labels.UzivatelskaNastaveni, AccessLevelNames.Simple, null) { }
    }
    [SettingsModuleInfo]
    public partial class SettingsV
    {
        public SettingsV()
        {
            InitializeComponent();
            var vm = new SettingsVM();
            vm.InitEdit(App.LoggedPerson,editable: true);
            DataContext = vm;
        }
    }
    internal class SettingsVM : ItemVMBase<CSBeHereEFModel.person>
    {
        public class ModuleNameAndCaption
        {
            public string modulename { get; set; }
            public string modulecaption { get; set; }
        }
        private RelayCommand<ItemAndChecked<personmodulefavourite>> _toggleCommand;
        public RelayCommand<ItemAndChecked<personmodulefavourite>> ToggleCommand
        {
            get
            {
                // Created once on first read; a null parameter is ignored, otherwise the item's
                // Checked flag is flipped.
                if (_toggleCommand == null) _toggleCommand = new RelayCommand<ItemAndChecked<personmodulefavourite>>(m => { if (m != null) m.Checked = !m.Checked; });
                return _toggleCommand;
            }
        }

        /// <summary>
        /// Holds the checked modules. Each ItemAndChecked in PersonFavourites is given this
        /// collection, and the handler below treats adds and removes on it as checking and
        /// unchecking.
        /// </summary>
        private ObservableCollection<ModuleNameAndCaption> FavouriteModules;
        private ItemsAndChecked<ModuleNameAndCaption> _personFavourites;
        public ItemsAndChecked<ModuleNameAndCaption> PersonFavourites
        {
            get 
            { 
                if(_personFavourites==null)
                {
                    // AsEnumerable ends the database query so the Modules.Items lookup runs in
                    // memory; a module missing from Modules.Items shows its modulename as caption.
                    var allmodules = dbctx
                        .person_module_accesses
                        .Where(ma => ma.personid == CurrentItem.personid)
                        .AsEnumerable()
                        .Select(pma => new ModuleNameAndCaption() { modulename = pma.modulename, modulecaption = Modules.Items.TryGetValue(pma.modulename, out var module) ? module.Caption : pma.modulename })
                        .ToList();
                    // Throws if the person has two access rows with the same modulename.
                    var allmodulesdict = allmodules.ToDictionary(m => m.modulename);
                    // Stored favourites whose module the person no longer has access to are left
                    // out, and the objects placed here are the same instances as in allmodules.
                    FavouriteModules = new ObservableCollection<ModuleNameAndCaption>(CurrentItem.personmodulefavourites.Where(pmf => allmodulesdict.ContainsKey(pmf.modulename)).Select(pmf => allmodulesdict[pmf.modulename]));
                    // Removals are handled before additions, so a replace first drops the old
                    // favourite row and then adds the new one.
                    FavouriteModules.CollectionChanged += (s,e)=>
                    {
                        if (e.OldItems != null)
                        {
                            foreach (var mnac in e.OldItems.Cast<ModuleNameAndCaption>()) //odebráno z FavouriteModules
                            {
                                // Single throws if there is no matching favourite entity, or more
                                // than one.
                                CurrentItem.personmodulefavourites.Remove(CurrentItem.personmodulefavourites.Single(pmf => pmf.modulename == mnac.modulename));
                            }
                        }
                        if (e.NewItems != null)
                        {
                            foreach (var mnac in e.NewItems.Cast<ModuleNameAndCaption>()) //přidáno do FavouriteModules
                            {
                                // The new favourite is linked both through the person navigation
                                // property and the personid key.
                                CurrentItem.personmodulefavourites.Add(new personmodulefavourite() { modulename = mnac.modulename, person = CurrentItem, personid = CurrentItem.personid });
                            }
                        }
                    };
                    // Modules are ordered by caption; e.g. captions "Zóny", "Akce" list as "Akce",
                    // "Zóny".
                    _personFavourites = new ItemsAndChecked<ModuleNameAndCaption>(allmodules.OrderBy(m => m.modulecaption).Select(m => new ItemAndChecked<ModuleNameAndCaption>(m, FavouriteModules)));
                }
                return _personFavourites;
            }
        }
        private ItemsAndChecked<CSBeHereEFModel.personcontrollerfavourite> _rolecontrollers;
        public ItemsAndChecked<CSBeHereEFModel.personcontrollerfavourite> RoleControllers
        {
            get
            {
                if (_rolecontrollers == null)
                {
                    // Collects controllers from every role of the person where the role may open
                    // the door, removing duplicates across roles. An existing favourite is reused;
                    // otherwise an unsaved one with openTime 2000 is offered. InnerSet is the
                    // person's favourite collection.
                    _rolecontrollers = new ItemsAndChecked<personcontrollerfavourite>(
                        CurrentItem.person_allroles.SelectMany(par => par.role.rolecontrollers.Where(rc=>rc.canOpenDoor))
                        .Select(rc=>rc.controller).Distinct().ToList()
                        .Select(c => new ItemAndChecked<personcontrollerfavourite>()
                        {
                            Item = CurrentItem.personcontrollerfavourites.SingleOrDefault(pcf => pcf.controllerid == c.controllerid)
                              ?? new personcontrollerfavourite()
                              {
                                  controller=c,
                                  person=CurrentItem,
                                  openTime=2000
                              },
                              InnerSet= CurrentItem.personcontrollerfavourites
                        }).ToList()); ;
                }
                    return _rolecontrollers;
            }
        }
        //... ostatní vlastnosti jsou v Settings
        private bool _closeWindow = Properties.Settings.Default.CloseNoMinimize;
        /// <summary>
        /// Raises change notification only when the value actually differs, unlike
        /// KeyBinaryDisplayMode, which always raises.
        /// </summary>
        public bool CloseWindow { get => _closeWindow; set { if (_closeWindow != value) { _closeWindow = value; RaisePropertyChanged(nameof(CloseWindow)); } } }
        private KeyBinaryDisplayType _keyBinaryDisplayMode = Properties.Settings.Default.KeybinaryDisplayMode;
        public KeyBinaryDisplayType KeyBinaryDisplayMode { get => _keyBinaryDisplayMode; set { _keyBinaryDisplayMode = value; RaisePropertyChanged(nameof(KeyBinaryDisplayMode)); } }
        public override string TabTitle => "Uživatelská nastavení";
        protected override bool Save()
        {
            // If the base save fails, application settings are not written and no message is sent.
            if (base.Save())
            {
                Properties.Settings.Default.CloseNoMinimize = CloseWindow;
                Properties.Settings.Default.KeybinaryDisplayMode = KeyBinaryDisplayMode;
                Properties.Settings.Default.Save();
                // Clears the pending-change flag so the saved favourites no longer count as
                // modified.
                PersonFavourites.ItemChangedFlag = false;
                Messenger<RefreshCurrentPersonFavourites>.Send(new RefreshCurrentPersonFavourites());
                return true;
            }
            return false;
        }
    }
}
