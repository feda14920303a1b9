/*
 * Maps a global setting name to a person group: the string key names the setting, persongroupid
 * holds the group's number and persongroup holds the group object itself. Rows are matched by the
 * setting name only, through KeyEquals in memory and through the expression from GetKeyComparer in
 * queries.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A class kept under a global setting name.
    /// </summary>
    public class globalpersongroup : BaseModel, IKeyEquatable<globalpersongroup>, IComparableByKey<globalpersongroup> 
    {
        #region Primitive Properties
    
        private string _globalpersongroupid;
        /// <summary>
        /// This setter passes only _persongroupid to SetProperty, so it doesn't itself replace the
        /// persongroup reference held in the separate field.
        /// </summary>
        private int _persongroupid;
        private persongroup _persongroup;
        public string globalpersongroupid
        {
            get { return _globalpersongroupid; }
            set { this.SetProperty(ref _globalpersongroupid, value, "globalpersongroupid"); }
        }
        public int persongroupid
        {
            get { return _persongroupid; }
            set { this.SetProperty(ref _persongroupid, value, "persongroupid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual persongroup persongroup
        {
            get { return _persongroup; }
            set { this.SetProperty(ref _persongroup, value, "persongroup"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(globalpersongroup other)
        {
            return globalpersongroupid == other.globalpersongroupid;
        }
    
        public Expression<Func<globalpersongroup, bool>> GetKeyComparer()
        {
            // The lambda captures this, so globalpersongroupid is read when the expression is
            // evaluated, not when it is built; changing the key afterwards changes what the
            // expression matches.
            return other => globalpersongroupid == other.globalpersongroupid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
