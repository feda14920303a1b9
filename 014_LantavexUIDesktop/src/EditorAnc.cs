/*
 * Provides a base for editors that save data through Ctrl+S toolbar commands and ask about unsaved
 * changes when closed. Save and save-and-close both go through PrepareUIAndSaveChanges: it pushes
 * the focused control's pending value into its binding, validates, sets the busy state and calls
 * Save. Save runs the subclass's InternalSave, passes exceptions to TryHandleSaveError, raises
 * OnSave and starts feedback on the save button. Context buttons are built on the first read of
 * ContextButtons. Save uses the button stored then, so that list must exist before a save
 * succeeds.
 */
using Lantavex.UI.Generic;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Lantavex.UI.Desktop
{
	/// <summary>
	/// Abstrakní editor s uložením dat
	/// </summary>
	public abstract class EditorAnc : IHasContextButtons, INotifyContextSaved, ICanClose
	{
		/// <summary>
		/// Title záložky, generovaný až při zobrazování okna
		/// </summary>
		public abstract string TabTitle { get; }

		/// <summary>
		/// Does the actual saving; returning false makes Save stop before OnSave and the button
		/// feedback.
		/// </summary>
		protected abstract bool InternalSave();
		#region Uložení dat
		public ICommand SaveCommand { get; set; }
		public ICommand SaveAndCloseCommand { get; set; }

		/// <summary>
		/// Assigned in either branch of CreateContextButtons; Save starts its feedback after a
		/// successful save.
		/// </summary>
		private ButtonData? _saveBtnData;

		/// <summary>
		/// V jednom kontextovém okně nemůžou existovat zároveń dvě tlačítka Uložit a Uložit a zavřít
		/// <para/>Z pohledu uložení dat nemá jejich existence zároveň smysl
		/// </summary>
		public virtual bool CloseOnSave { get => false; }

		/// <summary>
		/// Both commands use CanExecuteSave for enabling; save-and-close closes the document only
		/// when PrepareUIAndSaveChanges returns true, so failed validation or saving leaves it
		/// open.
		/// </summary>
		public EditorAnc()
		{
			this.SaveCommand = new RelayCommand(() => { PrepareUIAndSaveChanges(); },
				() => CanExecuteSave()
				);

			this.SaveAndCloseCommand = new RelayCommand(() =>
			{
				if (PrepareUIAndSaveChanges())
					DocumentManager.CloseDocumentWithContext(this);
			},
				() => CanExecuteSave()
				);
		}
		~EditorAnc()
		{
		}

		/// <summary>
		/// With CloseOnSave true, one button binds Ctrl+S to save-and-close; with false,
		/// Ctrl+Shift+S saves and Ctrl+S saves and closes. Either way, Ctrl+S closes after saving.
		/// </summary>
		protected virtual void CreateContextButtons(List<ButtonData> list)
		{
			if (CloseOnSave)
			{
				_saveBtnData = new ButtonData
				{
					Command = SaveAndCloseCommand,
					Label = DLabels.Ulozit,
					Drawing = (Drawing)Application.Current.FindResource("DG_Save"),
					HasFeedBack = true,
					Key = Key.S,
					Modifiers = ModifierKeys.Control,
				};
				list.Add(_saveBtnData);
			}
			else
			{
				_saveBtnData = new ButtonData
				{
					Command = SaveCommand,
					Label = DLabels.UlozitZmeny,
					Drawing = (Drawing)Application.Current.FindResource("DG_Save"),
					HasFeedBack = true,
					Key = Key.S,
					Modifiers = ModifierKeys.Control | ModifierKeys.Shift,
				};
				ButtonData closeth = new()
				{
					Command = SaveAndCloseCommand,
					Label = DLabels.UlozitAZavrit,
					Drawing = (Drawing)Application.Current.FindResource("_274_checkmark2DrawingGroup"),
					HasFeedBack = true,
					Key = Key.S,
					Modifiers = ModifierKeys.Control,
				};
				list.AddRange(
					[_saveBtnData,
					closeth]
					);
			}
		}

		private List<ButtonData>? _contextButtons;
		public IEnumerable<ButtonData> ContextButtons
		{
			get
			{
				// Built once and cached, so later reads return the same list and the same save
				// button.
				if (_contextButtons == null)
				{
					_contextButtons = [];
					this.CreateContextButtons(_contextButtons);
				}
				return _contextButtons;
			}
		}

		/// <summary>
		/// Lze opětovně nastavit v potomcích
		/// <para/>Ověření, zda lze data uložit
		/// </summary>
		/// <returns></returns>
		protected virtual bool CanExecuteSave()
		{
			return true;
		}


		/// <summary>
		/// Skutečné uložení dat
		/// </summary>
		/// <returns>True jestliže uložení v pořádku</returns>
		protected virtual bool Save()
		{
			try
			{
				if (!this.InternalSave())
					return false;
			}
			catch (Exception ex)
			{
				// True means the error was handled and the save counts as failed; false rethrows
				// with the original stack.
				if (this.TryHandleSaveError(ex))
					return false; // handled
				else
					throw; // unhandled
			}


			if (this.OnSave != null)
				this.OnSave(this, EventArgs.Empty);
			// Dereferences the button from CreateContextButtons, which runs on the first read of
			// ContextButtons.
			_saveBtnData!.StartFeedBack();
			return true;
		}

		/// <summary>
		/// Zda jsou změny uložitelné, nastavit zprávu (defaultní ""==Null)
		/// </summary>
		protected virtual bool ChangesSavable(out string NotSavableReason)
		{
			NotSavableReason = "";
			return true;
		}




		public event EventHandler? OnSave;

		protected void CopyOnSave(EditorAnc other)
		{
			// Replaces this editor's subscribers with the other editor's current invocation list;
			// later subscriptions on either one do not reach the other.
			this.OnSave = other.OnSave;
		}



		/// <summary>
		/// Ziskani neaktualizovaneho okna -> updatesource
		/// </summary>
		protected void Focused_UpdateSource()
		{
			// Bindings that update on lost focus still hold a typed value only in the control;
			// pushing it to the source lets validation and saving see it.
			var document = DocumentManager.GetDocumentWithContext(this).Document;
			IInputElement focusedE = System.Windows.Input.FocusManager.GetFocusedElement(document);

			switch (focusedE)
			{
				// Must come before the TextBox case, because DatePickerTextBox derives from
				// TextBox; moving focus away makes the date picker commit its text.
				case System.Windows.Controls.Primitives.DatePickerTextBox dtb:
					dtb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
					return;
				case System.Windows.Controls.TextBox tb:
					var b = tb.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
					b?.UpdateSource();
					return;
				case System.Windows.Controls.CheckBox cb:
					var b1 = cb.GetBindingExpression(System.Windows.Controls.CheckBox.IsCheckedProperty);
					b1?.UpdateSource();
					return;
				case System.Windows.Controls.DatePicker dp:
					var b2 = dp.GetBindingExpression(System.Windows.Controls.DatePicker.SelectedDateProperty);
					b2?.UpdateSource();
					return;

			}
			return;
		}

		protected bool PrepareUIAndSaveChanges()
		{
			// Flushed before Validate so validation checks the value still in the focused control.
			this.Focused_UpdateSource();
			if (Validate())
			{
				AppBusyManager.SetBusyState();
				return Save();
			}
			return false;
		}

		/// <summary>
		/// Validace uložení
		/// </summary>
		/// <returns></returns>
		protected virtual bool Validate()
		{
			return true;
		}
		#endregion

		#region ICanClose impl
		/// <summary>
		/// Defaultní změny - reakce na ukládání změněných dat při zavírání okna - přidá možnost zrušení zavření okna a možnost uložit. Vyvolá <see cref="EditorAnc.Save"/>
		/// </summary>
		protected class EditorAnc_Changed_Savable : DataState.Changed_Savable
		{
			readonly EditorAnc editor;
			public EditorAnc_Changed_Savable(EditorAnc e) : base(e)
			{
				this.editor = e;
			}
			/// <summary>
			/// Yes allows closing only if the save succeeds, No closes without saving, Cancel keeps
			/// the document open.
			/// </summary>
			public override bool EvaluateCanClose()
			{
				var result = MessageBox.Show($"Uložit změny?", DLabels.NeulozeneZmeny, MessageBoxButton.YesNoCancel);
				switch (result)
				{
					case MessageBoxResult.Yes:
						return editor.PrepareUIAndSaveChanges();
					case MessageBoxResult.No:
						return true;
					case MessageBoxResult.Cancel:
						return false;
					default:
						throw new InvalidOperationException("Unexpected messagebox result!");
				}
			}

			public override AskSaveChangesResult PreapprovedAskIfSave()
			{
				return AskSaveChangesResult.SaveInPlace;
			}

			protected override void SaveChanges()
			{
				// The save result is ignored here, unlike EvaluateCanClose.
				editor.PrepareUIAndSaveChanges();
			}
		}


		/// <summary>
		/// Validace uzavření
		/// </summary>
		/// <returns></returns>
		DataState ICanClose.CanClose()
		{
			// The flush comes first so InternalCanClose also sees an edit still held by the
			// focused control.
			this.Focused_UpdateSource();
			return InternalCanClose();
		}

		public abstract DataState InternalCanClose();
		#endregion

		/// <summary>
		/// Return true when the exception was handled; Save then returns false instead of
		/// rethrowing.
		/// </summary>
		protected abstract bool TryHandleSaveError(Exception ex);

	}
}
