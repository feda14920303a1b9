using brironex;
using CSBeHereEFModel;
using System;
using System.Net;
using System.Threading.Tasks;

namespace csbeheresrv.Utils
{
    /// <summary>
    /// Every datagram received from or sent to a controller goes to udpdata_received/udpdata_sent
    /// (the desktop's UDP log); a discarded one is also reported to the event log with the reason.
    /// </summary>
    static class LantavexCommunicationLogging
    {
        public static void ReportDiscardedMessage(byte[] ip, byte[] data, MsgDiscardReason reason)
        {
            EventLogWriter.WriteInfo($"Discarded message ({reason}) from {new IPAddress(ip)}: {BitConverter.ToString(data)}");
        }

        public static void SaveReceivedData_Background(byte[] data, IPEndPoint endpoint) =>
            Save(new udpdata_received { dt = DateTime.Now, ip = endpoint.Address.GetAddressBytes(), port = endpoint.Port, data = data });

        public static void SaveSentData_Background(byte[] data, IPEndPoint endpoint) =>
            Save(new udpdata_sent { dt = DateTime.Now, ip = endpoint.Address.GetAddressBytes(), port = endpoint.Port, data = data });

        static void Save<T>(T row) where T : class
        {
            Task.Run(() =>
            {
                using var db = new CsbehereDbContext();
                db.Set<T>().Add(row);
                db.SaveChanges();
            }).ContinueWith(t => EventLogWriter.WriteException(t.Exception, "UDP log: "), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
