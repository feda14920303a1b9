using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace brironex
{
    /// <summary>
    /// The Windows service: WCF hosts (endpoints in App.config), the UDP listeners of section
    /// hwCommunication and the licence. With the switch -console it runs as a console program
    /// until Ctrl+C.
    /// </summary>
    public class CSBeHereService : ServiceBase
    {
        public static CSBeHereService Instance { get; private set; }

        readonly List<ServiceHost> hosts = new List<ServiceHost>();

        public CSBeHereService()
        {
            ServiceName = "CSBeHere";
            Instance = this;
        }

        static void Main(string[] args)
        {
            var service = new CSBeHereService();
            if (args.Contains("-console"))
            {
                service.OnStart(args);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("Služba běží, ukončíte ji klávesami Ctrl+C.");
                stop.Wait();
                service.OnStop();
            }
            else
                Run(service);
        }

        protected override void OnStart(string[] args)
        {
            hosts.Add(new ServiceHost(typeof(CSBeHereAccess)));
            hosts.Add(new ServiceHost(typeof(CSBeHereNotificationService)));
            foreach (var host in hosts)
                host.Open();

            var hwcommunication = (HwCommunicationSection)ConfigurationManager.GetSection("hwCommunication");
            foreach (HwCommunicationSection.EndPointElement endpoint in hwcommunication.EndPoints)
                LantavexCommunication.StartListener(new IPEndPoint(IPAddress.Parse(endpoint.Address), endpoint.Port));

            // The Quartz scheduler (section quartz) and the periodic tasks of
            // brironex.Scheduling.Tasks start here.

            // Last, so that no other start-up step reads the config at the same time: Mono's
            // configuration is not safe for that.
            Task.Run(() => Licence.Refresh())
                .ContinueWith(t => EventLogWriter.WriteException(t.Exception, "Licence: "), TaskContinuationOptions.OnlyOnFaulted);
        }

        protected override void OnStop()
        {
            LantavexCommunication.StopListeners();
            foreach (var host in hosts)
                host.Close();
            hosts.Clear();
        }
    }
}
