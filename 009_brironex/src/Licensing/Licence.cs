/*
 * Keeps the licence in static properties that Refresh rewrites from the licensing client's answer,
 * which it asks for with the database name, SQL instance and hardware id. A server fault and a
 * communication failure or timeout both clear Addins but set different states. The global using
 * lets the whole project name this class Licence.
 */
global using Licence = brironex.Licensing.Licence;

using CSBeHereEFModel;
using csbeheresrv.Licensing;
using Installer.LicensingService;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel;

namespace brironex.Licensing
{
    /// <summary>
    /// The licence of this installation as the licensing server grants it (client endpoint
    /// LicensingService.ILicensing in App.config). Until Refresh has asked the server, the state is
    /// Unknown; a refusal leaves it NeverActivated.
    /// </summary>
    public static class Licence
    {
        const string CustomerExternalIDName = "Licence.CustomerExternalID";
        const string CustomerNoteName = "Licence.CustomerNote";

        public static LicenceState State { get; private set; } = LicenceState.Unknown;

        public static bool IsValid => State == LicenceState.Present;

        /// <summary>
        /// Null: the server's answer carries no end date outside its licence data.
        /// </summary>
        public static DateTime? ValidTo { get; private set; }

        public static List<string> Addins { get; private set; } = new List<string>();

        public static void Refresh()
        {
            // The database name and instance are read from the connection string CsbehereDbContext
            // uses, as InitialCatalog and DataSource.
            var connection = new SqlConnectionStringBuilder(CsbehereDbContext.SqlConnectionString);
            var clientinfo = new ClientInfoDTO
            {
                DatabaseName = connection.InitialCatalog,
                InstanceName = connection.DataSource,
                HWID = HardwareID(),
            };
            var client = new LicensingClient();
            try
            {
                var licence = client.License(clientinfo);
                // The client is closed only after a successful call. The catch blocks Abort it
                // instead, because Close can throw on a channel that a failure has left faulted.
                client.Close();
                using (var ctx = new CsbehereDbContext())
                {
                    // Expects exactly one row. Otherwise Single throws an exception that none of
                    // the catches take, and Refresh ends with Addins and State as they were.
                    var globals = ctx.csbehereglobals.Single();
                    globals.cid = licence.CustomerID;
                    globals.lid = licence.LicenceID;
                    ctx.SaveChanges();
                }
                // A reply without Addins counts as no add-ins.
                Addins = licence.Addins?.ToList() ?? new List<string>();
                State = LicenceState.Present;
            }
            catch (FaultException)
            {
                client.Abort();
                Addins = new List<string>();
                State = LicenceState.NeverActivated;
            }
            catch (Exception e) when (e is CommunicationException || e is TimeoutException)
            {
                client.Abort();
                Addins = new List<string>();
                State = LicenceState.Unknown;
            }
        }

        /// <summary>
        /// The physical addresses of the machine's network adapters.
        /// </summary>
        internal static string HardwareID()
        {
            // Example: adapters with addresses 00155D000002 and 00155D000001 give
            // 00155D000001-00155D000002. Sorting makes the id independent of adapter order, and an
            // adapter without an address adds an empty part.
            return string.Join("-", NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .OrderBy(a => a));
        }

        public static LicenceClientProperties GetLicenceProperties()
        {
            using (var ctx = new CsbehereDbContext())
            {
                return new LicenceClientProperties(ctx.globalstring[CustomerExternalIDName], ctx.globalstring[CustomerNoteName]);
            }
        }

        public static void SetLicenceProperties(LicenceClientProperties properties)
        {
            using (var ctx = new CsbehereDbContext())
            {
                // Item1 is stored as the external id and Item2 as the note, the order in which
                // GetLicenceProperties passes them back to the constructor.
                ctx.globalstring[CustomerExternalIDName] = properties.Item1;
                ctx.globalstring[CustomerNoteName] = properties.Item2;
                ctx.SaveChanges();
            }
        }
    }
}
