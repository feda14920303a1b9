/*
 * View models of the login pages. Password recovery takes two steps: RecoveryModel gives the
 * person of a login e-mail a new login token and mails a link built from it, and
 * RecoveryPasswordModel finds the person by that token, sets the password and clears the token, so
 * a link works once. Both report through Message or ErrorMessage.
 */
using CSBeHereEFModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace CSBeHereWEB.Models
{
    public class LoginVM
    {
        [Required]
        public string nick { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }
    }

    /// <summary>
    /// A forgotten password: a link with a new login token goes to the person's login e-mail.
    /// </summary>
    public class RecoveryModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }

        public string Message { get; set; }

        public string ErrorMessage { get; set; }

        public void SendEmail(bool isValid, Func<string, string> buildLink)
        {
            // isValid comes from the caller; when false only ErrorMessage is set and nothing is
            // sent.
            if (!isValid)
            {
                ErrorMessage = "Zadejte platnou e-mailovou adresu.";
                return;
            }
            using (var ctx = new CsbehereDbContext())
            {
                // Only an address marked loginmanagement qualifies; the first match is taken if
                // several do.
                var mail = ctx.personmails.FirstOrDefault(pm => pm.mail == Email && pm.loginmanagement);
                if (mail != null)
                {
                    mail.person.GenerateLoginToken();
                    // The token is saved before the mail is sent, so a failed send still leaves
                    // the old token replaced.
                    ctx.SaveChanges();
                    // Single throws unless exactly one SMTP settings row exists.
                    var smtp = ctx.smtpsettings.Single();
                    using (var client = smtp.CreateClient())
                    {
                        var message = smtp.GetMessage(mail.mail);
                        message.Subject = "CSBeHere: obnovení hesla";
                        message.Body = "Nové heslo nastavíte na adrese " + buildLink(mail.person.logintoken);
                        client.Send(message);
                    }
                }
            }
            // Set whether or not the address was found, so the page reads the same for registered
            // and unknown addresses.
            Message = "Je-li adresa registrována, byl na ni odeslán odkaz pro nastavení nového hesla.";
        }
    }

    public class RecoveryPasswordModel
    {
        public RecoveryPasswordModel()
        {
        }

        public RecoveryPasswordModel(string token)
        {
            Token = token;
        }

        [Required]
        public string Token { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        /// <summary>
        /// Validation fails when the two entries differ.
        /// </summary>
        [Compare(nameof(Password))]
        [DataType(DataType.Password)]
        public string ConfirmPassword { get; set; }

        public string Message { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Sets the password of the token's person; the token is spent.
        /// </summary>
        public void TryChangePassword(bool isValid)
        {
            if (!isValid)
            {
                ErrorMessage = "Hesla se neshodují nebo chybí.";
                return;
            }
            using (var ctx = new CsbehereDbContext())
            {
                var person = ctx.persons.SingleOrDefault(p => p.logintoken == Token);
                if (person == null)
                {
                    ErrorMessage = "Odkaz pro obnovení hesla již neplatí.";
                    return;
                }
                person.SetPassword(Password);
                // Clearing the token makes the same link fail next time with the expired-link
                // message.
                person.logintoken = null;
                ctx.SaveChanges();
            }
            Message = "Heslo bylo změněno, můžete se přihlásit.";
        }
    }
}

namespace CSBeHereWEB.Models.Shared
{
    public enum FilterDateType
    {
        Date,
        Range,
        Month,
        None
    }
}

namespace CSBeHereWEB.Models
{
    /// <summary>
    /// The roles overview: AccessInfo and MemberShipInfo hold the texts of roles[i] at index i.
    /// </summary>
    public class RolesModel
    {
        public System.Collections.Generic.List<role> roles { get; set; }
        public System.Collections.Generic.List<object> AccessInfo { get; set; }
        public System.Collections.Generic.List<object> MemberShipInfo { get; set; }
    }
}
