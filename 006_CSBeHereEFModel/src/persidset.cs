/*
 * Describes one numbering set of external person identifiers: a name, an extid text and the persid
 * rows issued in it. The constructor starts persids as an empty HashSet, so rows can be added to a
 * new set at once. Sets are matched by persidsetid through KeyEquals and GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A numbering set of external person ids (one per outside system).
    /// </summary>
    public class persidset : BaseModel, IKeyEquatable<persidset>, IComparableByKey<persidset> 
    {
        public persidset()
        {
            // Without this line persids would be null on a new instance and persids.Add would
            // throw. The setter still lets the collection be replaced by another one.
            this.persids = new HashSet<persid>();
        }
    
        #region Primitive Properties
    
        private int _persidsetid;
        private string _name;
        private string _extid;
        private ICollection<persid> _persids;
        public int persidsetid
        {
            get { return _persidsetid; }
            set { this.SetProperty(ref _persidsetid, value, "persidsetid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public string extid
        {
            get { return _extid; }
            set { this.SetProperty(ref _extid, value, "extid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual ICollection<persid> persids
        {
            get { return _persids; }
            set { this.SetProperty(ref _persids, value, "persids"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(persidset other)
        {
            // other must not be null. Sets that share persidsetid are equal even when their name
            // or extid differs.
            return persidsetid == other.persidsetid;
        }
    
        public Expression<Func<persidset, bool>> GetKeyComparer()
        {
            return other => persidsetid == other.persidsetid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
