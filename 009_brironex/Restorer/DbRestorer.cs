using System;
using System.ServiceProcess;

namespace brironex
{
    /// <summary>
    /// Restores the database for CSBeHereAccess.RestoreDB:
    ///   DbRestorer -restore service "connection string" "backup file" position personid
    /// A running Windows service is stopped for the restore, so that it holds no connection to the
    /// database, and started again afterwards. Where there is no service control manager (Mono),
    /// the server runs as a console program and keeps running.
    /// </summary>
    static class DbRestorer
    {
        static int Main(string[] args)
        {
            if (args.Length != 6 || args[0] != "-restore")
            {
                Console.Error.WriteLine("DbRestorer -restore service \"connection string\" \"backup file\" position personid");
                return 2;
            }
            var service = new ServiceController(args[1]);
            bool stopped = StopIfRunning(service);
            try
            {
                DBUtils.RestoreDB(args[2], args[3], int.Parse(args[4]));
                Console.WriteLine($"Databáze obnovena ze zálohy {args[3]} (obnovu spustila osoba {args[5]}).");
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
            finally
            {
                if (stopped)
                    service.Start();
            }
        }

        static bool StopIfRunning(ServiceController service)
        {
            try
            {
                if (service.Status != ServiceControllerStatus.Running)
                    return false;
            }
            catch (Exception e) when (e is InvalidOperationException || e is NotImplementedException)
            {
                return false;
            }
            service.Stop();
            service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
            return true;
        }
    }
}
