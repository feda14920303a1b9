using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.DoorTesting
{
    /// <summary>
    /// Disposing stops the repeating timer; without it doors keep opening while the module stays
    /// alive.
    /// </summary>
    class DoorTestingVM : UserModuleVM, IDisposable
    {
        /// <summary>
        /// List dveŕí
        /// </summary>
        List<CSBeHereEFModel.controller> controllers;

        /// <summary>
        /// Command pro spuštìní testu
        /// </summary>
        public Lantavex.UI.Generic.RelayCommand StartTestingCommand => new Lantavex.UI.Generic.RelayCommand(StartTesting);

        /// <summary>
        /// Zprávy o otevìení
        /// </summary>
        public ObservableCollection<string> Messages { get; } = new ObservableCollection<string>();

        DispatcherTimer timer;

        /// <summary>
        /// Interval otevírání ve ms, defaultnì 5000
        /// </summary>
        public int Interval { get; set; } = 5000;

        /// <summary>
        /// doba otevøení dveøí v ms
        /// </summary>
        public ushort OpenTime { get; set; } = 2000;

        /// <summary>
        /// Inicializace seznamu s dveømi
        /// </summary>
        /// <param name="acontrollers"></param>
        public DoorTestingVM(IEnumerable<CSBeHereEFModel.controller> acontrollers)
        {
            controllers = acontrollers.ToList();

            timer = new DispatcherTimer();
            // Ticks run on the UI thread, so Messages can be changed here without marshalling.
            timer.Tick += (s, e) =>
            {
                OpenThem();
            };
        }

        /// <summary>
        /// Bezparametrický konstruktor pro XAML
        /// </summary>
        public DoorTestingVM() : this(Enumerable.Empty<CSBeHereEFModel.controller>())
        {
        }

        /// <summary>
        /// Spouští testy
        /// </summary>
        void StartTesting()
        {
            ModuleBusyState = ModuleBusy.Yes;
            OpenThem();

            // The first opening happens right away and the timer then repeats every Interval ms;
            // an Interval change applies on the next start.
            timer.Interval = TimeSpan.FromMilliseconds(Interval);
            timer.IsEnabled = true;
        }

        /// <summary>
        /// otevírá dveøe
        /// </summary>
        void OpenThem()
        {
            // Each controller is tried in turn; a failure is logged to Messages and does not stop
            // the rest.
            foreach(var contr in controllers)
            {
                Messages.Add("opening " + contr.name);
                try
                {
                    // Messages from the server call go to the same list, so the log interleaves
                    // per controller.
                    CSBeHereSrvAccess.CSBehereSrvConnection.Instance.OpenLantavexDoor_HandleControllerNotConnected(contr.serialnr, OpenTime, msg => Messages.Add(msg));
                }
                catch(Exception ex)
                {
                    Messages.Add(ex.Message);
                }
            }
        }

        /// <summary>
        /// Vypíná èasovaè
        /// </summary>
        public void Dispose()
        {
            timer.IsEnabled = false;
        }
    }
}
