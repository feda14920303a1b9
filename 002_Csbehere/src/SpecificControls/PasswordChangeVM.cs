using System;
using CSBeHereEFModel;
using CSBeHereSrvAccess;
using Csbehere.Properties;
using Lantavex.Base;

namespace Csbehere.SpecificControls
{
    /// <summary>
    /// Changes a person's password after checking the current one; the server connection then signs in with the new one.
    /// </summary>
    public class PasswordChangeVM : VMBase
    {
        public person Person { get; set; }

        public Action PasswordChangedCallback { get; set; }

        string error;
        public string Error
        {
            get => error;
            set => SetProperty(ref error, value);
        }

        public void ChangePassword(string oldPassword, string newPassword1, string newPassword2)
        {
            if (string.IsNullOrEmpty(newPassword1) || string.IsNullOrEmpty(newPassword2))
            {
                Error = Labels.NezadanaObeHesla;
                return;
            }
            if (newPassword1 != newPassword2)
            {
                Error = Labels.HeslaRuzna;
                return;
            }
            using (var ctx = new CsbehereDbContext())
            {
                var p = ctx.persons.Find(Person.personid);
                if (!p.IsPasswordValid(oldPassword))
                {
                    Error = "Současné heslo není správné.";
                    return;
                }
                p.SetPassword(newPassword1);
                ctx.SaveChanges();
            }
            CSBehereSrvConnection.Instance.DisconnectAll();
            CSBehereSrvConnection.Instance.Connect(Person.nick, newPassword1);
            PasswordChangedCallback?.Invoke();
        }
    }
}
