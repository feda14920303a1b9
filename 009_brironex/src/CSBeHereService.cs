using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using brironex.Scheduling;
using brironex.Scheduling.Tasks;
using CSBeHereEFModel;
using MilaLio.Scheduling;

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
        // Started tasks are kept here: an unreferenced timer would be collected.
        readonly List<AScheduledTask> tasks = new List<AScheduledTask>();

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
            // Mono's webHttpBinding leaves HTTP Basic off its transport, and its formatter does
            // wrapped JSON only in part.
            foreach (var endpoint in hosts[0].Description.Endpoints.Where(e => e.Binding is WebHttpBinding))
            {
                var elements = endpoint.Binding.CreateBindingElements();
                if (((WebHttpBinding)endpoint.Binding).Security.Transport.ClientCredentialType == HttpClientCredentialType.Basic)
                    elements.Find<HttpTransportBindingElement>().AuthenticationScheme = AuthenticationSchemes.Basic;
                endpoint.Binding = new CustomBinding(elements);
                endpoint.Behaviors.Add(new WrappedJsonFormatter());
            }
            foreach (var host in hosts)
                host.Open();

            var hwcommunication = (HwCommunicationSection)ConfigurationManager.GetSection("hwCommunication");
            foreach (HwCommunicationSection.EndPointElement endpoint in hwcommunication.EndPoints)
                LantavexCommunication.StartListener(new IPEndPoint(IPAddress.Parse(endpoint.Address), endpoint.Port));

            QuartzScheduler.BuildScheduler((NameValueCollection)ConfigurationManager.GetSection("quartz"), CsbehereDbContext.SqlConnectionString);
            QuartzScheduler.Current.JobFactory = new JobFactory();
            QuartzScheduler.Current.Start().Wait();
            tasks.AddRange(new AScheduledTask[] { new ControllerInfosRefresh(), new NotRespondingControllers(), new VacationNotifications(), new UdpDataCleanup(), new JobHistoryCleanup() });
            foreach (var task in tasks)
                task.TryStart();

            // Last, so that no other start-up step reads the config at the same time: Mono's
            // configuration is not safe for that.
            Task.Run(() => Licence.Refresh())
                .ContinueWith(t => EventLogWriter.WriteException(t.Exception, "Licence: "), TaskContinuationOptions.OnlyOnFaulted);
        }

        protected override void OnStop()
        {
            foreach (var task in tasks)
                task.Pause();
            tasks.Clear();
            QuartzScheduler.Current.Shutdown(true).Wait();
            LantavexCommunication.StopListeners();
            foreach (var host in hosts)
                host.Close();
            hosts.Clear();
        }
    }
}
