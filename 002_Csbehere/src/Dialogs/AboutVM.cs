/*
 * View model for the About window. Most properties are plain values the window sets once. The
 * customer ID and note come from the licence server through LoadSecret, which runs on a worker
 * thread at construction and again each time secret mode is switched on. SecretModeLoading tells
 * the view whether that fetch is running, and SecretModeLoaded whether it succeeded.
 */
using Lantavex.Base;
using Csbehere.AddInAccess;
using MilaLio.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Csbehere.Dialogs
{
    public class AboutVM : VMBase
    {
        public string Verze { get; set; }
        public string Server { get; set; }
        public string Database { get; set; }
        public int DBVersion { get; set; }
        public int? CustomerID { get; set; }
        public int? LicenceID { get; set; }
        private string? _customerExternalID;
        public string? CustomerExternalID
        {
            get => _customerExternalID; set => SetProperty(ref _customerExternalID, value);
        }
        /// <summary>
        /// True when an add-in named MivezoTheme is in the store list, whether or not it loaded.
        /// </summary>
        public bool IsMIVEZO => Csbehere.AddInAccess.AddinStore.Addins.Any(a => a.Name == "MivezoTheme");
        public DateTime? LicenceValidTo { get; set; }

        private string? _customerNote;
        public string? CustomerNote
        {
            get => _customerNote; set => SetProperty(ref _customerNote, value);
        }
        private bool _secretModeLoading;
        public bool SecretModeLoading
        {
            get => _secretModeLoading; set => SetProperty(ref _secretModeLoading, value);
        }
        private bool _secretModeLoaded;
        public bool SecretModeLoaded
        {
            get => _secretModeLoaded; set => SetProperty(ref _secretModeLoaded, value);
        }
        private bool _secretMode = false;
        public bool IsSecretMode
        {
            get => _secretMode;
            set
            {
                // SetProperty returns true only on a change, so setting true while already on does
                // not reload, and switching off never loads.
                if (SetProperty(ref _secretMode, value) && value)
                {
                    // Not awaited; faults are only logged.
                    LoadSecret().ContinueWith(t => ExceptionLogging.LogHandledException(t.Exception, uiThread: true), TaskContinuationOptions.OnlyOnFaulted);
                }
            }
        }

        public BitmapSource WarningIcon { get; set; }

        public IEnumerable<AddinInfo> Addins { get; set; }
        public AboutVM()
        {
            LoadSecret().ContinueWith(t => ExceptionLogging.LogHandledException(t.Exception, uiThread: true), TaskContinuationOptions.OnlyOnFaulted);
        }

        private async Task LoadSecret()
        {
            // Ignores a request while a fetch is running. The flag is set before the first await,
            // on the calling thread, so a call made right after this one sees it.
            if (SecretModeLoading)
                return;

            SecretModeLoading = true;
            try
            {
                // The properties inside are set from a thread-pool thread.
                await Task.Run(() =>
                {
                    // An unreachable server counts as a failed load, as does a thrown fault.
                    if (!ServerAccess.InvokeNoThrow(cbha =>
                    {
                        var result = cbha.GetLicenceProperties();
                        CustomerExternalID = result.Item1;
                        CustomerNote = result.Item2;
                    }))
                        throw new System.ServiceModel.CommunicationException("server unreachable");
                    SecretModeLoaded = true;
                });
            }
            catch (Exception)
            {
                // On any failure, the editable fields show a placeholder and SecretModeLoaded goes
                // false, which blocks saving in the window.
                SecretModeLoaded = false;
                CustomerExternalID = $"<nelze kontaktovat licencni server>";
                CustomerNote = $"<nelze kontaktovat licencni server>";
            }
            finally
            {
                // Cleared in every case, so a later toggle can load again.
                SecretModeLoading = false;
            }
        }
    }
}
