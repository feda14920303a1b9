/*
 * Base view model for the main window. It owns the list of open document elements, tracks the
 * active and last active document, and keeps the module tree highlight in step with the active
 * one. New documents should enter through AddDocument, which attaches a close-tab command and
 * activates them. Every removal from Documents disposes the element and its DataContext, then
 * schedules a forced garbage collection. AskAndCloseDocument consults ICanClose before removing;
 * ForceCloseDocument, CloseDocumentsByVM and CloseAllDocuments remove without asking.
 */
using Lantavex.Base;
using Lantavex.UI.Generic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Lantavex.UI.Desktop.MainWindow
{
	/// <summary>
	/// Read-only wrapper around one document element; GetDocuments creates a new wrapper for each
	/// element on every call.
	/// </summary>
	public class DocumentInfo : IDocumentInfo
	{
		FrameworkElement f;

		public DocumentInfo(FrameworkElement af)
		{
			f = af;
		}

		public FrameworkElement Document => f;
	}

	public abstract class MainWindowAncVM : VMBase, IDocumentManager
	{
		public ObservableCollection<FrameworkElement> Documents { get; } = new ObservableCollection<FrameworkElement>();
		public ObservableCollection<ButtonData> ContextFavouritesButtons { get; } = new ObservableCollection<ButtonData>();

		protected MainWindowAncVM(TreeViewModel atreeviewmodel)
		{
			ModulesTreeModel = atreeviewmodel;

			// Runs for every removal path, but a Clear raises Reset with OldItems null, so nothing
			// would be disposed; the close methods below remove items one at a time.
			Documents.CollectionChanged += (_, e) =>
			{
				if (e.OldItems != null)
				{
					foreach (FrameworkElement fe in from object fe in e.OldItems select (FrameworkElement)fe)
					{
						(fe as IDisposable)?.Dispose();
						(fe.DataContext as IDisposable)?.Dispose();
					}

					// Waits one second off the UI thread, then does a blocking full collection,
					// runs finalizers, and collects again so objects released by finalizers are
					// reclaimed too.
					Task.Run(() =>
					{
						Thread.Sleep(1000);

						GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
						GC.WaitForPendingFinalizers();
						GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
					});
				}
			};

			// Registers this instance with DocumentManager only after the collection handler is
			// attached.
			DocumentManager.Init(this);
		}

		public TreeViewModel ModulesTreeModel { get; }

		FrameworkElement _ActiveDocument;
		public FrameworkElement ActiveDocument
		{
			get
			{
				return _ActiveDocument;
			}
			set
			{
				if (SetProperty(ref _ActiveDocument, value, nameof(ActiveDocument)))
				{ RaisePropertyChanged(nameof(ActiveDocument)); }

				// Null clears LastActiveDocument and the tree highlight. A value not in Documents
				// changes only ActiveDocument and leaves both of those as they were.
				if (value == null)
				{
					LastActiveDocument = null;
					ModulesTreeModel.HighlightModule(null);
				}

				else if (Documents.Contains(value))
				{
					LastActiveDocument = value;
					ModulesTreeModel.HighlightModule(value.GetType());
				}
			}
		}

		private FrameworkElement _LastActiveDocument;
		public FrameworkElement LastActiveDocument
		{
			get
			{
				return _LastActiveDocument;
			}

			private set
			{
				if (SetProperty(ref _LastActiveDocument, value, nameof(LastActiveDocument)))
				{ RaisePropertyChanged(nameof(LastActiveDocument)); }
			}
		}

		/// <summary>
		/// Activates the document first, then refreshes it if it implements IRefreshable.
		/// </summary>
		private void _GoToDoc(FrameworkElement fe)
		{
			ActiveDocument = fe;

			(fe as IRefreshable)?.Refresh();
		}

		/// <summary>
		/// When the DataContext implements ICanClose, the document is removed only if
		/// EvaluateCanClose returns true; otherwise it is removed unconditionally.
		/// </summary>
		private void AskAndCloseDocument(FrameworkElement doc)
		{
			if (doc.DataContext is ICanClose cc)
			{
				if (cc.CanClose().EvaluateCanClose())
				{
					Documents.Remove(doc);
				}
			}
			else
			{
				Documents.Remove(doc);
			}
		}

		/// <summary>
		/// The close-tab command captures doc, so the tab closes through the ICanClose check; the
		/// document then becomes active.
		/// </summary>
		protected void AddDocument(FrameworkElement doc)
		{
			AttachedProperties.SetCloseTabCommand(doc, new RelayCommand(() => AskAndCloseDocument(doc)));

			Documents.Add(doc);
			ActiveDocument = doc;
		}

		public abstract T CreateDocument<T>(Type righttype, Func<T> c) where T : FrameworkElement;

		internal bool CloseDocumentsByVM<T>(Func<T, bool> f)
		{
			var docs = from FrameworkElement d in Documents
					   where d.DataContext is T t && f(t)
					   select d;

			// Removing while enumerating the live query would modify Documents during iteration.
			foreach (var d in docs.ToList()) // to.List nutné pro zkopírování do paměti
			{
				Documents.Remove(d);
			}

			// docs is a deferred query, so it is re-evaluated against the collection after the
			// removals.
			return !docs.Any();
		}

		public void CloseAllDocuments()
		{
			foreach (var d in Documents.ToList())
			{
				Documents.Remove(d);
			}
		}

		/// <summary>
		/// Takes the first document of type T that passes f (a null f accepts any) and runs
		/// doBeforeGoTo before activating and refreshing it. It returns null when nothing matches
		/// and leaves the active document unchanged.
		/// </summary>
		public T TrySelectDocument<T>(Func<T, bool> f, Action<T> doBeforeGoTo) where T : FrameworkElement
		{
			var docs = Documents.OfType<T>();

			if (f != null) docs = docs.Where(d => f(d));

			var firstdoc = docs.FirstOrDefault();

			if (firstdoc == null)
			{
				return null;
			}

			doBeforeGoTo?.Invoke(firstdoc);

			_GoToDoc(firstdoc);

			return firstdoc;
		}

		public IEnumerable<IDocumentInfo> GetDocuments()
		{
			return Documents.Select(d => new DocumentInfo(d));
		}

		public void CloseDocument(IDocumentInfo di)
		{
			AskAndCloseDocument(di.Document);
		}

		/// <summary>
		/// Skips the ICanClose check; disposal still happens through the collection handler.
		/// </summary>
		public void ForceCloseDocument(IDocumentInfo di)
		{
			Documents.Remove(di.Document);
		}
	}
}
