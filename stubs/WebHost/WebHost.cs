// Stands in for IIS, the web site's host: Debian's xsp4 does not start with Mono 6.8. It makes the
// site's ASP.NET application domain (ApplicationHost) and there serves an HttpListener on the given
// address, handing each request to HttpRuntime through a worker request over the listener's context.
//   mono WebHost.exe <site folder> http://127.0.0.1:43540/
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    public class Host : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", Path.GetFullPath(args[0]));
            host.Start(args[1]);
            Console.WriteLine("Listening on " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public override object InitializeLifetimeService() => null;

        public void Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Process(context));
                }
            }) { IsBackground = true }.Start();
        }

        static void Process(HttpListenerContext context)
        {
            var request = new ListenerWorkerRequest(context);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
        }
    }

    class ListenerWorkerRequest : SimpleWorkerRequest
    {
        readonly HttpListenerContext _context;
        readonly MemoryStream _body = new MemoryStream();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            _context = context;
        }

        public override string GetFilePath() => Uri.UnescapeDataString(_context.Request.Url.AbsolutePath);
        public override string GetPathInfo() => "";
        public override string GetFilePathTranslated() => Path.Combine(GetAppPathTranslated(), GetFilePath().TrimStart('/'));
        public override string GetHttpVerbName() => _context.Request.HttpMethod;
        public override string GetHttpVersion() => "HTTP/" + _context.Request.ProtocolVersion;
        public override string GetRawUrl() => _context.Request.RawUrl;
        public override string GetServerName() => _context.Request.Url.Host;
        public override string GetRemoteAddress() => _context.Request.RemoteEndPoint.Address.ToString();
        public override int GetRemotePort() => _context.Request.RemoteEndPoint.Port;
        public override string GetLocalAddress() => _context.Request.LocalEndPoint.Address.ToString();
        public override int GetLocalPort() => _context.Request.LocalEndPoint.Port;
        public override string GetKnownRequestHeader(int index) => _context.Request.Headers[GetKnownRequestHeaderName(index)];
        public override string GetUnknownRequestHeader(string name) => _context.Request.Headers[name];

        public override string[][] GetUnknownRequestHeaders() =>
            _context.Request.Headers.AllKeys.Where(k => GetKnownRequestHeaderIndex(k) < 0).Select(k => new[] { k, _context.Request.Headers[k] }).ToArray();

        public override byte[] GetPreloadedEntityBody() => null;
        public override bool IsEntireEntityBodyIsPreloaded() => false;
        public override int ReadEntityBody(byte[] buffer, int size) => _context.Request.InputStream.Read(buffer, 0, size);

        public override void SendStatus(int statusCode, string statusDescription)
        {
            _context.Response.StatusCode = statusCode;
            _context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value) => SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (name != "Content-Length" && name != "Transfer-Encoding" && name != "Connection" && name != "Keep-Alive")
                _context.Response.Headers.Add(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length) => _body.Write(data, 0, length);

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[length];
                _body.Write(buffer, 0, file.Read(buffer, 0, (int)length));
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length) => throw new NotSupportedException();

        public override void FlushResponse(bool finalFlush)
        {
        }

        public override void EndOfRequest()
        {
            try
            {
                _context.Response.ContentLength64 = _body.Length;
                _body.WriteTo(_context.Response.OutputStream);
                _context.Response.Close();
            }
            catch (Exception)
            {
                _context.Response.Abort();
            }
            Done.Set();
        }
    }
}
