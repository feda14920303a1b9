/*
 * Exception thrown by AInstaller.Install when Ready reports a missing property; it only carries a
 * message.
 */
using System;

namespace Installer.Installers
{
    class InstallerIsNotReadyException : Exception
    {
        public InstallerIsNotReadyException(string msg): base(msg)
        {

        }
    }
}
