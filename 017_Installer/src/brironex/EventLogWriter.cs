/*
 * Writes error and information entries to the Application event log under one fixed source, and
 * creates that source when it is absent. Every event log call in the class runs under one shared
 * lock.
 */
using System;
using System.Diagnostics;

namespace brironex
{
    static class EventLogWriter
    {
        const string sSource = "CSBeHere Server";

        /// <summary>
        /// The static constructor ensures the source exists before any member of the class is first
        /// used.
        /// </summary>
        static EventLogWriter()
        {
            EnsureEventSource();
        }

        static readonly object @lock = new object();

        public static void EnsureEventSource()
        {
            lock (@lock)
            {
                if (!EventLog.SourceExists(sSource))
                    EventLog.CreateEventSource(sSource, "Application");
            }
        }

        public static void WriteError(string err)
        {
            lock(@lock)
            {
                EventLog.WriteEntry(sSource, err,
                    EventLogEntryType.Error,
                    1, (short)1);
            }
        }

        public static void WriteInfo(string err)
        {
            lock (@lock)
            {
                EventLog.WriteEntry(sSource, err,
                    EventLogEntryType.Information,
                    1, (short)1);
            }
        }

        /// <summary>
        /// Appends the message of e and of each inner exception, one per line, to baseMessage with
        /// no separator. Example: outer "A" with inner "B" gives "A\nB\n".
        /// </summary>
        public static void WriteException(Exception e, string baseMessage = null)
        {
            string err = baseMessage ?? string.Empty;
            var x = e;
            while (x != null)
            {
                err += x.Message + "\n";
                x = x.InnerException;
            }

            WriteError(err);
        }
    }
}
