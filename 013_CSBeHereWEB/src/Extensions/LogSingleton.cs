/*
 * Keeps one process-wide in-memory list of log strings, created on first use by Instance with
 * double-checked locking. AddLog appends under a shared lock and trims the list, while GetLogs
 * hands out the collection itself rather than a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace CSBeHereWEB.Extensions
{
    public sealed class LogSingleton
    {
        private LogSingleton()
        {

        }
        private static LogSingleton instance = null;
        private static readonly object _lock = new object();
        private SynchronizedCollection<string> loggers = new SynchronizedCollection<string>();

        public void AddLog(string log)
        {
            lock (_lock)
            {
                loggers.Add(log);
                // Once 2101 entries exist, the list is replaced by its newest 1900 (the oldest 201
                // are skipped), so trimming happens in batches rather than on every add.
                if (loggers.Count > 2100)
                {
                    loggers = new SynchronizedCollection<string>(loggers.Skip(Math.Max(0, loggers.Count() - 1900)));
                }
            }
        }

        public SynchronizedCollection<string> GetLogs()
        {
            return loggers;
        }

        public static LogSingleton Instance {
            get
            {
                if (instance == null)
                {
                    lock (_lock)
                    {
                        if (instance == null)
                        {
                            instance = new LogSingleton();
                        }
                    }
                }
                return instance;
            }
        } 

    }
}
