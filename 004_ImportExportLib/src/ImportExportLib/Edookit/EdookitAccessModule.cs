/*
 * Wraps HTTP GET and POST calls to a remote XML API under /api/dochazka/v2/, signing each request
 * and checking the reply before its body is returned. CreateRequest builds the URI from the base
 * URL given to the constructor and adds client, time and auth headers. The auth value is the user
 * sign joined by a colon to an HMAC-SHA1 hex digest from createAuthToken over method, path,
 * timestamp and user password. get and post set the HTTP method, send the request on a new
 * HttpClient, then run ValidateResponse, which throws on a non-success status or on an
 * unacceptable version header. Utf8StringWriter lets XML written through it declare UTF-8.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.XPath;
using Semver;

namespace ImportExportLib.Edookit
{
    public class EdookitAccess
    {
        // Semver of edookit client version with which we think we are compatible
        private static readonly SemVersion CLIENT_VERSION = new SemVersion(2, 9, 0);
        // client identifier that is passed down to edookit
        private static readonly string IDENT = "YOUR_CLIENT_ID";
        private static readonly string secret = "YOUR_API_SECRET";
        /// <summary>
        /// Joined to the API path by plain concatenation, so a base ending in a host name gives
        /// base + /api/dochazka/v2/ + fun.
        /// </summary>
        private string url;
        private string userSign;
        private string userPass;
        public EdookitAccess(string aurl, string auserSign, string auserPass)
        {
            this.url = aurl;
            this.userSign = auserSign;
            this.userPass = auserPass;
        }
        /// <summary>
        /// Signs method, path, timestamp and password joined by '+', e.g.
        /// GET+/api/dochazka/v2/zaci+&lt;timestamp&gt;+&lt;password&gt;, and renders the hash as
        /// uppercase hex, two characters per byte, 40 characters for SHA-1.
        /// </summary>
        private static string createAuthToken(string secret, string method, string path, string timestamp, string userPass){
            var encoding = Encoding.Default;
            var plaintext = $"{method}+{path}+{timestamp}+{userPass}";
            var plainbytes = encoding.GetBytes(plaintext);
            var hmac = new HMACSHA1(encoding.GetBytes(secret));
            hmac.TransformFinalBlock(plainbytes, 0, plainbytes.Length);
            return string.Concat(hmac.Hash.Select(b => b.ToString("X2")));
        }
        private HttpRequestMessage CreateRequest(string fun, string method) {
            var aurl = "/api/dochazka/v2/" + fun;
            // Formatted once at millisecond precision because the same string is both signed and
            // sent in the time header; a second DateTime.Now call could differ.
            var currentDate = DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss.fff");
            // Only the path below the base URL is signed, not the base URL itself.
            var authToken = userSign + ":" + createAuthToken(secret, method, aurl, currentDate, userPass);
            HttpRequestMessage request = new HttpRequestMessage();
            request.RequestUri = new Uri(url + aurl);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
            request.Headers.Add("com.edookit.Client", IDENT);
            request.Headers.Add("com.edookit.Auth", authToken);
            request.Headers.Add("com.edookit.Time", currentDate);
            return request;
        }
        private void ValidateResponse(HttpResponseMessage response)
        {
            // Check that response is ok
            if(!response.IsSuccessStatusCode)
                throw new Exception(response.ReasonPhrase);
            
            // Check version compatibility
            var vHeader = response.Headers.SingleOrDefault(h => h.Key == "com.edookit.Version").Value;
            if (vHeader == null)
                throw new Exception($"Response does not contain header com.edookit.Version");
            // Exactly one value is accepted. With CLIENT_VERSION 2.9.0, the values 2.9.3 and
            // 2.12.0 pass, 2.8.5 fails on the minor and 3.0.0 on the major.
            switch (vHeader.Count()) {
                case 0:
                    throw new Exception($"Response contains no headers com.edookit.Version");
                case 1:
                    string vString = vHeader.Single(); 
                    SemVersion v;
                    try {
                        v = SemVersion.Parse(vString);
                    }
                    catch(Exception e) {
                        throw new Exception($"Incompatible version string " + vString + " - cannot parse!\n" + e.Message);
                    }
                    if (v.Major != CLIENT_VERSION.Major)
                        throw new Exception($"Incompatible version string " + vString + " - different major");
                    if (v.Minor < CLIENT_VERSION.Minor)
                        throw new Exception($"Incompatible version string " + vString + " - lower minor");
                    break;
                default:
                    throw new Exception($"Response contains too many headers com.edookit.Version");
            }

        }
        
        /// <summary>
        /// fun is the path below the API root, e.g. "zaci"; the body is returned only after
        /// ValidateResponse passes, otherwise its exception propagates to the caller.
        /// </summary>
        public async Task<string> get(string fun) {
            var request = CreateRequest(fun, "GET");
            request.Method = HttpMethod.Get;
            // Send the request and get response.  
            HttpClient client = new HttpClient();
            HttpResponseMessage response = await client.SendAsync(request);
            ValidateResponse(response);
            
            return await response.Content.ReadAsStringAsync();
        }
        /// <summary>
        /// data is sent as UTF-8 XML content; the reply goes through the same checks as in get.
        /// </summary>
        public async Task<string> post(string fun, string data) {
            var request = CreateRequest(fun, "POST");
            request.Method = HttpMethod.Post;
            request.Content = new StringContent(data, Encoding.UTF8, "application/xml");
            HttpClient client = new HttpClient();
            HttpResponseMessage response = await client.SendAsync(request);
            ValidateResponse(response);

            return await response.Content.ReadAsStringAsync();
        }
    }
    /// <summary>
    /// StringWriter reports UTF-16 by default, so XDocument.Save would write encoding utf-16 in the
    /// XML declaration; this override makes it write utf-8 instead.
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
