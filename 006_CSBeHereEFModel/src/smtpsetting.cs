/*
 * Holds one mail server setting and builds System.Net.Mail objects from it. CreateClient makes a
 * new SmtpClient from host, port and the SSL flag, and adds credentials only when a user name is
 * set. GetMessage makes a MailMessage from the configured sender to one address. Neither method
 * stores what it returns, so each call gives new objects.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using System.Net;
    using System.Net.Mail;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// The mail server the system sends through.
    /// </summary>
    public class smtpsetting : BaseModel, IKeyEquatable<smtpsetting>, IComparableByKey<smtpsetting> 
    {
        #region Primitive Properties
    
        private int _smtpsettingid;
        private string _host;
        private int _port;
        /// <summary>
        /// Copied into each client when CreateClient runs, so a later change does not reach clients
        /// already made.
        /// </summary>
        private bool _enablessl;
        private string _username;
        private string _password;
        private string _fromaddress;
        private string _fromname;
        public int smtpsettingid
        {
            get { return _smtpsettingid; }
            set { this.SetProperty(ref _smtpsettingid, value, "smtpsettingid"); }
        }
        public string host
        {
            get { return _host; }
            set { this.SetProperty(ref _host, value, "host"); }
        }
        public int port
        {
            get { return _port; }
            set { this.SetProperty(ref _port, value, "port"); }
        }
        public bool enablessl
        {
            get { return _enablessl; }
            set { this.SetProperty(ref _enablessl, value, "enablessl"); }
        }
        public string username
        {
            get { return _username; }
            set { this.SetProperty(ref _username, value, "username"); }
        }
        public string password
        {
            get { return _password; }
            set { this.SetProperty(ref _password, value, "password"); }
        }
        public string fromaddress
        {
            get { return _fromaddress; }
            set { this.SetProperty(ref _fromaddress, value, "fromaddress"); }
        }
        public string fromname
        {
            get { return _fromname; }
            set { this.SetProperty(ref _fromname, value, "fromname"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(smtpsetting other)
        {
            return smtpsettingid == other.smtpsettingid;
        }
    
        public Expression<Func<smtpsetting, bool>> GetKeyComparer()
        {
            return other => smtpsettingid == other.smtpsettingid;
        }
    
        #endregion
        #region Custom code
    
        /// <summary>
        /// With a null or empty username, Credentials stay null and password is ignored; otherwise
        /// password is passed as it is, even when null. SmtpClient is IDisposable, and the caller
        /// owns the returned instance.
        /// </summary>
        public SmtpClient CreateClient()
        {
            return new SmtpClient(host, port)
            {
                EnableSsl = enablessl,
                Credentials = string.IsNullOrEmpty(username) ? null : new NetworkCredential(username, password)
            };
        }
    
        /// <summary>
        /// An empty message from the configured sender to the given address.
        /// </summary>
        public MailMessage GetMessage(string to)
        {
            // MailAddress throws when fromaddress or to is null, empty or not a valid address, so
            // a bad setting fails here, before any send. A null fromname gives a sender with no
            // display name.
            return new MailMessage(new MailAddress(fromaddress, fromname), new MailAddress(to));
        }
    
        #endregion
    }
}
