/*
 * View-model for the report-server option. ShouldInstall is fixed to false, so Install and
 * CreateShortcut always read false whatever is stored. ServerURL and DataSourcesPath keep their
 * defaults until set.
 */
using Lantavex.Base;

namespace Installer.ViewModel
{
    internal class ReportsVM: VMBase, IInstalationComponent
    {
        public bool ShouldInstall => false;

        private bool _install = false;
        public bool Install
        {
            get { return ShouldInstall && _install; }
            set
            {
                // Turning Install on also turns CreateShortcut on, but only when SetProperty
                // reports that the value changed.
                if (SetProperty(ref _install, value) && value)
                {
                    CreateShortcut = true;
                }
            }
        }

        private bool _createShortcut = false;
        public bool CreateShortcut
        {
            get { return Install && _createShortcut; }
            set
            {
                SetProperty(ref _createShortcut, value);
            }
        }

        private string _serverURL = "http://localhost/reportserver";

        public string ServerURL
        {
            get { return _serverURL; }
            set
            {
                SetProperty(ref _serverURL, value);
            }
        }

        private string _dataSourcesPath = "/DataSources";
        public string DataSourcesPath
        {
            get { return _dataSourcesPath; }
            set
            {
                SetProperty(ref _dataSourcesPath, value);
            }
        }
    }
}
