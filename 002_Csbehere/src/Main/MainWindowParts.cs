/*
 * Parts the main window uses: a wrapper exposing a docked tab's content, the module navigation
 * tree limited by access, an attached flag letting a tab close without the unsaved-changes
 * question, favourite buttons read from the database, the notification-area icon, and Win32
 * constants and calls. The tree and the favourites both depend on App.LoggedPersonId: with no
 * logged person the tree receives null instead of a set of visible module names, and the
 * favourites are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using AvalonDock.Layout;
using Csbehere.Modules;
using CSBeHereEFModel;
using CSBeHereSrvAccess;
using Lantavex.UI.Desktop;
using Lantavex.UI.Desktop.MainWindow;

namespace Csbehere.Main
{
    public class DocumentInfo : IDocumentInfo
    {
        public DocumentInfo(LayoutDocument aldoc)
        {
            ldoc = aldoc;
        }

        public LayoutDocument ldoc { get; }

        /// <summary>
        /// Null when the tab's content is not a FrameworkElement.
        /// </summary>
        public FrameworkElement Document => ldoc.Content as FrameworkElement;
    }

    /// <summary>
    /// The navigation tree of the registered modules, showing those the logged person may open.
    /// </summary>
    public class BeHereTreeViewModel : TreeViewModel
    {
        public BeHereTreeViewModel() : base(Modules.Modules.Items.Values.Select(m => (m.view, m.Info)).ToList())
        {
            // Otherwise the set holds the names of the modules for which ModuleAccessible finds at
            // least one access level for the logged person.
            MakeModulesVisible(App.LoggedPersonId == null
                ? null
                : new HashSet<string>(Modules.Modules.Items.Where(m => Modules.Modules.ModuleAccessible(m.Value.view)).Select(m => m.Key)));
        }
    }

    public static class LayoutDocumentExtensions
    {
        /// <summary>
        /// Defaults to true, so a tab asks about unsaved changes unless CloseWithoutAsking has
        /// cleared the flag.
        /// </summary>
        public static readonly DependencyProperty AskIfClosingProperty =
            DependencyProperty.RegisterAttached("AskIfClosing", typeof(bool), typeof(LayoutDocumentExtensions), new PropertyMetadata(true));

        public static bool GetAskIfClosing(this LayoutDocument ldoc) => (bool)ldoc.GetValue(AskIfClosingProperty);

        /// <summary>
        /// Closes the tab without asking its view model about unsaved changes.
        /// </summary>
        public static void CloseWithoutAsking(this LayoutDocument ldoc)
        {
            // The flag is set before Close so that code reacting to the closing already reads
            // false.
            ldoc.SetValue(AskIfClosingProperty, false);
            ldoc.Close();
        }
    }

    /// <summary>
    /// Buttons for the logged person's favourite modules (open the module) and controllers (open the door).
    /// </summary>
    public static class FavouriteButtons
    {
        public static IEnumerable<ButtonData> GetFavouriteButtons(Action afterClick)
        {
            // Favourites belong to a logged person, so with none there are no buttons.
            if (App.LoggedPersonId == null)
                return Enumerable.Empty<ButtonData>();
            var result = new List<ButtonData>();
            using var ctx = new CsbehereDbContext();
            var person = ctx.persons.Find(App.LoggedPersonId.Value);
            foreach (var pmf in person.personmodulefavourites.OrderBy(pmf => pmf.modulename))
            {
                // A favourite naming a module that is not registered or not accessible to the
                // logged person is skipped without notice.
                if (!Modules.Modules.Items.TryGetValue(pmf.modulename, out var module) || !Modules.Modules.ModuleAccessible(module.view))
                    continue;
                result.Add(new ButtonData
                {
                    Label = module.Caption,
                    Action = () => { DocumentManager.FindOrCreateDocument_DDC(module.view); afterClick(); }
                });
            }
            // Controller buttons follow all module buttons, ordered by their priority.
            foreach (var pcf in person.personcontrollerfavourites.OrderBy(pcf => pcf.priority))
            {
                // The values are copied into locals so the click handler never reads entities
                // after the context is disposed at the end of the method.
                var serialnr = pcf.controller.serialnr;
                var opentime = (ushort)pcf.openTime;
                var name = pcf.controller.name;
                result.Add(new ButtonData
                {
                    Label = name,
                    Action = () =>
                    {
                        // A message about the controller not being connected is shown in a box
                        // titled with the controller's name.
                        CSBehereSrvConnection.Instance.OpenLantavexDoor_HandleControllerNotConnected(serialnr, opentime, msg => MessageBox.Show(msg, name));
                        afterClick();
                    }
                });
            }
            return result;
        }
    }

    /// <summary>
    /// The program's icon in the notification area: a double click shows the main window, its menu also ends the program.
    /// </summary>
    public class NotifyIcon
    {
        /// <summary>
        /// The only instance, created on first use of the class; the constructor is private.
        /// </summary>
        public static NotifyIcon Instance { get; } = new NotifyIcon();

        readonly System.Windows.Forms.NotifyIcon icon;

        NotifyIcon()
        {
            // The icon stays hidden until ShowIcon sets it visible.
            icon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Text = "CSBeHere" };
            icon.DoubleClick += (s, e) => ShowMainWindow();
            icon.ContextMenu = new System.Windows.Forms.ContextMenu(new[]
            {
                new System.Windows.Forms.MenuItem("Otevřít", (s, e) => ShowMainWindow()),
                new System.Windows.Forms.MenuItem("Konec", (s, e) => Exit())
            });
        }

        static void ShowMainWindow()
        {
            MainWindow.Instance.Show();
            MainWindow.Instance.Activate();
        }

        static void Exit()
        {
            // If the unsaved documents are not resolved, for example the user cancels, the program
            // keeps running.
            if (!MainWindow.Instance.TryResolveUnsavedDocuments())
                return;
            // Server connections are dropped before the application shuts down.
            CSBehereSrvConnection.Instance.DisconnectAll();
            Application.Current.Shutdown();
        }

        public void ShowIcon() => icon.Visible = true;

        public void HideIcon() => icon.Visible = false;
    }

    public static class NativeMethods
    {
        public const int HWND_BROADCAST = 0xffff;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MINIMIZE = 0xF020;
        public const int WM_DWMCOMPOSITIONCHANGED = 0x031E;
        public const int WM_THEMECHANGED = 0x031A;

        /// <summary>
        /// Asks the running instance to show its main window.
        /// </summary>
        public static readonly int WM_SHOW = RegisterWindowMessage("CSBeHere_WM_SHOW");

        /// <summary>
        /// PostMessage queues the message without waiting for it to be handled; with HWND_BROADCAST
        /// it goes to all top-level windows, which lets WM_SHOW, a number registered once per name
        /// for the whole system, reach another running instance.
        /// </summary>
        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        static extern int RegisterWindowMessage(string message);
    }
}
