/*
 * Edits which roles may use one module. ModuleRoles builds a row for each role, once per view
 * model. It reuses that role's stored rolemoduleaccess for the module, or creates a new one with
 * full subitem access. A row's sub-item access is changed through the ModifyRoleControlAccess
 * dialog, and the row's summary text is refreshed afterwards. Save first derives each row's
 * Checked flag from its access level, then calls the base save and clears the change flag only if
 * that succeeded.
 */
using Csbehere.CommonControls;
using Csbehere.Modules.Roles;
using MilaLio.Utils;
using CSBeHereEFModel;
using Lantavex.Entity;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Model = CSBeHereEFModel;

namespace Csbehere.Modules.ModuleAccesses
{
    class ModuleAccessVM : ItemVMBase<ModuleName>
    {
        /// <summary>
        /// One role's access row for the module; ControlModuleAccesses summarises which sub-items
        /// the role has been given.
        /// </summary>
        public class RoleModuleControlAccess : ItemAndChecked<rolemoduleaccess>
        {
            public RoleModuleControlAccess(rolemoduleaccess item, System.Collections.Generic.ICollection<Model.rolemoduleaccess> InnerSet) : base(item, InnerSet)
            {
            }

            /// <summary>
            /// Called after rolecontrolaccesses is replaced, because that change raises no
            /// notification for the computed summary.
            /// </summary>
            public void ControlModuleAccessesChanged()
            {
                RaisePropertyChanged("ControlModuleAccesses");
            }

            public string ControlModuleAccesses
            {
                // Maps each controlname through the module's ModuleSubItems dictionary to its
                // display text, joined with ", ". A controlname missing from the dictionary makes
                // the indexer throw. A module without sub-items yields null, and throws if the row
                // still holds control accesses.
                get
                {
                    var modulename = Item.modulename;
                    var modulecontrolaccesses = Item.rolecontrolaccesses;
                    var dict = Modules.Items[modulename].ModuleSubItems;
                    if (dict != null) return string.Join(", ", modulecontrolaccesses.Select(rca => dict[rca.controlname]));
                    else if (modulecontrolaccesses.Any()) throw new System.InvalidOperationException("No controls expected");
                    else return null;

                }
            }
        }

        ItemsAndChecked<rolemoduleaccess> _moduleRoles;
        public ItemsAndChecked<rolemoduleaccess> ModuleRoles
        {
            get
            {
                // Built on first read and cached for the life of this view model.
                if (_moduleRoles is null)
                {
                    var lmra = new List<ItemAndChecked< rolemoduleaccess>>();
                    foreach(var r in dbctx.roles)
                    {
                        // Queries one role at a time. FirstOrDefault gives null when the role has
                        // no entry for this module, and a new unsaved entry is made instead.
                        var mra = dbctx.rolemoduleaccesses
                            .FirstOrDefault(rm => rm.modulename == CurrentItem.Name && rm.roleid == r.roleid);
                        lmra.Add(new RoleModuleControlAccess(mra ?? new rolemoduleaccess()
                        {
                            role = r,
                            modulename = CurrentItem.Name,
                            roleid = r.roleid,
                            subitemaccesstype = SubItemAccessType.FullAccess
                        }, dbctx.rolemoduleaccesses.Local));
                    }

                    _moduleRoles = new ItemsAndChecked<rolemoduleaccess>(lmra);
                }
                return _moduleRoles;
            }
        }

        public string ModuleSubItems
        {
            get
            {
                var m = Modules.Items[CurrentItem.Name];
                if (m.ModuleSubItems is not null) return string.Join(", ",
                    m.ModuleSubItems.OrderBy(p => p.Value).Select(p => p.Value));
                else return null;
            }
        }

        /// <summary>
        /// A module with no sub-item dictionary gives null &gt; 0, which is false.
        /// </summary>
        public bool ModuleHasSubItems => Modules.Items[CurrentItem.Name].ModuleSubItems?.Count > 0;

        public Dictionary<short, string> AccessLevels 
            => Modules.AccessLevelNamesForView(Modules.Items[CurrentItem.Name].view);

        RelayCommand<RoleModuleControlAccess> _modifysubitems;
        public RelayCommand<RoleModuleControlAccess> ModifySubItems => _modifysubitems ??
            (_modifysubitems = new RelayCommand<RoleModuleControlAccess>(rma => DoModifySubItems(rma)));

        public bool HasSubItems => Modules.Items[CurrentItem.Name].ModuleSubItems?.Count > 0;

        /// <summary>
        /// Nothing is looked up; the selected ModuleName object is edited as it is.
        /// </summary>
        protected override ModuleName TryGetItemForEdit(ModuleName a)
        {
            return a;
        }
        public override string TabTitle
        {
            get { return $"Modul: {Modules.Items[CurrentItem.Name].Caption}"; }
        }
        void DoModifySubItems(RoleModuleControlAccess rma)
        {
            var wm = new ModifyRoleControlAccess(rma.Item);
            // Only an accepted dialog replaces the row's control accesses.
            if (wm.ShowDialog().Value)
            {
                rma.Item.rolecontrolaccesses = wm.Result;
                rma.ControlModuleAccessesChanged();
            }
        }
        protected override bool Save()
        {
            // Checked mirrors accesslevel before base.Save runs: a row at level 0 ends unchecked,
            // and any positive level ends checked.
            ModuleRoles.ForEach(mr => mr.Checked = mr.Item.accesslevel > 0);
            if (base.Save())
            {
                // The change flag is cleared only after a successful save, so a failed save leaves
                // the rows marked as changed.
                ModuleRoles.ItemChangedFlag = false;
                return true;
            }
            else return false;
        }
    }
}
