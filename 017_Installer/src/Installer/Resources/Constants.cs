using System;
using System.IO;

namespace Installer.Resources
{
    static class Constants
    {
        /// <summary>
        /// The folder the installed parts go into by default.
        /// </summary>
        public static readonly string AppLocalPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "CSBeHere");
    }
}
