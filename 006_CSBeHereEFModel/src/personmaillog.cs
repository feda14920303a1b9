/*
 * Holds one log entry for a person mail: the mail id, an authent device id, the send time and an
 * error text, plus a reference to the mail. Identity is personmaillogid alone, tested by KeyEquals
 * in memory and by the expression from GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personmaillog : BaseModel, IKeyEquatable<personmaillog>, IComparableByKey<personmaillog> 
    {
        #region Primitive Properties
    
        private int _personmaillogid;
        private int _personmailid;
        /// <summary>
        /// authentdeviceid is a plain int with no navigation reference in this class, unlike
        /// personmailid, which is paired with personmail.
        /// </summary>
        private int _authentdeviceid;
        /// <summary>
        /// senddatetime is not nullable, so an entry that is never set holds DateTime.MinValue.
        /// </summary>
        private System.DateTime _senddatetime;
        /// <summary>
        /// senderror stores whatever text callers give it, null included.
        /// </summary>
        private string _senderror;
        private personmail _personmail;
        public int personmaillogid
        {
            get
            {
                return _personmaillogid;
            }
            set
            {
                this.SetProperty(ref _personmaillogid, value, "personmaillogid");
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
        public int authentdeviceid
        {
            get
            {
                return _authentdeviceid;
            }
            set
            {
                this.SetProperty(ref _authentdeviceid, value, "authentdeviceid");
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
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Two entries with the same personmaillogid are equal even if one carries an error text
        /// and the other none. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(personmaillog other)
        {
            return personmaillogid == other.personmaillogid;
        }
    
        public Expression<Func<personmaillog, bool>> GetKeyComparer()
        {
            return other => personmaillogid == other.personmaillogid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
