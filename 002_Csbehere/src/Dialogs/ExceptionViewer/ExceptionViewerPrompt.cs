using System;
using System.Threading.Tasks;
using System.Windows;
using MilaLio.Logging;

namespace Csbehere.Dialogs.ExceptionViewer
{
    public enum ExceptionPropagation
    {
        /// <summary>
        /// The error is logged (and so reported) as well as shown.
        /// </summary>
        LogAndBT,
        /// <summary>
        /// The error is only shown; the operation that failed ends.
        /// </summary>
        Quit
    }

    public static class ExceptionViewerPrompt
    {
        public static void PromptUser(Exception ex, string details, string message, ExceptionPropagation ExceptionPropagation)
        {
            if (ExceptionPropagation == ExceptionPropagation.LogAndBT)
                ExceptionLogging.LogHandledException(ex, true);
            new View.ExceptionViewer.ExceptionViewer("Chyba", message, details).ShowDialog();
        }

        public static Task PromptUserAsync(Exception ex, string message, ExceptionPropagation ExceptionPropagation)
        {
            return Application.Current.Dispatcher.InvokeAsync(() => PromptUser(ex, ex.ToString(), message, ExceptionPropagation)).Task;
        }
    }
}
