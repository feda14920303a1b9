/*
 * Stores per-machine chip reader settings, a mode and a port string, keyed by the string
 * computername rather than by an integer id, so KeyEquals and GetKeyComparer compare names.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Settings of one client computer, by its machine name.
    /// </summary>
    public class computersetting : BaseModel, IKeyEquatable<computersetting>, IComparableByKey<computersetting> 
    {
        #region Primitive Properties
    
        private string _computername;
        private ChipReaderMode _chipreadermode;
        /// <summary>
        /// A free string that is not checked here against chipreadermode.
        /// </summary>
        private string _chipreaderport;
        public string computername
        {
            get { return _computername; }
            set { this.SetProperty(ref _computername, value, "computername"); }
        }
        public ChipReaderMode chipreadermode
        {
            get { return _chipreadermode; }
            set { this.SetProperty(ref _chipreadermode, value, "chipreadermode"); }
        }
        public string chipreaderport
        {
            get { return _chipreaderport; }
            set { this.SetProperty(ref _chipreaderport, value, "chipreaderport"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// String == is ordinal and case-sensitive, so "PC1" and "pc1" differ, while two null names
        /// compare equal. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(computersetting other)
        {
            return computername == other.computername;
        }
    
        /// <summary>
        /// The name is read from this instance when the predicate is evaluated.
        /// </summary>
        public Expression<Func<computersetting, bool>> GetKeyComparer()
        {
            return other => computername == other.computername;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
