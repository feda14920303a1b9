using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using CSBeHereEFModel;

namespace MilaLio.Logging
{
    /// <summary>
    /// Writes exceptions to the exceptionlog table, each inner exception as an innerexceptionlog row.
    /// When the database cannot take it, the exception goes to the trace output.
    /// </summary>
    public static class ExceptionLogging
    {
        /// <summary>
        /// On the UI thread the write runs in the background, so the window does not wait for the
        /// database.
        /// </summary>
        public static void LogHandledException(Exception ex, bool uiThread)
        {
            if (uiThread)
                Task.Run(() => Write(ex));
            else
                Write(ex);
        }

        public static void LogUnhandledException(Exception ex)
        {
            Write(ex);
        }

        private static void Write(Exception ex)
        {
            try
            {
                var assembly = Assembly.GetEntryAssembly() ?? typeof(ExceptionLogging).Assembly;
                var fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
                var log = new exceptionlog
                {
                    exdatetime = DateTime.Now,
                    msg = ex.Message,
                    exceptionlog1 = ex.ToString(),
                    computername = Environment.MachineName,
                    assemblyversion = assembly.GetName().Version?.ToString(),
                    fileversion = fvi.FileVersion,
                    productversion = fvi.ProductVersion
                };
                for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    log.innerexceptionlogs.Add(new innerexceptionlog { msg = inner.Message, exceptionlog = inner.ToString() });
                using (var ctx = new CsbehereDbContext())
                {
                    ctx.exceptionlogs.Add(log);
                    ctx.SaveChanges();
                }
            }
            catch (Exception logex)
            {
                Trace.TraceError("exception not logged ({0}): {1}", logex.Message, ex);
            }
        }
    }
}
