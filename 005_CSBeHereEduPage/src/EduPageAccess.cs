/*
 * Talks to a school's EduPage API over HTTP. ReadBaseData downloads the base data of classes,
 * teachers and students as XML and deserializes it into basedata. WriteBeeps turns authentication
 * records into beeps XML and posts it. Both build the endpoint from ApiUrl, pass apikey and a cmd
 * in the query string, and open a new HttpClient for each call. WriteBeeps returns only when the
 * service reports status OK and throws otherwise.
 */
using System.Xml.Serialization;
using CSBeHereEFModel;
using ImportExportLib;
using System.IO;
using System.Xml;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Configuration;

namespace CSBeHereEduPage
{
    public class EduPageAccess
    {
        /// <summary>
        /// The API address, from appSetting EduPageUrl in which {0} stands for edupage_name.
        /// </summary>
        private static string ApiUrl(EduPageSetting edupagectx) =>
            string.Format(ConfigurationManager.AppSettings["EduPageUrl"] ?? "https://{0}.edupage.org/eduapi", edupagectx.edupage_name);

        public async static Task<basedata> ReadBaseData(EduPageSetting edupagectx)
        {
            using (HttpClient cl = new HttpClient())
            using (var resp = await cl.GetAsync($"{ApiUrl(edupagectx)}?apikey={edupagectx.apikey}&cmd=getbasedata"))
            using (var t = await resp.Content.ReadAsStreamAsync())
            {
                // The body must be basedata XML; anything else makes Deserialize throw
                // InvalidOperationException.
                var ser = new XmlSerializer(typeof(basedata));
                return (basedata)ser.Deserialize(t);
            }
        }

        public async static Task<string> WriteBeeps(EduPageSetting edupagectx, IEnumerable<IAuthentication> auths)
        {
            // Each authentication becomes one beep, and the ID prefix decides the role. With
            // StudentPrefix S, PersonID S123 gives studentid 123. An ID that matches neither
            // prefix gets neither attribute, because XmlSerializer leaves null attributes out. A
            // missing device ID is written as 0 after the fixed prefix.
            beeps beeps = new beeps { items = auths.Select(a => new beep { 
                time = a.Time.ToString("yyyy-MM-dd HH:mm:ss"), 
                device = $"LANTAVEX." + a.AuthentDeviceID.GetValueOrDefault().ToString(),
                studentid = (a.PersonID.StartsWith(edupagectx.StudentPrefix) ? a.PersonID.Substring(edupagectx.StudentPrefix.Length) : null),
                teacherid = (a.PersonID.StartsWith(edupagectx.TeacherPrefix) ? a.PersonID.Substring(edupagectx.TeacherPrefix.Length) : null),
                type = a.IsEntry ? "entrance" : "exit"
            }).ToArray() };
            StringWriter sw = new StringWriter();
            // The XML declaration is dropped, and the empty namespace list below stops xmlns
            // attributes, so the form field holds only the beeps element.
            XmlWriter xw = XmlWriter.Create(sw, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true });
            var ser = new XmlSerializer(typeof(beeps));
            ser.Serialize(xw, beeps, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
            string data = sw.ToString();
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "data", data }
            });
            string x;
            using (HttpClient cl = new HttpClient())
            using (var resp = await cl.PostAsync($"{ApiUrl(edupagectx)}?apikey={edupagectx.apikey}&cmd=postbeeps", content))
            {
                x = await resp.Content.ReadAsStringAsync();
            }
            // The reply is either plain text starting with Error, thrown as it is, or XML whose
            // root status attribute must read OK. The raw reply is returned on success.
            if (x.StartsWith("Error"))
                throw new ApplicationException(x);
            string s = XElement.Parse(x).Attribute("status").Value;
            if (s != "OK")
                throw new ApplicationException($"status should be OK, is \"{s}\"!");

            return x;
        }
    }
}
