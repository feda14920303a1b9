/*
 * Base view model for a detail document that shows one keyed item, offering a refresh button that
 * rebuilds the view model and swaps it into its document.
 */
using Lantavex.Base;
using Lantavex.UI.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Lantavex.UI.Desktop
{
    public abstract class DetailVMBase<T> : IItemShower<T>, IHasContextButtons
        where T : IComparableByKey<T>
    {
        protected abstract T GetItemForShow(T a);

        public T CurrentItem { get; }

        protected DetailVMBase(T item)
        {
            // Runs the derived override before the derived constructor body, so GetItemForShow
            // must not rely on fields set there.
            CurrentItem = GetItemForShow(item);
        }

        bool IItemShower<T>.Contains(T item) => CurrentItem.KeyEquals(item);

        private void RefreshMyself()
        {
            // Needs a public constructor on the runtime type that takes one T argument, or this
            // throws.
            var o = Activator.CreateInstance(GetType(), CurrentItem);
            DocumentManager.ReplaceDocumentContent(this, o);
        }

        public virtual IEnumerable<ButtonData> ContextButtons =>
            new ButtonData[] { new ButtonData() { Command = new RelayCommand(RefreshMyself), Label = "Aktualizovat", Drawing = (Drawing)Application.Current.FindResource("DG_Refresh"), KeyGesture=new KeyGesture(Key.F5)
                } };


    }
}
