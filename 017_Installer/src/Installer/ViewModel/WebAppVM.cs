/*
 * View-model for the web application option, holding the IIS virtual path, physical path and app
 * pool, each with a default. Install starts true, and CreateShortcut reads true only while Install
 * does.
 */
using Lantavex.Base;
using Installer.Resources;

namespace Installer.ViewModel
{
    public class WebAppVM : VMBase, IInstalationComponent
    {
        private bool _install = true;
        public bool Install
        {
            get { return ShouldInstall&&_install; }
            set
            {
                // Turning Install on also turns the shortcut on when the value actually changed.
                // Turning it off leaves _createShortcut stored, though the getter then reads
                // false.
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
        
        private string _virtualPath = "csbehere";
        public string VirtualAppPath
        {
            get { return _virtualPath; }
            set
            {
                SetProperty(ref _virtualPath, value);
            }
        }

        private string _physicalPath = Constants.AppLocalPath;
        public string PhysicalPath
        {
            get { return _physicalPath; }
            set
            {
                SetProperty(ref _physicalPath, value);
            }
        }

        private string _appPool = "CSBeHereAppPool";
        public string AppPool
        {
            get { return _appPool; }
            set
            {
                SetProperty(ref _appPool, value);
            }
        }

        public bool ShouldInstall => true;
    }
}
