// Stands in for the licensing server (contract LicensingService.ILicensing of 017's
// LicensingService/reference.cs, SOAP over basicHttpBinding). It refuses every licence request
// with a fault, so an installation asking it never gets a licence.
//
//   mono LicensingServer.exe [address]      default http://127.0.0.1:43537/LicensingSrv/LicensingService/
using Installer.LicensingService;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;

namespace LicensingServer
{
    class RefusingLicensing : ILicensing
    {
        static FaultException Refusal(ClientInfoDTO clientInfo) =>
            new FaultException($"Licence pro databázi {clientInfo.DatabaseName} na {clientInfo.InstanceName} (HWID {clientInfo.HWID}) nebyla vydána.");

        public LicenceDTO License(ClientInfoDTO clientInfo) => throw Refusal(clientInfo);

        public Task<LicenceDTO> LicenseAsync(ClientInfoDTO clientInfo) => Task.FromException<LicenceDTO>(Refusal(clientInfo));

        public LicenceDTO CreateLicenceFor(int templateID, ClientInfoDTO clientInfo) => throw Refusal(clientInfo);

        public Task<LicenceDTO> CreateLicenceForAsync(int templateID, ClientInfoDTO clientInfo) => Task.FromException<LicenceDTO>(Refusal(clientInfo));

        static void Main(string[] args)
        {
            var address = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:43537/LicensingSrv/LicensingService/");
            using (var host = new ServiceHost(typeof(RefusingLicensing), address))
            {
                host.AddServiceEndpoint(typeof(ILicensing), new BasicHttpBinding(), "");
                // Without it Mono replaces the refusal's text by a generic internal error.
                host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
                host.Open();
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine($"Licensing stand-in refuses every request at {address}");
                stop.Wait();
            }
        }
    }
}
