/*
 * Lists every registered module by caption for access editing. Rows cannot be inserted or deleted,
 * and each one is edited through ModuleAccessVM. ModuleName identifies a module by its Name alone.
 */
using Csbehere.CommonControls;
using CSBeHereEFModel;
using Lantavex.Base;
using Lantavex.Entity;
using Lantavex.UI.Desktop;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Collections.ObjectModel;

namespace Csbehere.Modules.ModuleAccesses
{
    class ModuleName : VMBase, IKeyEquatable<ModuleName>, IComparableByKey<ModuleName>
    {
        public string Name { get; set; }
        public string Caption { get; set; }

        /// <summary>
        /// Two ModuleName rows are equal when their Name matches; Caption is ignored.
        /// </summary>
        public bool KeyEquals(ModuleName other) => Name == other.Name;
        public Expression<System.Func<ModuleName, bool>> GetKeyComparer() => other => Name == other.Name;
    }

    class ModuleAccessesVM : TableVMBase<ModuleName, ModuleAccessV, ModuleAccessVM>
    {
        public ModuleAccessesVM(DataGrid maingrid) : base(maingrid)
        {
        }

        /// <summary>
        /// Each entry of Modules.Items becomes a row whose Name is the dictionary key, and the rows
        /// are sorted by caption.
        /// </summary>
        protected override void FillItems() => Items = new ObservableCollection<ModuleName>(
            Modules.Items.OrderBy(m => m.Value.Caption).Select(m => new ModuleName() { Name = m.Key, Caption = m.Value.Caption }));

        protected override string GenericTitle => "Moduly";

        /// <summary>
        /// The list mirrors Modules.Items, so adding and deleting are turned off and the delete
        /// warning always answers no.
        /// </summary>
        internal override bool CanInsert => false;
        internal override bool CanDelete => false;
        protected override bool DeleteWarning() => false;
    }
}
