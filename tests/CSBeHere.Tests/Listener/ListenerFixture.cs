using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using brironex;
using OutsideHosts;

namespace CSBeHere.Tests.Listener
{
    /// <summary>
    /// The server's UDP listener on a free port of 127.0.0.1 (started as CSBeHereService starts it),
    /// the bug tracker stand-in at the test config's BugTrackerUrl, a mail server stand-in, and the
    /// server's event log in a folder of its own (Mono's local event log).
    /// </summary>
    public class ListenerFixture : IDisposable
    {
        public int Port { get; } = FreePort();
        public BugTrackerStandIn BugTracker { get; } = new BugTrackerStandIn();
        public SmtpStandIn Smtp { get; } = new SmtpStandIn();
        public int SmtpPort { get; } = FreePort();

        public ListenerFixture()
        {
            if (Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE") == null)
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), "csbehere-eventlog-" + Guid.NewGuid().ToString("N")));
            BugTracker.Start(46539);
            Smtp.Start(SmtpPort);
            LantavexCommunication.StartListener(new IPEndPoint(IPAddress.Loopback, Port));
        }

        static int FreePort()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// The server's event log entries that contain the text.
        /// </summary>
        public string[] EventLogEntries(string text) =>
            new EventLog("Application").Entries.Cast<EventLogEntry>().Select(e => e.Message).Where(m => m.Contains(text)).ToArray();

        public void Dispose()
        {
            LantavexCommunication.StopListeners();
            BugTracker.Stop();
            Smtp.Stop();
        }
    }
}
