/*
 * Stores one inner exception of a logged exception: an int key, the owning log's number, a
 * message, a text field and a reference to the owning exceptionlog row. Rows are matched by
 * innerexceptionlogid alone, in memory by KeyEquals and in queries by the expression from
 * GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// An inner exception of a logged exception.
    /// </summary>
    public class innerexceptionlog : BaseModel, IKeyEquatable<innerexceptionlog>, IComparableByKey<innerexceptionlog> 
    {
        #region Primitive Properties
    
        private int _innerexceptionlogid;
        private int _exceptionlogid;
        private string _msg;
        /// <summary>
        /// The string property exceptionlog and the navigation exceptionlog1 are separate members
        /// kept in separate fields. This text is not the related row; that row is reached through
        /// exceptionlog1 and exceptionlogid.
        /// </summary>
        private string _exceptionlog;
        private exceptionlog _exceptionlog1;
        public int innerexceptionlogid
        {
            get { return _innerexceptionlogid; }
            set { this.SetProperty(ref _innerexceptionlogid, value, "innerexceptionlogid"); }
        }
        public int exceptionlogid
        {
            get { return _exceptionlogid; }
            set { this.SetProperty(ref _exceptionlogid, value, "exceptionlogid"); }
        }
        public string msg
        {
            get { return _msg; }
            set { this.SetProperty(ref _msg, value, "msg"); }
        }
        public string exceptionlog
        {
            get { return _exceptionlog; }
            set { this.SetProperty(ref _exceptionlog, value, "exceptionlog"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual exceptionlog exceptionlog1
        {
            get { return _exceptionlog1; }
            set { this.SetProperty(ref _exceptionlog1, value, "exceptionlog1"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(innerexceptionlog other)
        {
            // Unsaved rows that still hold the int default of 0 all count as equal to one another.
            return innerexceptionlogid == other.innerexceptionlogid;
        }
    
        public Expression<Func<innerexceptionlog, bool>> GetKeyComparer()
        {
            return other => innerexceptionlogid == other.innerexceptionlogid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
