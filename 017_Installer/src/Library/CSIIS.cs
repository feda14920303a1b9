/*
 * Manages IIS through command-line tools. DISM switches on the web server features, while appcmd
 * from the system's inetsrv folder lists and creates pools and applications. The existence checks
 * count a pool or app as present only when appcmd exits with 0 and prints something.
 */
using System;
using System.IO;

namespace Library
{
    /// <summary>
    /// IIS: its features through DISM, pools and applications through appcmd.
    /// </summary>
    public static class CSIIS
    {
        static readonly string AppCmd = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "inetsrv", "appcmd.exe");

        /// <summary>
        /// Null when the features are on (3010: on after a restart), else DISM's output.
        /// </summary>
        public static string EnableIIS()
        {
            // The /all switch also enables the parent features that the named ones need.
            int code = Tool.Run("dism.exe", "/online /enable-feature /featurename:IIS-WebServerRole /featurename:IIS-ASPNET45 /featurename:IIS-ManagementConsole /all /norestart", out string output);
            return code == 0 || code == 3010 ? null : output;
        }

        public static bool ExistsAppPool(string name)
        {
            // A list with no match prints nothing, so empty output means the pool does not exist.
            return Tool.Run(AppCmd, "list apppool " + Tool.Quote(name), out string output) == 0 && output.Trim().Length > 0;
        }

        public static void CreateApplicationPool(string name)
        {
            // An existing pool is left as it is; only a new pool gets the .NET 4 runtime.
            if (!ExistsAppPool(name))
                Tool.Run(AppCmd, $"add apppool /name:{Tool.Quote(name)} /managedRuntimeVersion:v4.0");
        }

        public static bool HasApplication(string site, string virtualPath)
        {
            // Applications are named by site plus virtual path, e.g. "Site1" and "/web" give
            // "Site1/web".
            return Tool.Run(AppCmd, "list app " + Tool.Quote(site + virtualPath), out string output) == 0 && output.Trim().Length > 0;
        }

        public static void CreateApplication(string site, string virtualPath, string physicalPath, string pool)
        {
            Tool.Run(AppCmd, $"add app /site.name:{Tool.Quote(site)} /path:{Tool.Quote(virtualPath)} /physicalPath:{Tool.Quote(physicalPath)} /applicationPool:{Tool.Quote(pool)}");
        }

        public static void UpdateApplication(string site, string virtualPath, string physicalPath, string pool)
        {
            // The app's pool is changed through the app, but the folder through its root virtual
            // directory, whose name ends in a slash, e.g. "Site1/web/".
            Tool.Run(AppCmd, $"set app {Tool.Quote(site + virtualPath)} /applicationPool:{Tool.Quote(pool)}");
            Tool.Run(AppCmd, $"set vdir {Tool.Quote(site + virtualPath + "/")} /physicalPath:{Tool.Quote(physicalPath)}");
        }
    }
}
