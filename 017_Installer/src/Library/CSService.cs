/*
 * Installs, removes, starts and secures Windows services. sc.exe creates and deletes services and
 * reads and writes their SDDL security descriptors, ServiceController checks, stops and starts
 * them, and WMI changes the start mode. Uninstall waits up to a minute for the stop before
 * deleting, and StartServiceAsync waits the same time for the Running state.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Library
{
    /// <summary>
    /// Install treats AutoStart as "auto" and any other value as "demand".
    /// </summary>
    public enum ServiceBootFlag
    {
        AutoStart = 2
    }

    /// <summary>
    /// Windows services through the service control manager's tool sc.exe.
    /// </summary>
    public static class CSService
    {
        [Flags]
        public enum ServiceAccess
        {
            /// <summary>
            /// The service access right that allows starting the service; the value becomes the
            /// ACE's access mask.
            /// </summary>
            SERVICE_START = 0x10
        }

        public static bool ServiceIsInstalled(string name)
        {
            // Names are compared without regard to case.
            return ServiceController.GetServices().Any(s => string.Equals(s.ServiceName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Stops the service when it runs, then deletes it.
        /// </summary>
        public static void Uninstall(string name)
        {
            using (var sc = new ServiceController(name))
            {
                // A stopped service is deleted directly; otherwise the wait throws when the
                // service has not stopped within one minute.
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
                }
            }
            Tool.Run("sc.exe", "delete " + Tool.Quote(name));
        }

        public static void Install(string name, string displayName, string exePath, ServiceBootFlag bootFlag, string account, string password, string dependsOn)
        {
            string start = bootFlag == ServiceBootFlag.AutoStart ? "auto" : "demand";
            // sc.exe options include the equals sign, and the value must follow after a space, as
            // in "start= auto".
            Tool.Run("sc.exe", $"create {Tool.Quote(name)} binPath= {Tool.Quote(exePath)} start= {start} DisplayName= {Tool.Quote(displayName)} obj= {Tool.Quote(account)} password= {Tool.Quote(password)}"
                + (dependsOn == null ? "" : " depend= " + Tool.Quote(dependsOn)));
        }

        /// <summary>
        /// Adds an ACE allowing the access to the account to the service's security descriptor.
        /// </summary>
        public static void SetServicePermissions(string name, SecurityIdentifier sid, ServiceAccess access)
        {
            // The SDDL printed by sdshow is trimmed of surrounding blank lines so it can be
            // parsed.
            var sd = new RawSecurityDescriptor(Tool.Run("sc.exe", "sdshow " + Tool.Quote(name)).Trim());
            // The allow entry is appended after all existing entries in the DACL.
            sd.DiscretionaryAcl.InsertAce(sd.DiscretionaryAcl.Count, new CommonAce(AceFlags.None, AceQualifier.AccessAllowed, (int)access, sid, false, null));
            // The whole descriptor, with the new entry, is written back to the service.
            Tool.Run("sc.exe", $"sdset {Tool.Quote(name)} {sd.GetSddlForm(AccessControlSections.All)}");
        }

        public static Task StartServiceAsync(string name)
        {
            // Runs on a pool thread, and the returned task fails when the service is not running
            // within one minute.
            return Task.Run(() =>
            {
                using (var sc = new ServiceController(name))
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
                }
            });
        }
    }

    public static class ServiceHelper
    {
        /// <summary>
        /// Through WMI (Win32_Service.ChangeStartMode takes the names of ServiceStartMode).
        /// </summary>
        public static void ChangeStartMode(ServiceController sc, ServiceStartMode mode)
        {
            using (var service = new System.Management.ManagementObject($"Win32_Service.Name='{sc.ServiceName}'"))
            {
                // The mode is passed by name, e.g. "Automatic" or "Manual", and any non-zero WMI
                // return code is thrown with the service name.
                var result = Convert.ToUInt32(service.InvokeMethod("ChangeStartMode", new object[] { mode.ToString() }));
                if (result != 0)
                    throw new ApplicationException($"Changing the start mode of {sc.ServiceName} failed: {result}");
            }
        }
    }
}
