using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lantavex.UI.Generic
{
    /// <summary>
    /// Shows the wait cursor until the dispatcher is idle again, that is, until the current work on the UI thread ends.
    /// </summary>
    public static class AppBusyManager
    {
        static bool isBusy;

        public static void SetBusyState()
        {
            if (isBusy)
                return;
            isBusy = true;
            Mouse.OverrideCursor = Cursors.Wait;
            var timer = new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, ClearBusyState, Application.Current.Dispatcher);
            timer.Start();
        }

        static void ClearBusyState(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();
            isBusy = false;
            Mouse.OverrideCursor = null;
        }
    }
}
