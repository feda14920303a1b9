using Commoncs.Utils;
using Csbehere.Arduino;
using CSBeHereEFModel;
using csbeheresrv.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace brironex
{
    /// <summary>
    /// The UDP listeners of section hwCommunication, one per endpoint, and what the WCF operations
    /// ask of the controllers through them. A controller is reached through the listener it last
    /// sent to.
    /// </summary>
    static class LantavexCommunication
    {
        static readonly List<LantavexListener> listeners = new List<LantavexListener>();

        public static void StartListener(IPEndPoint endPoint)
        {
            var listener = new LantavexListener(endPoint);
            lock (listeners)
                listeners.Add(listener);
            Task.Run(() => Receive(listener));
        }

        public static void StopListeners()
        {
            lock (listeners)
            {
                foreach (var listener in listeners)
                    listener.Close();
                listeners.Clear();
            }
        }

        /// <summary>
        /// ProcessData is not awaited: a heartbeat may wait for the controller's next packet, which
        /// only this loop receives.
        /// </summary>
        static async Task Receive(LantavexListener listener)
        {
            while (true)
            {
                UdpReceiveResult data;
                try
                {
                    data = await listener.ReceiveData();
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                    lock (listeners)
                        if (!listeners.Contains(listener))
                            return;
                    EventLogWriter.WriteException(e, "UDP receive: ");
                    continue;
                }
                LantavexCommunicationLogging.SaveReceivedData_Background(data.Buffer, data.RemoteEndPoint);
                _ = listener.ProcessData(data).ContinueWith(t => EventLogWriter.WriteException(t.Exception, "UDP processing: "), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        static LantavexListener ListenerFor(byte[] serial)
        {
            lock (listeners)
                return listeners.FirstOrDefault(l => l.TryGetControllerInfo(serial, out var ci) && ci.ip != null)
                    ?? throw new ControllerNotConnectedException("Controller currently not (yet) connected to server. Server restarted a few moments ago?");
        }

        public static void OpenDoor(byte[] serial, ushort timeout) =>
            ListenerFor(serial).OpenDoor(serial, new OpenDoorReq { timeout = timeout });

        public static void OpenDoorExt(byte[] serial, ushort openTime, byte gate) =>
            ListenerFor(serial).OpenDoorExt(serial, new OpenDoorExtReq { time = openTime, gate = gate });

        public static byte[] GetPublicDataBytes(byte[] serial) => ListenerFor(serial).GetPublicDataBytes(serial);

        public static void SetPublicDataBytes(byte[] serial, byte[] pubData) => ListenerFor(serial).SetPublicDataBytes(serial, pubData);

        /// <summary>
        /// Gives a controller that has not sent anything yet (e.g. just after the server started)
        /// three seconds to do so.
        /// </summary>
        public static bool TryGetControllerInfo_WithRetry(byte[] serial, out ControllerInfo ci)
        {
            for (int attempt = 0; ; attempt++)
            {
                lock (listeners)
                    foreach (var listener in listeners)
                        if (listener.TryGetControllerInfo(serial, out ci) && ci.ip != null)
                            return true;
                if (attempt == 3)
                {
                    ci = null;
                    return false;
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Every listener knows all controllers of the database; a controller's entry is taken from
        /// the listener it talked to last.
        /// </summary>
        public static IEnumerable<ControllerInfo> GetAllControllersInfos()
        {
            lock (listeners)
                return listeners.SelectMany(l => l.GetControllerInfos())
                    .GroupBy(ci => ci.serialnr, new ArrayEqualityComparer<byte>())
                    .Select(g => g.OrderByDescending(ci => ci.lastmsgtime).First())
                    .ToList();
        }

        public static void UpdateControllerInfos(List<controller> controllers)
        {
            lock (listeners)
                foreach (var listener in listeners)
                    listener.UpdateControllerInfos(controllers);
        }
    }
}
