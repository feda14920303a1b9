using System;
using System.Net;
using System.ServiceModel.Security;
using System.Text;
using CSBeHereSrvAccess.CSBeHereAccessReference;

namespace CSBeHereWEB.Controllers
{
    public partial class LoginController
    {
        /// <summary>
        /// The server's licence, asked with the login's credentials: null while it is valid, else
        /// the message. Credentials the server refuses (Mono answers them with the HTTP 401) are left
        /// to the password check.
        /// </summary>
        private string CheckLicense(CSBeHereWEB.Models.LoginVM model)
        {
            var client = new CSBeHereAccessClient();
            client.ClientCredentials.UserName.UserName = Convert.ToBase64String(Encoding.Unicode.GetBytes(model.nick));
            client.ClientCredentials.UserName.Password = Convert.ToBase64String(Encoding.Unicode.GetBytes(model.Password));
            try
            {
                var validTo = client.LicenseValidTo();
                client.Close();
                return validTo != null && validTo >= DateTime.Today ? null : "Licence není aktivována.";
            }
            catch (Exception e) when (e is MessageSecurityException || (e as WebException)?.Response is HttpWebResponse { StatusCode: HttpStatusCode.Unauthorized })
            {
                client.Abort();
                return null;
            }
            catch (Exception e)
            {
                client.Abort();
                return "Licenci nelze ověřit: " + e.Message;
            }
        }
    }
}
