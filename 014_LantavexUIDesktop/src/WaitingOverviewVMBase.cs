/*
 * Overview base that awaits one asynchronous ReadItems call and assigns the whole result at once,
 * with Items cleared and the module busy until the read completes or fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Lantavex.UI.Generic;

namespace Lantavex.UI.Desktop
{
    public abstract class WaitingOverviewVMBase<ItemClass> : OverviewVMBase<ItemClass>
	{
		protected abstract Task<IEnumerable<ItemClass>> ReadItems();

		async Task FillItems()
		{
			ModuleBusyState = ModuleBusy.Yes;
			Items = null;
			try
			{
				Items = await ReadItems();
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
			ModuleBusyState = ModuleBusy.No;
		}

		protected abstract void HandleException(Exception ex);

		protected override void StartFillingItems()
		{
			// The task is not awaited, so this returns at once; ReadItems failures go to
			// HandleException inside FillItems.
			FillItems();
		}
	}
}
