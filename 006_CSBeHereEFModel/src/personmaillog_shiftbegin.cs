/*
 * Holds one log entry for a mail tied to a shift on a given date: the mail id, the shift id, the
 * shift date, the send time and an error text. The only reference it keeps is to the mail.
 * Identity is logid alone, checked by KeyEquals and by the expression from GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personmaillog_shiftbegin : BaseModel, IKeyEquatable<personmaillog_shiftbegin>, IComparableByKey<personmaillog_shiftbegin> 
    {
        #region Primitive Properties
    
        private int _logid;
        private int _personmailid;
        /// <summary>
        /// shiftid and shiftdate are plain values with no navigation reference in this class, so
        /// nothing here loads or checks the shift itself.
        /// </summary>
        private int _shiftid;
        private System.DateTime _shiftdate;
        /// <summary>
        /// The field, the property and the string passed to SetProperty all use the spelling
        /// sendatetime. Renaming one means renaming all three.
        /// </summary>
        private System.DateTime _sendatetime;
        private string _senderror;
        private personmail _personmail;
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
        public int shiftid
        {
            get
            {
                return _shiftid;
            }
            set
            {
                this.SetProperty(ref _shiftid, value, "shiftid");
            }
        }
        public System.DateTime shiftdate
        {
            get
            {
                return _shiftdate;
            }
            set
            {
                this.SetProperty(ref _shiftdate, value, "shiftdate");
            }
        }
        public System.DateTime sendatetime
        {
            get
            {
                return _sendatetime;
            }
            set
            {
                this.SetProperty(ref _sendatetime, value, "sendatetime");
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
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Neither shiftid nor shiftdate is compared, so two entries with logid 5 are equal even
        /// for different shifts or dates. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(personmaillog_shiftbegin other)
        {
            return logid == other.logid;
        }
    
        public Expression<Func<personmaillog_shiftbegin, bool>> GetKeyComparer()
        {
            // The expression reads this instance's logid when it is evaluated.
            return other => logid == other.logid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
