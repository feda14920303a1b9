/*
 * Loads overview items on a background task and shows them before loading ends. An ItemReader,
 * here either a subclass or a DelegateItemReader wrapping a function, supplies the items.
 * StartFillingItems copies them into a new ObservableCollection in chunks of 100, under a lock
 * that WPF bindings also use. It hands the collection to Items after the first chunk and marks the
 * module idle once reading ends or fails. Subclasses provide the reader and the exception
 * handling.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Lantavex.Base;
using Lantavex.UI.Generic;

namespace Lantavex.UI.Desktop
{
	public abstract class ItemReader<ItemClass> : IDisposable
	{
		public abstract IEnumerable<ItemClass> ReadItems();

		public virtual void Dispose()
		{
		}
	}
	public class DelegateItemReader<ItemClass> : ItemReader<ItemClass>
	{
		readonly Func<IEnumerable<ItemClass>> ecreator;

		public DelegateItemReader(Func<IEnumerable<ItemClass>> aecreator)
		{
			ecreator = aecreator;
		}
		public override IEnumerable<ItemClass> ReadItems()
		{
			return ecreator();
		}
	}

    public abstract class AsyncOverviewVMBase<ItemClass> : OverviewVMBase<ItemClass>
	{
		readonly object readinglock = new object();

		protected abstract ItemReader<ItemClass> CreateItemReader();

		protected abstract void HandleException(Exception ex);

		protected override void StartFillingItems()
		{
			var it = new ObservableCollection<ItemClass>();
			ModuleBusyState = ModuleBusy.Yes;
			// With this lock registered, bound views can enumerate the collection while the worker
			// thread adds to it under the same lock.
			BindingOperations.EnableCollectionSynchronization(it, readinglock);
			Task.Run(
				() =>
				{
					var sw = Stopwatch.StartNew();
					try
					{
						using var itemreader = CreateItemReader();
						foreach (var chunk in itemreader.ReadItems().Chunk(100))
						{
							lock (readinglock)
							{
								foreach (var item in chunk)
									it.Add(item);
							}
							// Only the first chunk finds the state still Yes, so the view gets the
							// partly filled collection early and later chunks skip the dispatcher
							// call.
							if (ModuleBusyState == ModuleBusy.Yes)
							{
								Application.Current.Dispatcher.Invoke(() =>
									{
										Items = it;
										ModuleBusyState = ModuleBusy.BackgroundOnly;
									}
								);
							}
						}
						sw.Stop();
					}
					catch (Exception ex)
					{
						HandleException(ex);
					}
					// Runs after both success and failure, so Items is set, possibly to a partial
					// collection, and the busy state reaches No either way.
					Application.Current.Dispatcher.Invoke(() =>
						{
							Items = it;
							ModuleBusyState = ModuleBusy.No;
							Trace.TraceInformation($"Overview evaluation time {sw.Elapsed}");
						}
					);
				}
			);
		}
	}
}
