/*
 * Holds one log entry for a mail tied to a vacation record: the mail id, the vacation id, the send
 * time and an error text, with references to both the mail and the vacation. Identity is logid
 * alone. KeyEquals checks it in memory and GetKeyComparer returns the same test as an expression
 * tree, so the two must stay in step.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personmaillog_blockpresence : BaseModel, IKeyEquatable<personmaillog_blockpresence>, IComparableByKey<personmaillog_blockpresence> 
    {
        #region Primitive Properties
    
        private int _logid;
        private int _personmailid;
        /// <summary>
        /// vacationid is a non-nullable int, so every entry carries a vacation id, and it stays at
        /// the default 0 if never set.
        /// </summary>
        private int _vacationid;
        private System.DateTime _senddatetime;
        /// <summary>
        /// senderror stores whatever text callers give it, null included.
        /// </summary>
        private string _senderror;
        private personmail _personmail;
        private vacation _vacation;
        public int logid
        {
            get
            {
                return _logid;
            }
            set
            {
                this.SetProperty(ref _logid, value, "logid");
            }
        }
        public int personmailid
        {
            get
            {
                return _personmailid;
            }
            set
            {
                this.SetProperty(ref _personmailid, value, "personmailid");
            }
        }
        public int vacationid
        {
            get
            {
                return _vacationid;
            }
            set
            {
                this.SetProperty(ref _vacationid, value, "vacationid");
            }
        }
        public System.DateTime senddatetime
        {
            get
            {
                return _senddatetime;
            }
            set
            {
                this.SetProperty(ref _senddatetime, value, "senddatetime");
            }
        }
        public string senderror
        {
            get
            {
                return _senderror;
            }
            set
            {
                this.SetProperty(ref _senderror, value, "senderror");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual personmail personmail
        {
            get
            {
                return _personmail;
            }
            set
            {
                this.SetProperty(ref _personmail, value, "personmail");
            }
        }
        /// <summary>
        /// Setting vacation does not set vacationid, nor the reverse, and the same holds for
        /// personmail and personmailid.
        /// </summary>
        public virtual vacation vacation
        {
            get
            {
                return _vacation;
            }
            set
            {
                this.SetProperty(ref _vacation, value, "vacation");
            }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// personmailid and vacationid are not compared, so two entries with logid 9 are equal even
        /// for different mails. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(personmaillog_blockpresence other)
        {
            return logid == other.logid;
        }
    
        public Expression<Func<personmaillog_blockpresence, bool>> GetKeyComparer()
        {
            return other => logid == other.logid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
