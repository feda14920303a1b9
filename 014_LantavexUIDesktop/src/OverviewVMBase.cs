/*
 * Base view model for an overview list, holding the items, the selection and the context buttons a
 * view binds to. The constructor adds print and refresh buttons. SetupDetail and SetupDelete each
 * insert another button at the front. Subclasses implement StartFillingItems, which the refresh
 * button, saved detail documents and simple editors all call to reload. SelectItem waits for
 * loading and reloads once if the wanted item is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lantavex.Base;
using Lantavex.UI.Generic;
using Lantavex.UI.Desktop;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lantavex.UI.Desktop
{
	public abstract partial class OverviewVMBase<ItemClass>: UserModuleVM, IOverview, IHasContextButtons, IModuleWithAccessControl
	{
		/// <summary>
		/// The setup methods insert at index 0, so the button from the last setup call comes first.
		/// </summary>
		protected readonly List<ButtonData> ContextButtonList;

		protected OverviewVMBase()
		{
			ContextButtonList = new List<ButtonData>
			{
				new ButtonData
				{
					// Printing is enabled only once Items has been assigned; the title is taken
					// from the document that holds this view model.
					Command = new RelayCommand(
						()=> GenericReportV.PrintInteractive(DocumentManager.GetTitleOfDocumentWithVM(this), DataGridColumns, Items),
						()=> Items != null
					),
					Label = DLabels.Tisk,
					Drawing = (Drawing) Application.Current.FindResource("_085_printerDrawingGroup"),
					KeyGesture = new KeyGesture(Key.P, ModifierKeys.Control)
				},				
				new ButtonData
				{
					Action = () => StartFillingItems(),
					Label = DLabels.Aktualizovat,
					Drawing = (Drawing) Application.Current.FindResource("DG_Refresh"),
					KeyGesture = new KeyGesture(Key.F5)
				}


			};
		}

		private IEnumerable<ItemClass> items;

		protected virtual void SetItems(IEnumerable<ItemClass> value)
		{
			// This compares references, so assigning the same collection instance again raises no
			// notification and leaves the filter as it is.
			if (value != items)
			{
				items = value;
				// vypnuti a znovuzapnuti filtru z duvodu aby se aplikoval cely ciselnik
				if (IsAutoFilterEnabled)
				{
					IsAutoFilterEnabled = false;
					IsAutoFilterEnabled = true;
				}
				OnPropertyChanged(nameof(Items));
			}
		}

		public IEnumerable<DataGridColumn> DataGridColumns { get; set; }

		protected abstract void StartFillingItems();

		public IEnumerable<ItemClass> Items
		{
			get { return items; }
			set { SetItems(value); }
		}

		private ItemClass selectedItem;
		public ItemClass SelectedItem
		{
			get { return selectedItem; }
			set { SetProperty(ref selectedItem, value); }
		}

		private System.Collections.IList _selectedItems;

		public System.Collections.IList SelectedItems
		{
			get { return _selectedItems; }
			set { SetProperty(ref _selectedItems, value); }
		}

		public IEnumerable<ItemClass> SelectedItemsTyped
		{
			// Cast throws if the view never set SelectedItems, or if any selected entry is not an
			// ItemClass.
			get { return SelectedItems.Cast<ItemClass>(); }
		}

		public object SelectedItemSetter { get; set; }

		protected OverviewDeletor<ItemClass> deletor;

		protected Action<IEnumerable<ItemClass>> RemoveDocumentsWithDetail;

		/// <summary>
		/// Adds a Detail button and a double-click command that both open a DetailViewClass
		/// document for an item, reusing an open one whose view model Contains it.
		/// </summary>
		protected void SetupDetail<DetailViewClass>(Func<ItemClass, IItemShower<ItemClass>> vmcreator)
		where DetailViewClass : UserControl, new()
		{
			ContextButtonList.Insert(0, new ButtonData
			{
				Action = () => ShowDetail(SelectedItem),
				Label = "Detail",
				Drawing = (Drawing) Application.Current.FindResource("DG_Edit"),
				Key = Key.F2
			});

			ItemDoubleClickCommand = new RelayCommand<ItemClass>((itemtoview) => ShowDetail(itemtoview));

			RemoveDocumentsWithDetail = (itemsToRemove) =>
				{
					foreach (var item in itemsToRemove)
					{
						// Every open detail document whose view model contains a removed item is
						// closed.
						DocumentManager.CloseDocumentsByVM<IItemShower<ItemClass>>(vm => vm.Contains(item));
					}
				};

			void ShowDetail(ItemClass itemtoview)
			{
				if (
					DocumentManager.FindOrCreateDocument_EDC<DetailViewClass, IItemShower<ItemClass>>(vm => vm.Contains(itemtoview), null, () => vmcreator(itemtoview)) is INotifyContextSaved itemshower
				)
				{
					// Refills the overview on each save of the detail; view models not
					// implementing INotifyContextSaved get no refill.
					itemshower.OnSave += (_, __) => StartFillingItems();
				}
			}
		}

		/// <summary>
		/// First the check, then storage removal, closing of detail documents, and finally removal
		/// from the in-memory list. The selection is copied into a list first, so later selection
		/// changes do not alter what is processed.
		/// </summary>
		internal void RemoveSelectedItems()
		{
			var items = SelectedItemsTyped.ToList();
			if (!deletor.DeleteCheck(items))
				return;
			AppBusyManager.SetBusyState();
			deletor.RemoveItemsFromStorage(items);
			RemoveDocumentsWithDetail?.Invoke(items);
			ApplyRemovedItems(items);
		}

		protected virtual void ApplyRemovedItems(IEnumerable<ItemClass> removeditems)
		{
			// The cast requires Items to be an ObservableCollection, as AsyncOverviewVMBase
			// provides; any other sequence makes it throw.
			foreach (var item in removeditems)
			{
				((ObservableCollection<ItemClass>)Items).Remove(item);
			}
		}

		protected void SetupDelete(OverviewDeletor<ItemClass> adeletor)
		{
			deletor = adeletor;

			// Enabled only when the deletor accepts the current selection for the user's
			// AccessLevels.
			var mazaniND = new RelayCommand(
				()=> RemoveSelectedItems(),
				()=> deletor.CanDelete(SelectedItemsTyped, AccessLevels)
			);

			ContextButtonList.Insert(0, new ButtonData
			{
				Command = mazaniND,
				Label = "Smazat",
				Drawing = (Drawing) Application.Current.FindResource("DG_Delete"),
				KeyGesture = new KeyGesture(Key.Delete, ModifierKeys.Control)
			});
		}

		/// <summary>
		/// Creates and add document, this VM itself works as a bridge after saving in some detail view. After save this Overview VM refills itself.
		/// Good for detail views with multiple-entries VMs.
		/// </summary>
		/// <typeparam name="ItemEditViewClass"></typeparam>
		/// <param name="vmcreator"></param>
		protected INotifyContextSaved CreateSimpleEditor<ItemEditViewClass>(Func<INotifyContextSaved> vmcreator)
		where ItemEditViewClass : UserControl, new()
		{
			var newentry = DocumentManager.CreateDocument_EDC<ItemEditViewClass, INotifyContextSaved>(vmcreator);
			// doplnit po ulozeni do prehledu
			newentry.OnSave += (_, __) => StartFillingItems();
			return newentry;
		}

		/// <summary>
		/// Finds the single item matching comparer and passes it to the view through
		/// SelectedItemSetter. On a miss after loading, Items is cleared and reloaded once; a
		/// second miss shows a message box.
		/// </summary>
		protected async Task SelectItem(Func<ItemClass, bool> comparer)
		{
			var result = await GetSelectedItemTask();
			if (!result.Item1)
			{
				Items = null;
				StartFillingItems();
				result = await GetSelectedItemTask();
				if (!result.Item1)
				{
					MessageBox.Show("Požadovaný záznam nenalezen (nevhodný filtr?)");
					return;
				}
			}
			// Setting null first and notifying makes the view react even when the same item is
			// selected again.
			SelectedItemSetter = null;
			OnPropertyChanged(nameof(SelectedItemSetter));
			SelectedItemSetter = result.Item2;
			OnPropertyChanged(nameof(SelectedItemSetter));
			CommandManager.InvalidateRequerySuggested();

			(bool, ItemClass) GetSelectedItem()
			{
				var list = Items.Where(comparer).ToList();
				switch (list.Count)
				{
					case 0: return (false, default);
					case 1: return (true, list.Single());
					// Two or more matches are an error, so comparer must identify one item.
					default: throw new ApplicationException("more than one item found?!");
				}
			}
			async Task<(bool, ItemClass)> GetSelectedItemTask()
			{
				// Polls every 10 ms until a fill assigns Items; AsyncOverviewVMBase does this
				// after its first chunk, before loading ends.
				while (Items == null)
					await Task.Delay(10);
				(bool, ItemClass) result;
				// dokud se nacita neprohledavat
				while ((result = GetSelectedItem()).Item1 == false && ModuleBusyState != UserModuleVM.ModuleBusy.No)
					await Task.Delay(10);
				// Holds a match as soon as one appears, even mid-load, or the final miss once the
				// busy state is No.
				return result;
			}
		}

		#region IOverview

		public IEnumerable<ButtonData> ContextButtons
		{
			get { return ContextButtonList; }
		}

		#endregion

		public ICommand ItemDoubleClickCommand { get; protected set; }

		public IEnumerable<short> AccessLevels { get; set; }

		/// <summary>
		/// The CommunityToolkit generator builds the notifying IsAutoFilterEnabled property from
		/// this field; SetItems toggles it to reapply the filter.
		/// </summary>
		[ObservableProperty]
		bool isAutoFilterEnabled = true;

	}
}
