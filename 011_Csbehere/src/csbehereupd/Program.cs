/*
 * Reads the arguments as pairs of a part name and an install path and updates each part in the
 * order given, writing one collected log to the console at the end.
 */
using System;
using System.IO;

namespace csbehereupd
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // An empty or odd-length list prints the usage and returns 2; 1 means a failed update
            // or unknown part, 0 success.
            if (args.Length == 0 || args.Length % 2 != 0)
            {
                Console.WriteLine("csbehereupd service|client|web installpath [service|client|web installpath ...]");
                return 2;
            }
            var log = new StringWriter();
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    switch (args[i])
                    {
                        case "service": BinariesUpdater.UpdateService(args[i + 1], log); break;
                        case "client": BinariesUpdater.UpdateClient(args[i + 1], log); break;
                        case "web": BinariesUpdater.UpdateWebApp(args[i + 1], log); break;
                        default: throw new ArgumentException("Unknown part " + args[i]);
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                log.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                // Runs on success and failure, so messages of parts already updated come before
                // the error.
                Console.Write(log);
            }
        }
    }
}
