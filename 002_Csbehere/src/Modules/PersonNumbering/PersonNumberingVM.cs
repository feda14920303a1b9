/*
 * Item view model for one persidset. Its base receives a getter that, given a database context,
 * returns the item and whether it is new.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Lantavex.UI.Desktop;
using CSBeHereEFModel;
using System;
using System.Windows;

namespace Csbehere.Modules.PersonNumbering
{
    class PersonNumberingVM : ItemVMBaseNew<persidset, SimpleEntityFactory<persidset>>
    {
        public PersonNumberingVM(Func<CsbehereDbContext, (persidset item, bool isnewitem)> itemgetter) : base(itemgetter)
        {
        }

        public override string TabTitle => "";
    }
}
