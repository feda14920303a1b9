/*
 * Shows the person tree in a modal window owned by the main window and returns the ids of the
 * checked people together with the dialog result.
 */
using Csbehere.SpecificControls;
using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

namespace Csbehere.Dialogs
{
    /// <summary>
    /// Lets the user check people in the person tree; the arguments go to the tree's view model.
    /// </summary>
    public partial class SelectPersons : Window
    {
        public SelectPersons()
        {
            InitializeComponent();
        }

        public bool? Execute(Expression<Func<person, bool>> selectablepeoplefilter, bool checkwithdutyonlyifnotsaved, bool checkpresentonlyifnotsaved,
            bool checkallitemsifnotloaded, IEnumerable<GroupingDef> additionalgroupings, out int[] personids)
        {
            // The first four constructor arguments are passed as null; the rest are the caller's
            // arguments unchanged.
            var vm = new PersonGroupByTreeVM(null, null, null, null, selectablepeoplefilter, checkwithdutyonlyifnotsaved, checkpresentonlyifnotsaved, checkallitemsifnotloaded, additionalgroupings);
            tree.ViewModel = vm;
            Owner = Application.Current.MainWindow;
            var result = ShowDialog();
            // The ids are collected whatever the result, so personids holds the checked people
            // even after a cancel; null entries of CheckedPeople are skipped.
            personids = vm.CheckedPeople.Where(p => p != null).Select(p => p.personid).ToArray();
            return result;
        }

        private void OK_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
