using System;
using CSBeHereSrvAccess.CSBeHereAccessReference;

namespace CSBeHereWEB.Controllers
{
    public partial class LoginController
    {
        /// <summary>
        /// The server's licence (asked as a terminal, before the person is known): null while it
        /// is valid, else the message.
        /// </summary>
        private string CheckLicense(CSBeHereWEB.Models.LoginVM model)
        {
            var client = new CSBeHereAccessClient("Terminal");
            try
            {
                var validTo = client.LicenseValidTo();
                client.Close();
                return validTo != null && validTo >= DateTime.Today ? null : "Licence není aktivována.";
            }
            catch (Exception e)
            {
                client.Abort();
                return "Licenci nelze ověřit: " + e.Message;
            }
        }
    }
}
