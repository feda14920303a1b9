/*
 * Holds one mail address of a person, keyed by personmailid and tied to the person by personid,
 * with a loginmanagement flag. It also offers a static check that a text is a single bare address.
 * Setters go through SetProperty, and key equality compares personmailid only.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using System.Net.Mail;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personmail : BaseModel, IKeyEquatable<personmail>, IComparableByKey<personmail> 
    {
        #region Primitive Properties
    
        private int _personmailid;
        private int _personid;
        private string _mail;
        private bool _loginmanagement;
        private person _person;
        public int personmailid
        {
            get { return _personmailid; }
            set { this.SetProperty(ref _personmailid, value, "personmailid"); }
        }
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public string mail
        {
            get { return _mail; }
            set { this.SetProperty(ref _mail, value, "mail"); }
        }
        public bool loginmanagement
        {
            get { return _loginmanagement; }
            set { this.SetProperty(ref _loginmanagement, value, "loginmanagement"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(personmail other)
        {
            return personmailid == other.personmailid;
        }
    
        public Expression<Func<personmail, bool>> GetKeyComparer()
        {
            return other => personmailid == other.personmailid;
        }
    
        #endregion
        #region Custom code
    
        /// <summary>
        /// The text is one plain mail address.
        /// </summary>
        public static bool ValidateEmailAdress(string mail)
        {
            // Needed before parsing, since MailAddress throws ArgumentNullException or
            // ArgumentException on null or empty text, which the catch below would not take.
            if (string.IsNullOrWhiteSpace(mail))
                return false;
            try
            {
                // A text with a display name before an address in angle brackets still parses, but
                // Address then holds only the bracketed part, so the comparison fails and the text
                // is rejected.
                return new MailAddress(mail).Address == mail.Trim();
            }
            catch (FormatException)
            {
                // Text MailAddress cannot parse counts as invalid instead of throwing to the
                // caller.
                return false;
            }
        }
    
        #endregion
    }
}
