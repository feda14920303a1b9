// Common part of the stand-ins for outside services: an HttpListener on 127.0.0.1 that hands
// each request to the stand-in, one at a time, and records "METHOD /path?query" in Requests.
// HTTPS (for Škola OnLine) uses the self-signed certificate localhost.pfx (CN and IP 127.0.0.1);
// it is bound through the certificate field of Mono's HttpListener, so HTTPS works under Mono
// only, and clients must accept it through ServicePointManager.ServerCertificateValidationCallback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace OutsideHosts
{
    public abstract class StandInServer
    {
        private HttpListener _listener;

        public List<string> Requests { get; } = new List<string>();

        protected virtual bool Https => false;

        public void Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"{(Https ? "https" : "http")}://127.0.0.1:{port}/");
            if (Https)
            {
                var field = typeof(HttpListener).GetField("certificate", BindingFlags.NonPublic | BindingFlags.Instance)
                    ?? throw new PlatformNotSupportedException("HTTPS stand-ins need Mono's HttpListener");
                field.SetValue(listener, LoadCertificate());
            }
            listener.Start();
            _listener = listener;
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        private static X509Certificate2 LoadCertificate()
        {
            using (var s = typeof(StandInServer).Assembly.GetManifestResourceStream("OutsideHosts.localhost.pfx"))
            using (var m = new MemoryStream())
            {
                s.CopyTo(m);
                return new X509Certificate2(m.ToArray(), "");
            }
        }

        private void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                lock (this)
                {
                    Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                    Handle(context);
                }
            }
            catch (Exception ex)
            {
                Reply(context, 500, "text/plain", ex.Message);
            }
            finally
            {
                context.Response.Close();
            }
        }

        protected abstract void Handle(HttpListenerContext context);

        protected static string ReadBody(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding ?? Encoding.UTF8))
                return reader.ReadToEnd();
        }

        protected static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
