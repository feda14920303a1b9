using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Lantavex.Entity;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using Csbehere.Utils;
using Csbehere.Properties;
using CSBeHereEFModel;
using MilaLio;

namespace Csbehere.Modules {
	/// <summary>
	/// Thrown by FindInContext when the key matches no row. RefreshMyself catches it.
	/// </summary>
	class ItemNotFoundException : Exception { }

	public class SimpleEntityFactory<T> : IEntityFactory<T>
		where T:class, IKeyEquatable<T>, new() {

		public virtual T CreateAndRegisterNew(CsbehereDbContext dbctx) {
			// The new entity is added to the context, so it is inserted when that context saves.
			T ret = new T();
			dbctx.Set<T>().Add(ret);
			return ret;
		}
		public virtual T FindInContext(CsbehereDbContext dbctx, T a) {
			var stib = a.GetKeyComparer();
			// SingleOrDefault also throws if the key matches more than one row.
			var ret = dbctx.Set<T>().SingleOrDefault(stib);
			if (ret == null)
				throw new ItemNotFoundException();
			return ret;
		}

		public virtual T CreateAndRegisterDuplicate(CsbehereDbContext dbctx, T a) {
			// T must implement IDuplicatable for this context, or the cast throws
			// InvalidCastException.
			return ((IDuplicatable<CsbehereDbContext,T>)a).Duplicate(dbctx);
		}
	}

	/*
	Rationale: 
	Ma se implementovat 
		- novy prvek ex-nihilo 
		- editace existujiciho prvku 
		- duplikace existujiciho prvku
	V prvnich dvou pripadech je potreba vsechno vsude vymazat a (znovu) vytvorit novou VM view model a dokument a vsechny okna/zalozky, kde jsou odkazy jak na VM, tak na dokument.
	V tretim pripade je mozne jen jednoduse vytvorit neodkazany novy dokument, protoze zadne odkazy muzou delat problemy.
	Proto se nabizi metoda fabricka, kde se na jednom miste implementuje ta jedna operace, ktera je ruzna pro 3 ruzne pripady, ktere se lisi jen ve vytvoreni noveho vestneho kontextu, obohaceni daty
		- a pak pro shodu vse zapouzdrit, od zadani kontextu po ukonceni a cisteni.
	Proto je zde fabricka metoda, s hydra konstruktorem.
	*/
	public abstract class ItemVMPreBaseNew<T,F> : DBBasedVM_WithNotifications
		where F : IEntityFactory<T>, new()
		where T : IKeyEquatable<T> {

		/// <summary>
		/// Each factory hands the VM's constructor a function that takes the VM's own context. It
		/// returns the item and whether it is new: true for create and duplicate, false for edit.
		/// The VM type needs a public constructor taking that function, and exceptions it throws
		/// arrive wrapped in TargetInvocationException.
		/// </summary>
		public static ItemVMPreBaseNew<T, F> CreateForCreate(Type VM) {
			var creationFunction = new Func<CsbehereDbContext, (T, bool)>(dbctx => (new F().CreateAndRegisterNew(dbctx),true));
			var ret = Activator.CreateInstance(VM, new object[] { creationFunction });
			if (ret == null)
				throw new Exception("Cound not create view model " + VM.Name + " for creating!");
			return (ItemVMPreBaseNew<T, F>)ret;
		}
		public static ItemVMPreBaseNew<T, F> CreateForEdit(Type VM, T a) {
			// The item is found again by key in the new VM's own context, so edits never touch an
			// entity tracked by another context.
			var creationFunction = new Func<CsbehereDbContext, (T, bool)>(dbctx => (new F().FindInContext(dbctx, a), false));
			var ret = Activator.CreateInstance(VM, new object[] { creationFunction });
			if (ret == null)
				throw new Exception("Cound not create view model " + VM.Name + " for editing!");
			return (ItemVMPreBaseNew<T, F>)ret;
		}
		public static ItemVMPreBaseNew<T, F> CreateForDuplicate(Type VM, T a) {
			var creationFunction = new Func<CsbehereDbContext, (T, bool)>(dbctx => (new F().CreateAndRegisterDuplicate(dbctx, a), true));
			var ret = Activator.CreateInstance(VM, new object[] { creationFunction });
			if (ret == null)
				throw new Exception("Cound not create view model " + VM.Name + " for duplicating!");
			return (ItemVMPreBaseNew<T, F>)ret;
		}
		public bool Editable { get; set; }
		public bool IsNew { get; private set; }

		/// <summary>
		/// Reading always yields true. Assigning any value only raises PropertyChanged, so bound
		/// targets read true again.
		/// </summary>
		public bool FocusMainControl {
			get => true;
			set => RaisePropertyChanged(nameof(FocusMainControl));
		}

		protected ItemVMPreBaseNew(Func<CsbehereDbContext, (T, bool)> itemgetter) {
			// dbctx comes from the base class and is already set before this constructor body
			// runs.
			var (item, isNew) = itemgetter(dbctx);
			this.CurrentItem = item;
			IsNew = isNew;
		}
		public T CurrentItem { get; }

		public RelayCommand<object> _addAnotherItem;
		/// <summary>
		/// Ulozi zmeny. Otevre nove okno s prazdnou VM, ale stejnym parent nadobjektem (napr. vztah cas - prostredi se ulozi jen s nimi - nikoli s vyvolavajicim typem aktivity, ale otevre novy dokument do stejneho tabControlu jako dokument vyvolavajici)
		/// </summary>
		public RelayCommand<object> SaveAddAnotherItem =>
			_addAnotherItem ??= new RelayCommand<object>(o => {
				// Only after a successful save is this document replaced by a fresh create VM of
				// the same type, which keeps Editable.
				if (PrepareUIAndSaveChanges()) {
					var x = ItemVMPreBaseNew<T, F>.CreateForCreate(GetType());
					Rebuild(x);
				}
			});

		protected override bool CanExecuteSave()
			=> base.CanExecuteSave() && Editable;
		// additional validation
		protected override bool ChangesSavable(out string NotSavableReason) {
			// CanExecuteSave already requires Editable, so being called while not editable is
			// treated as an error.
			if (!Editable)
				throw new Exception("calling ChangesSavable, when not editable?!");
			return base.ChangesSavable(out NotSavableReason);
		}

		protected override bool Save() {
			if (base.Save()) {
				// After the first successful save the item counts as existing, which enables
				// Refresh.
				IsNew = false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies Editable to the new VM and swaps it into this document's place. Context buttons
		/// are rebuilt afterwards so they belong to the new VM.
		/// </summary>
		protected virtual void Rebuild(ItemVMPreBaseNew<T, F> copy) {
			copy.Editable = Editable;
			copy.CopyOnSave(this);
			DocumentManager.ReplaceDocumentContent(this, copy);
			Main.MainWindow.RefreshContextButtons();
		}
		protected void RefreshMyself() {
			ItemVMPreBaseNew<T, F> newItem;
			try {
				// Reloads the item in a new VM and context, so unsaved edits in this one are
				// dropped.
				newItem = ItemVMPreBaseNew<T, F>.CreateForEdit(GetType(), CurrentItem);
			}
			catch (TargetInvocationException ex) when (ex.InnerException is ItemNotFoundException) {
				System.Windows.MessageBox.Show("Aktualizace není možná - aktuálně zobrazený prvek už nebyl nalezen. Zřejmě jej někdo smazal.");
				return;
			}
			Rebuild(newItem);
		}
		protected override void CreateContextButtons(List<ButtonData> list) {
			base.CreateContextButtons(list);
			// Refresh, also on F5, is offered only for items already saved.
			list.Add(new ButtonData() {
				Command = new RelayCommand<object>(o => {
					RefreshMyself();
				}, o => IsNew == false),
				Label = "Aktualizovat",
				Drawing = (Drawing)Application.Current.FindResource("DG_Refresh"),
				Key = Key.F5
			});
		}
	}

	/// <summary>
	/// Also raises TabTitle whenever any property of the current item changes.
	/// </summary>
	public abstract class ItemVMBaseNew<T, F>: ItemVMPreBaseNew<T, F>
		where T : class, INotifyPropertyChanged, IKeyEquatable<T>, new()
		where F : IEntityFactory<T>, new() {

		protected ItemVMBaseNew(Func<CsbehereDbContext, (T, bool)> itemgetter) : base(itemgetter) => CurrentItem.PropertyChanged += CurrentItemPropertyChanged;
		protected virtual void CurrentItemPropertyChanged(object sender, PropertyChangedEventArgs e) => RaisePropertyChanged(nameof(TabTitle));
	}
}
