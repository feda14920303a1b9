/*
 * Provides the editor view and view model for one person group. GroupPeople and GroupRole are
 * checklists that pair all persons (with their team) or all roles (by name) against the group's
 * current members. Each is built on first access from dbctx and CurrentItem and then cached. Save
 * clears both change flags after a successful base save. An extra "Uložit a nový" button is added
 * for new items.
 */
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using CSBeHereEFModel;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.Modules.Persongroups
{
    /// <summary>
    /// Interaction logic for PersonGroupV.xaml
    /// </summary>
    public partial class PersonGroupV
    {
        public PersonGroupV()
        {
            InitializeComponent();
        }

        private void UserControlBase_Loaded(object sender, RoutedEventArgs e) { }
    }

    public class PersonGroupVM : ItemVMBase<persongroup>
    {
        #region Bindable property
        private ItemsAndChecked<person> _groupPeople;
        public ItemsAndChecked<person> GroupPeople
        {
            get
            {
                // Built only once, so CurrentItem must already be set on first access; later
                // changes to CurrentItem do not rebuild the list.
                if (_groupPeople is null)
                {
                    _groupPeople = new ItemsAndChecked<person>(
                        dbctx.persons.Include(p => p.team).ToList(),
                        CurrentItem.persons);
                }
                return _groupPeople;
            }
        }

        private ItemsAndChecked<role> _groupRole;
        public ItemsAndChecked<role> GroupRole
        {
            get
            {
                if (_groupRole is null)
                {
                    _groupRole = new ItemsAndChecked<role>(
                        dbctx.roles.OrderBy(r => r.name).ToList(),
                        CurrentItem.roles);
                }
                return _groupRole;
            }
        }
        #endregion Bindable property

        public override string TabTitle => $"{Application.Current.FindResource("Label_persongroup")}: {CurrentItem.name}";

        /// <summary>
        /// The change flags are reset only when base.Save succeeds, so a failed save keeps the
        /// checklists marked as changed.
        /// </summary>
        protected override bool Save()
        {
            if (base.Save())
            {
                GroupPeople.ItemChangedFlag = false;
                GroupRole.ItemChangedFlag = false;
                return true;
            }
            return false;
        }

        protected override void CreateContextButtons(List<ButtonData> list)
        {
            base.CreateContextButtons(list);
            //uloz a novy
            list.Insert(list.FindIndex(bd => bd.Command == SaveAndCloseCommand) + 1,
                new ButtonData()
                {
                    Command = SaveAddAnotherItem,
                    Key = System.Windows.Input.Key.N,
                    Label = "Uložit a nový",
                    Drawing = (System.Windows.Media.Drawing)Application.Current.FindResource("DG_New"),
                    Modifiers = System.Windows.Input.ModifierKeys.Control,
                    IsVisible = IsNew
                });
        }
    }
}
