/*
 * Main application window that hosts module tabs in an AvalonDock docking manager and serves as
 * the IDocumentManager through a static instance set in the constructor. Documents are added to
 * the pane that holds the active document. Each change of active document rebuilds the context
 * action buttons and key bindings and updates the highlight in the navigation tree. Closing the
 * window either hides it or, after unsaved changes are resolved through a save dialog, shuts the
 * application down. A Win32 message hook turns minimize into hide, brings the window forward on a
 * show message, and closes documents and windows on theme changes.
 */
using AvalonDock;
using AvalonDock.Layout;

using Lantavex.Base.Annotations;
using Lantavex.UI.Desktop;
using Lantavex.UI.Desktop.MainWindow;
using Lantavex.UI.Generic;

using Csbehere.Dialogs;
using Csbehere.Dialogs.Login;
using Csbehere.Modules;
using Csbehere.SpecificControls;
using Csbehere.Utils;

using CSBeHereEFModel;

using CSBeHereSrvAccess;

using DataState = Lantavex.UI.Desktop.DataState;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

using ContextMenu = Lantavex.UI.Desktop.ContextMenu;
using UserControl = System.Windows.Controls.UserControl;
using Application = System.Windows.Application;

namespace Csbehere.Main
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public sealed partial class MainWindow : INotifyPropertyChanged, IDocumentManager
	{
		private static MainWindow _mainWindow;

		/// <summary>
		/// Only Logout sets this, so Root_Closing lets the close go ahead instead of cancelling it.
		/// </summary>
		private bool DoReallyCloseNow;

		public person CurrentPerson => App.LoggedPerson;

		public ObservableCollection<ButtonData> ContextFavouritesButtons { get; } = new ObservableCollection<ButtonData>();

		public ObservableCollection<ButtonData> ContextActionsButtons { get; } = new ObservableCollection<ButtonData>();

		public TreeViewModel ModulesTreeModel { get; } = new BeHereTreeViewModel();

		/// <summary>
		/// Throws until the constructor has run and stored the instance.
		/// </summary>
		public static MainWindow Instance => _mainWindow ?? throw new InvalidOperationException("MainWindow not yet created!");

		private IEnumerable<LayoutDocument> _GetLayoutDocuments() =>
			DockingManager.Layout.Descendents().OfType<LayoutDocument>();

		public static IEnumerable<LayoutDocument> GetLayoutDocuments() => Instance._GetLayoutDocuments();

		private void _AddTab(object tab)
		{
			var ld = new LayoutDocument {Content = tab};
			ld.IsActiveChanged += ActiveDocumentChanged;
			// Ordering by a bool in descending order puts the pane that holds the active document
			// first. First() throws if the layout has no document pane.
			DockingManager.Layout.Descendents().OfType<LayoutDocumentPane>()
				.OrderByDescending(ldp => ldp.Descendents().OfType<LayoutDocument>().Any(a => a.IsActive)).First().Children
				.Add(ld);
			ld.IsActive = true;
		}

		public static void AddTab(object tab) => Instance._AddTab(tab);

		public MainWindow()
		{
			InitializeComponent();
			_mainWindow = this;
			DocumentManager.Init(this);
			RefreshFavouritesTab();
			// Rebuilds the favourites whenever a RefreshCurrentPersonFavourites message is sent.
			Csbehere.Utils.Messenger<Csbehere.Messages.RefreshCurrentPersonFavourites>.Register(_ => RefreshFavouritesTab());
		}

		private LayoutDocument GetActiveDocument()
		{
			// SingleOrDefault throws if more than one document is marked as last focused.
			return _GetLayoutDocuments().Where(ld => ld.IsLastFocusedDocument).SingleOrDefault();
		}

		private void _RefreshContextButtons()
		{
			ContextActionsButtons.Clear();
			// Old key bindings are cleared along with the buttons, so shortcuts from a previous
			// document stop working.
			InputBindings.Clear();

			var ad = GetActiveDocument();
			if (ad == null) return;
			var active = (UserControl) ad.Content;

			IHasContextButtons refreshable;
			if (active.DataContext is IHasContextButtons dcRefresh)
			{
				// Either the control or its DataContext may supply buttons, but not both; the
				// DataContext is checked first.
				if (active is IHasContextButtons) throw new InvalidOperationException("No control/context buttons");
				refreshable = dcRefresh;
			}
			else if (active is IHasContextButtons refresh) refreshable = refresh;
			else return;

			foreach (var cb in refreshable.ContextButtons)
			{
				// Only buttons with a key get a keyboard shortcut. All buttons are shown.
				if (cb.Key != Key.None) InputBindings.Add(new InputBinding(cb.Command, new KeyGesture(cb.Key, cb.Modifiers)));
				ContextActionsButtons.Add(cb);
			}
		}

		public static void RefreshContextButtons() => Instance._RefreshContextButtons();

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		private void Root_Closing(object sender, CancelEventArgs e)
		{
			// Unless a real close was requested, the close is cancelled. The window is then either
			// hidden or, if CloseNoMinimize is set, the application shuts down.
			e.Cancel = !DoReallyCloseNow;

			if (e.Cancel && Csbehere.Properties.Settings.Default.CloseNoMinimize)
			{
				// If unsaved changes are not resolved, the close stays cancelled and the window
				// stays visible.
				if (!TryResolveUnsavedDocuments()) return;
				e.Cancel = false;
				CSBehereSrvConnection.Instance.DisconnectAll();
				Application.Current.Shutdown();
			}
			else
			{
				Hide();
			}
		}

        private void DockingManager_DocumentClosing(object sender, DocumentClosingEventArgs e)
		{
			// Closing is cancelled only when the document is set to ask, its DataContext is
			// ICanClose, and its current state forbids closing.
			if (e.Document.GetAskIfClosing() && e.Document.Content is FrameworkElement fe 
			                                 && fe.DataContext is ICanClose cc && !cc.CanClose().EvaluateCanClose())
				e.Cancel = true;
		}

		private void RefreshFavouritesTab()
		{
			ContextFavouritesButtons.Clear();
			// The callback passed here clears CtxMenu.FavouritesToggle.
			foreach (var btn in FavouriteButtons.GetFavouriteButtons(() => CtxMenu.FavouritesToggle = false))
			{
				ContextFavouritesButtons.Add(btn);
			}
		}

        public bool TryResolveUnsavedDocuments()
        {
	        // This query is lazy, so each later use asks the modules for their state again.
	        var modules = DockingManager.Layout.Descendents().OfType<LayoutDocument>()
		        .Select(d => (d.Content as FrameworkElement)?.DataContext).OfType<ICanClose>();
	        var allstates = modules.Select(cc => cc.CanClose()).ToList();
	        // Every state that is not NoChanges is cast to Changed; any other state type throws
	        // here.
	        var changes = allstates.Where(vm => !(vm is DataState.NoChanges))
		        .Cast<DataState.Changed>()
		        .ToList();
	        if (!changes.Any())
		        return true;
	        var changedSavables = changes.OfType<DataState.Changed_Savable>().ToList();
	        // The dialog lists savable and non-savable changed documents separately by title.
	        var res = new SaveChangesDialog(
		        changedSavables.Select(s => s.Title),
		        changes.Except(changedSavables).Cast<DataState.Changed_NotSavable>().Select(nc => nc.Title))
	        {
		        Owner = this
	        }.ShowDialogWResult();
	        switch (res)
	        {
		        case MessageBoxResult.Cancel:
			        return false;
		        case MessageBoxResult.No:
			        return true;
		        case MessageBoxResult.Yes:
			        var saveInPlace = new List<DataState.Changed_Savable>();
			        var saveOutOfPlace = new List<DataState.Changed_Savable>();
			        foreach (var s in changedSavables)
			        {
				        // Each savable document is asked first. A Cancel from any of them aborts
				        // before anything is saved, because saving happens only after this loop.
				        switch (s.PreapprovedAskIfSave())
				        {
					        case AskSaveChangesResult.SaveInPlace:
						        saveInPlace.Add(s);
						        break;
					        case AskSaveChangesResult.SaveOutOfPlace:
						        saveOutOfPlace.Add(s);
						        break;
					        case AskSaveChangesResult.Cancel:
						        return false;
					        default:                        throw new ApplicationException("unexpected askifsave result");
				        }
			        }
			        foreach (var s in saveInPlace)
			        {
				        s.ProcessSaveRequest();
			        }
			        // After the in-place saves, every module except those saved out of place is
			        // checked again. Any module still reporting changes keeps the program open.
			        if (modules.Except(saveOutOfPlace.Select(ss => ss.Module)).Select(vm => vm.CanClose()).Any(vm => !(vm is DataState.NoChanges)))
			        {
				        MessageBox.Show("Některé změny se bohužel nepodařilo uložit, program nebude uzavřen.");
				        return false;
			        }
			        return true;
		        default:
			        throw new ApplicationException("Invalid result");
	        }
        }
		
		public void Logout()
		{
			if (!TryResolveUnsavedDocuments()) return;
			// The login dialog is opened before this window closes and before all server
			// connections are dropped.
			var lvm = new LoginDialog();
			lvm.Show();
			CSBehereSrvConnection.Instance.DisconnectAll();
			DoReallyCloseNow = true;
			Close();
		}

		private void Logout_Click(object sender, RoutedEventArgs e) => Logout();

		private void Chpwd_Click(object sender, RoutedEventArgs e)
		{
			// A null logged person cannot change a password here, so this throws.
			person p = App.LoggedPerson ?? throw new ApplicationException("superuser cannot change his password!");
			var pwd = new Window
			{
				SizeToContent = SizeToContent.WidthAndHeight,
				Title = "Změnit heslo"
			};

			var cctrl = new PasswordChangeControl
			{
				DataContext = new PasswordChangeVM
				{
					Person = p,
					PasswordChangedCallback = () => pwd.Close()
				}
			};
			pwd.Content = cctrl;
			pwd.ShowDialog();
		}

		private void InfoButton_Click(object sender, RoutedEventArgs e)
		{
			var x = new AboutV {Owner = GetWindow(this), WindowStartupLocation = WindowStartupLocation.CenterOwner};
			x.ShowDialog();
		}

		/// <summary>
		/// A new command is built on each read. It can run only while a document is active.
		/// </summary>
		public ICommand CloseCurrentTabCommand => new RelayCommand(() => GetActiveDocument().Close(), () => GetActiveDocument() != null);

		private void RefreshContextButtonsAndTreeHighlight()
		{
			_RefreshContextButtons();
			var ad = GetActiveDocument();
			// Passes null to the tree when no document is active.
			NavigationTree.ModulesTreeModel.HighlightModule(ad == null ? null : ad.Content.GetType());
		}

		private void ActiveDocumentChanged(object sender, EventArgs e)
		{
			RefreshContextButtonsAndTreeHighlight();
		}

		private void DockingManager_DocumentClosed(object sender, DocumentClosedEventArgs e)
		{
			RefreshContextButtonsAndTreeHighlight();
			var child = e.Document.Content as FrameworkElement;
			(child?.DataContext as IDisposable)?.Dispose();
			// Forces GC cleanup
			Task.Run(() =>
			{
				Thread.Sleep(TimeSpan.FromSeconds(1));
				GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
				GC.WaitForPendingFinalizers();
				GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
			});
		}

		private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
		{
			if (msg == NativeMethods.WM_SHOW)
			{
				Show();
				Activate();

				// Setting Topmost and then restoring it brings the window to the front without
				// leaving it always on top.
				var prevTopmost = Topmost;
				Topmost = true;
				Topmost = prevTopmost;
			}
			else if (msg == NativeMethods.WM_SYSCOMMAND && ((int) wParam & 0xFFF0) == NativeMethods.SC_MINIMIZE)
			{
				handled = true;
				Hide();
			}
			else if (msg == NativeMethods.WM_DWMCOMPOSITIONCHANGED || msg == NativeMethods.WM_THEMECHANGED)
			{
				// On a composition or theme change every document is closed, and so is every other
				// window whose type namespace does not contain "microsoft".
				_GetLayoutDocuments().ToList().ForEach(ld => ld.Close());

				Application.Current.Windows.OfType<Window>().Where(w => !ReferenceEquals(w, this)).Where(
					w => !w.GetType().Namespace.ToLowerInvariant().Contains("microsoft")).ToList().ForEach(w => w.Close());
			}
			return IntPtr.Zero;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			((HwndSource) PresentationSource.FromVisual(this)).AddHook(WndProc);
		}

		private void ExitMenuItem_Click(object sender, RoutedEventArgs e) => Application.Current.Shutdown();

		private void Root_Closed(object sender, EventArgs e) => NotifyIcon.Instance.HideIcon();

		T IDocumentManager.TrySelectDocument<T>(Func<T, bool> f, Action<T> doBeforeGoTo)
		{
			// Takes the first document whose content is T and passes f if f is given. It runs
			// doBeforeGoTo, selects and activates the document, refreshes it if possible, and
			// returns default when nothing matches.
			var docs = _GetLayoutDocuments().Where(d => d.Content is T);
			if (f != null)
				docs = docs.Where(d => f((T) d.Content));
			var doc = docs.FirstOrDefault();
			if (doc == null) return default(T);
			doBeforeGoTo?.Invoke((T) doc.Content);
			doc.IsSelected = true;
			doc.IsActive = true;
			(doc.Content as IRefreshable)?.Refresh();
			return (T) (object) doc.Content;
		}

		T IDocumentManager.CreateDocument<T>(Type righttype, Func<T> c)
		{
			// Throws before anything is created if the module is not accessible.
			if (!Modules.Modules.ModuleAccessible(righttype)) throw new ApplicationException("module is not accessible");
			AppBusyManager.SetBusyState();
			var dc = c();

			var access = dc.DataContext as IModuleWithAccessControl;
			// A view model with access control receives its access levels. Otherwise the module is
			// checked for having no special access control.
			if (access != null)
				access.AccessLevels = Modules.Modules.AccessLevelsFor(righttype);
			else
				Modules.Modules.EnsureNoSpecialAccessControl(righttype);

			_AddTab(dc);
			return dc;
		}

		IEnumerable<IDocumentInfo> IDocumentManager.GetDocuments() =>
			_GetLayoutDocuments().Select(d => new DocumentInfo(d));

		/// <summary>
		/// di must be a DocumentInfo from GetDocuments, or the cast throws. A normal Close still
		/// goes through DocumentClosing.
		/// </summary>
		void IDocumentManager.CloseDocument(IDocumentInfo di) => ((DocumentInfo) di).ldoc.Close();
		void IDocumentManager.ForceCloseDocument(IDocumentInfo di) => ((DocumentInfo)di).ldoc.CloseWithoutAsking();
	}

}
