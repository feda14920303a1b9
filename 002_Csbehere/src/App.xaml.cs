using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using Csbehere.AddInAccess;
using Csbehere.Dialogs.Login;
using Csbehere.Main;
using CSBeHereEFModel;
using CSBeHereSrvAccess;
using CSBeHereSrvAccess.CSBeHereAccessReference;
using Lantavex.UI.Desktop;

namespace Csbehere
{
    /// <summary>
    /// The desktop program: one instance per user session (a second start shows the first one's window), the database
    /// from the server, which hands it out only under a valid licence, the program's modules in the registry, then the
    /// login; a person who signs in connects to the server, loads the add-ins his licence lists and gets the main window.
    /// Logout goes back to the login.
    /// </summary>
    public partial class App : Application
    {
        static Mutex instanceMutex;

        public static int? LoggedPersonId { get; private set; }

        public static person LoggedPerson { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            instanceMutex = new Mutex(true, "CSBeHere.Desktop." + Environment.UserName, out bool firstInstance);
            if (!firstInstance)
            {
                NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOW, IntPtr.Zero, IntPtr.Zero);
                Shutdown();
                return;
            }
            string connectionString = null;
            try
            {
                var answer = ServerAccess.InvokeNoThrow(cbha => cbha.GetSqlConnectionString());
                connectionString = answer.result;
                if (!answer.isavailable)
                    MessageBox.Show("Server není dostupný.", "CSBeHere");
            }
            catch (FaultException<CsBeHereLicensingFault> fault)
            {
                MessageBox.Show(fault.Detail.Message, "CSBeHere");
            }
            if (connectionString == null)
            {
                Shutdown();
                return;
            }
            CsbehereDbContext.SqlConnectionString = connectionString;
            foreach (var module in ModuleInfoAttribute.GetModulesInAssembly(Assembly.GetExecutingAssembly()))
                Modules.Modules.AddModule(module, module.GetCustomAttribute<ModuleInfoAttribute>());
            new LoginDialog().Show();
        }

        internal static void LogIn(person person, string nick, string password)
        {
            LoggedPerson = person;
            LoggedPersonId = person.personid;
            try
            {
                CSBehereSrvConnection.Instance.Connect(nick, password);
            }
            catch (Exception e) when (e is CommunicationException || e is TimeoutException)
            {
                MessageBox.Show($"Server není dostupný: {e.Message}", "CSBeHere");
            }
            if (!AddinStore.IsLoaded)
            {
                var errors = AddinStore.LoadAddins().ToList();
                if (errors.Any())
                    MessageBox.Show(string.Join("\n", errors), "Addiny");
            }
            NotifyIcon.Instance.ShowIcon();
            var mainWindow = new MainWindow();
            Current.MainWindow = mainWindow;
            mainWindow.Show();
        }
    }
}
