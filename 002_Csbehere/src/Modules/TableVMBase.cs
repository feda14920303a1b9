/*
 * Generic base for table view models whose rows open in an edit view. It fixes the row, edit view
 * and edit view model types and supplies the two hooks that create a row view model and open its
 * document.
 */
using CSBeHereEFModel;
using Lantavex.Entity;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using System;
using System.Windows.Controls;
using CSBeHereEFPlus;

namespace Csbehere.Modules
{
    public abstract class TableVMBase<ItemClass, ItemEditViewClass, ItemEditViewModelClass>
        : TableVMBaseAnc_Comparable<ItemClass>
        where ItemClass : class, IKeyEquatable<ItemClass>, new()
        where ItemEditViewClass : Lantavex.UI.Desktop.UserControlBase, new()
        where ItemEditViewModelClass : IItemVM<ItemClass>, new()
    {

        protected TableVMBase()
            : base()
        {
        }

        [Obsolete("use parameterless constructor and MainGridStyleNew")]
        protected TableVMBase(DataGrid maingrid)
            : base(maingrid) { }


        protected override IItemVM<ItemClass> CreateVM()
        {
            // The new() constraint on ItemEditViewModelClass lets the base get a fresh editor view
            // model without knowing its concrete type.
            return new ItemEditViewModelClass();
        }


        protected override void FindOrCreateView(
            Func<IItemVM<ItemClass>, bool> finder,
            Action<IItemVM<ItemClass>> foundinitializer,
            Func<IItemVM<ItemClass>> notfoundcreator)
        {
            // Forwards the three delegates unchanged to DocumentManager, with ItemEditViewClass as
            // the view type.
            DocumentManager.FindOrCreateDocument_EDC<ItemEditViewClass, IItemVM<ItemClass>>(finder, foundinitializer, notfoundcreator);
        }


    }
}
