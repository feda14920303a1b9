/*
 * Keeps the edited item, moves its property-change subscription whenever the item is replaced, and
 * tracks whether saving is allowed and whether the item is still new. InitEdit or InitInsert must
 * run before use, since Contains reads CurrentItem. SaveAddAnotherItem chains a save with swapping
 * this editor for a fresh insert editor of the same concrete type.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CSBeHereEFModel;
using Lantavex.Entity;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;

namespace Csbehere.Modules
{
    /// <summary>
    /// The editor of one item in its own context: InitEdit reads the item again by key, InitInsert makes a new one.
    /// Saving needs Editable. Any change of the item raises TabTitle.
    /// </summary>
    public abstract class ItemVMBase<T> : DBBasedVM_WithNotifications, IItemVM<T>
        where T : class, IKeyEquatable<T>, INotifyPropertyChanged, new()
    {
        private T _currentItem;
        public T CurrentItem
        {
            get => _currentItem;
            set
            {
                DoSetCurrentItem(value);
                RaisePropertyChanged(nameof(CurrentItem));
                RaisePropertyChanged(nameof(TabTitle));
            }
        }

        protected virtual void DoSetCurrentItem(T value)
        {
            // Unsubscribing the old item stops its changes from raising the title of the current
            // one.
            if (_currentItem != null)
                _currentItem.PropertyChanged -= CurrentItemPropertyChanged;
            _currentItem = value;
            // A null item throws here, so the setter takes only real items.
            _currentItem.PropertyChanged += CurrentItemPropertyChanged;
        }

        protected virtual void CurrentItemPropertyChanged(object sender, PropertyChangedEventArgs e) => RaisePropertyChanged(nameof(TabTitle));

        public bool Editable { get; private set; }

        public bool IsNew { get; private set; }

        protected virtual T CreateNewItem()
        {
            var item = new T();
            dbctx.Set<T>().Add(item);
            return item;
        }

        /// <summary>
        /// Finds the item by key in this editor's own context and gives null when none matches.
        /// </summary>
        protected virtual T TryGetItemForEdit(T a) => dbctx.Set<T>().SingleOrDefault(a.GetKeyComparer());

        public void InitEdit(T item, bool editable)
        {
            Editable = editable;
            // An item that can no longer be found by key throws ItemNotFoundException instead of
            // opening an empty editor.
            CurrentItem = TryGetItemForEdit(item) ?? throw new ItemNotFoundException();
        }

        public void InitInsert()
        {
            Editable = true;
            IsNew = true;
            CurrentItem = CreateNewItem();
        }

        /// <summary>
        /// An unsaved new item matches no item; otherwise the match is by key.
        /// </summary>
        public bool Contains(T item) => !IsNew && CurrentItem.KeyEquals(item);

        /// <summary>
        /// A read-only editor cannot save even when it has changes.
        /// </summary>
        protected override bool CanExecuteSave() => base.CanExecuteSave() && Editable;

        protected override bool Save()
        {
            if (!base.Save())
                return false;
            // After the first successful save the item is no longer new, so Contains can match it.
            IsNew = false;
            return true;
        }

        private RelayCommand _saveAddAnotherItem;
        /// <summary>
        /// Saves, then shows a new item in a new editor of the same type in this document's place.
        /// </summary>
        public RelayCommand SaveAddAnotherItem => _saveAddAnotherItem ??= new RelayCommand(() =>
        {
            // The next editor is made only when the save succeeded; on failure this editor stays
            // as it is.
            if (PrepareUIAndSaveChanges())
            {
                // Created from the concrete type, which needs a public parameterless constructor.
                var next = (ItemVMBase<T>)Activator.CreateInstance(GetType());
                next.InitInsert();
                next.CopyOnSave(this);
                DocumentManager.ReplaceDocumentContent(this, next);
                // The context buttons are refreshed for the replaced document content.
                Main.MainWindow.RefreshContextButtons();
            }
        }, () => CanExecuteSave());
    }
}
