using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CSBeHereEFModel;
using Lantavex.Entity;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;

namespace Csbehere.Modules
{
    /// <summary>
    /// The editor of one item that a table opens: on an existing item or on a new one.
    /// </summary>
    public interface IItemVM<T>
    {
        T CurrentItem { get; }

        void InitEdit(T item, bool editable);

        void InitInsert();

        bool Contains(T item);
    }

    public class CanDeleteResult
    {
        public CanDeleteResult(bool canDelete) => CanDelete = canDelete;

        public bool CanDelete { get; }
    }

    /// <summary>
    /// A module's table of items: new (Ctrl+N), detail (F2 or double click), refresh (F5), delete (Ctrl+Delete).
    /// Access level 1 of the module allows inserting, editing and deleting; otherwise the details open read only.
    /// A saved detail refreshes the table.
    /// </summary>
    public abstract class TableVMBaseAnc<T> : UserModuleVM, IHasContextButtons, IModuleWithAccessControl
        where T : class, IKeyEquatable<T>
    {
        protected TableVMBaseAnc()
        {
            RefreshData();
        }

        /// <summary>
        /// The grid shows Items, hands its selection over and opens the detail on a double click.
        /// </summary>
        protected TableVMBaseAnc(DataGrid maingrid)
        {
            maingrid.IsReadOnly = true;
            maingrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(Items)));
            SelectedItems = maingrid.SelectedItems;
            maingrid.MouseDoubleClick += (_, __) =>
            {
                if (EditItem.CanExecute(null))
                    EditItem.Execute(null);
            };
            RefreshData();
        }

        protected abstract void FillItems();

        protected abstract string GenericTitle { get; }

        protected abstract object FindOrCreateDetail(T item, bool editable);

        protected abstract object CreateDetailForAppend();

        protected abstract void CloseDetails(T item);

        protected abstract bool DeleteCheck(IEnumerable<T> items);

        private ObservableCollection<T> _items;
        public ObservableCollection<T> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public IList SelectedItems { get; set; } = new List<T>();

        public IEnumerable<T> SelectedItemsTyped => SelectedItems.Cast<T>();

        public IEnumerable<short> AccessLevels { get; set; } = new short[0];

        internal virtual bool CanInsert => AccessLevels.Contains((short)1);

        internal virtual bool CanDelete => SelectedItems.Count > 0 && AccessLevels.Contains((short)1);

        private ICommand _editItem;
        public ICommand EditItem => _editItem ??= new RelayCommand(
            () => WatchSave(FindOrCreateDetail(SelectedItemsTyped.First(), AccessLevels.Contains((short)1))),
            () => SelectedItems.Count == 1);

        public void OpenDetailForAppend() => WatchSave(CreateDetailForAppend());

        private void WatchSave(object detail)
        {
            if (detail is INotifyContextSaved saved)
            {
                saved.OnSave -= DetailSaved;
                saved.OnSave += DetailSaved;
            }
        }

        private void DetailSaved(object sender, EventArgs e) => RefreshData();

        public void RefreshData() => FillItems();

        public void RemoveSelectedItems()
        {
            var items = SelectedItemsTyped.ToList();
            if (!items.Any() || !DeleteCheck(items))
                return;
            AppBusyManager.SetBusyState();
            new Deletor(this).RemoveItemsFromStorage(items);
            foreach (var item in items)
                CloseDetails(item);
            RefreshData();
        }

        /// <summary>
        /// Runs inside the deletor's transaction; the default deletes the items by key.
        /// </summary>
        protected virtual void RemoveItemsFromDB(CsbehereDbContext ctx, List<T> items) => new Deletor(this).RemoveByKey(ctx, items);

        private class Deletor : CsBeHereOverviewStandardDeletor<T>
        {
            readonly TableVMBaseAnc<T> vm;

            public Deletor(TableVMBaseAnc<T> vm) => this.vm = vm;

            protected override void RemoveItemsFromDB(CsbehereDbContext ctx, List<T> items) => vm.RemoveItemsFromDB(ctx, items);

            public void RemoveByKey(CsbehereDbContext ctx, List<T> items) => base.RemoveItemsFromDB(ctx, items);
        }

        private List<ButtonData> _contextButtons;
        public IEnumerable<ButtonData> ContextButtons
        {
            get
            {
                if (_contextButtons == null)
                {
                    _contextButtons = new List<ButtonData>();
                    CreateContextButtons(_contextButtons);
                }
                return _contextButtons;
            }
        }

        protected virtual void CreateContextButtons(List<ButtonData> list)
        {
            list.AddRange(new[]
            {
                new ButtonData
                {
                    Command = new RelayCommand(OpenDetailForAppend, () => CanInsert),
                    Label = "Nový",
                    Drawing = (Drawing)Application.Current.FindResource("DG_New"),
                    Key = Key.N,
                    Modifiers = ModifierKeys.Control
                },
                new ButtonData
                {
                    Command = EditItem,
                    Label = "Detail",
                    Drawing = (Drawing)Application.Current.FindResource("DG_Edit"),
                    Key = Key.F2
                },
                new ButtonData
                {
                    Action = RefreshData,
                    Label = "Aktualizovat",
                    Drawing = (Drawing)Application.Current.FindResource("DG_Refresh"),
                    Key = Key.F5
                },
                new ButtonData
                {
                    Command = new RelayCommand(RemoveSelectedItems, () => CanDelete),
                    Label = "Smazat",
                    Drawing = (Drawing)Application.Current.FindResource("DG_Delete"),
                    Key = Key.Delete,
                    Modifiers = ModifierKeys.Control
                }
            });
        }
    }

    /// <summary>
    /// A table whose details are IItemVM editors, opened by FindOrCreateView.
    /// </summary>
    public abstract class TableVMBaseAnc_Comparable<T> : TableVMBaseAnc<T>
        where T : class, IKeyEquatable<T>
    {
        protected TableVMBaseAnc_Comparable() { }

        [Obsolete("use parameterless constructor and MainGridStyleNew")]
        protected TableVMBaseAnc_Comparable(DataGrid maingrid) : base(maingrid) { }

        protected abstract IItemVM<T> CreateVM();

        protected abstract void FindOrCreateView(Func<IItemVM<T>, bool> finder, Action<IItemVM<T>> foundinitializer, Func<IItemVM<T>> notfoundcreator);

        protected virtual bool DeleteWarning()
            => MessageBox.Show($"Opravdu odstranit vybrané položky ({SelectedItems.Count})?", GenericTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

        protected override bool DeleteCheck(IEnumerable<T> items) => DeleteWarning();

        protected override object FindOrCreateDetail(T item, bool editable)
        {
            IItemVM<T> detail = null;
            FindOrCreateView(vm => vm.Contains(item), vm => detail = vm, () =>
            {
                detail = CreateVM();
                detail.InitEdit(item, editable);
                return detail;
            });
            return detail;
        }

        protected override object CreateDetailForAppend()
        {
            IItemVM<T> detail = null;
            FindOrCreateView(vm => false, null, () =>
            {
                detail = CreateVM();
                detail.InitInsert();
                return detail;
            });
            return detail;
        }

        protected override void CloseDetails(T item) => DocumentManager.CloseDocumentsByVM<IItemVM<T>>(vm => vm.Contains(item));
    }

    /// <summary>
    /// A table whose details are ItemVMBaseNew editors of view V, each with its own context from the factory F.
    /// </summary>
    public abstract class TableVMBaseNew<T, F, V, VM, R> : TableVMBaseAnc<T>
        where T : class, IKeyEquatable<T>
        where F : IEntityFactory<T>, new()
        where V : UserControl, new()
        where VM : ItemVMPreBaseNew<T, F>
        where R : CanDeleteResult
    {
        protected TableVMBaseNew() { }

        protected TableVMBaseNew(DataGrid maingrid) : base(maingrid) { }

        protected abstract R DeleteWarning();

        protected override bool DeleteCheck(IEnumerable<T> items) => DeleteWarning().CanDelete;

        private static bool Shows(ItemVMPreBaseNew<T, F> vm, T item) => !vm.IsNew && vm.CurrentItem.KeyEquals(item);

        protected override object FindOrCreateDetail(T item, bool editable)
            => DocumentManager.FindOrCreateDocument_EDC<V, ItemVMPreBaseNew<T, F>>(vm => Shows(vm, item), null, () =>
            {
                var vm = ItemVMPreBaseNew<T, F>.CreateForEdit(typeof(VM), item);
                vm.Editable = editable;
                return vm;
            });

        protected override object CreateDetailForAppend()
            => DocumentManager.CreateDocument_EDC<V, ItemVMPreBaseNew<T, F>>(() =>
            {
                var vm = ItemVMPreBaseNew<T, F>.CreateForCreate(typeof(VM));
                vm.Editable = true;
                return vm;
            });

        protected override void CloseDetails(T item) => DocumentManager.CloseDocumentsByVM<ItemVMPreBaseNew<T, F>>(vm => Shows(vm, item));
    }
}
