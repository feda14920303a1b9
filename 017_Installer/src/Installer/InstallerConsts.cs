using System;
using System.IO;

namespace Installer
{
    /// <summary>
    /// The installer carries the parts in folders beside itself: srv, client, web, reports (the
    /// updater's archive folders), and the database backup csbehere.bak.
    /// </summary>
    static class InstallerConsts
    {
        public static readonly string WebFilesFolderInInstaller = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web");
    }
}
