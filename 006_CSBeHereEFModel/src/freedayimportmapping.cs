/*
 * Maps a free-day type string to one free block category through freeblockcatid and its
 * navigation. Because the type string is the whole key, each type maps to at most one category in
 * this table.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Imported free days of this type go to this free block category everywhere.
    /// </summary>
    public class freedayimportmapping : BaseModel, IKeyEquatable<freedayimportmapping>, IComparableByKey<freedayimportmapping> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// Whole key of the mapping. Comparison uses ordinal, case-sensitive string ==.
        /// </summary>
        private string _freedaytype;
        private int _freeblockcatid;
        private freeblockcat _freeblockcat;
        public string freedaytype
        {
            get { return _freedaytype; }
            set { this.SetProperty(ref _freedaytype, value, "freedaytype"); }
        }
        public int freeblockcatid
        {
            get { return _freeblockcatid; }
            set { this.SetProperty(ref _freeblockcatid, value, "freeblockcatid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual freeblockcat freeblockcat
        {
            get { return _freeblockcat; }
            set { this.SetProperty(ref _freeblockcat, value, "freeblockcat"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Equality rests on freedaytype alone. Two mappings of the same type to different
        /// categories are key-equal. other must not be null.
        /// </summary>
        public bool KeyEquals(freedayimportmapping other)
        {
            return freedaytype == other.freedaytype;
        }
    
        /// <summary>
        /// Expression form of KeyEquals for queries.
        /// </summary>
        public Expression<Func<freedayimportmapping, bool>> GetKeyComparer()
        {
            return other => freedaytype == other.freedaytype;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
