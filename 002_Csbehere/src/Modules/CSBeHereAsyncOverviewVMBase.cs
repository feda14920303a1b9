/*
 * Handles exceptions raised in asynchronous overviews. It logs the exception, then on the UI
 * dispatcher shows it in a modal exception viewer and shuts the dispatcher down once the dialog
 * closes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using Lantavex.Entity;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;

using CSBeHereEFModel;
using Csbehere.Dialogs.ExceptionViewer;
using Csbehere.Properties;
using Microsoft.Win32;

namespace Csbehere.Modules {
	public abstract class CSBeHereAsyncOverviewVMBase<ItemClass> : AsyncOverviewVMBase<ItemClass> {

		protected override void HandleException(Exception ex) {
			MilaLio.Logging.ExceptionLogging.LogUnhandledException(ex);
			// InvokeAsync lets this run from any thread, and ShowDialog blocks, so shutdown waits
			// until the user dismisses the viewer.
			Application.Current.Dispatcher.InvokeAsync(() => {
				new View.ExceptionViewer.ExceptionViewer("Neočekávaná výjimka", ex).ShowDialog();
				Application.Current.Dispatcher.InvokeShutdown();
			});
		}
	}
}
