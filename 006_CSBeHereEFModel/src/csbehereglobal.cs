/*
 * Installation-wide settings kept as one entity: a database version number, two optional numbers
 * cid and lid, the id of a default person key category with its navigation, the allowwiegand26
 * switch and four signal bytes. Every property is stored through SetProperty. Rows are told apart
 * only by csbehereglobalid.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// The one row of installation-wide settings.
    /// </summary>
    public class csbehereglobal : BaseModel, IKeyEquatable<csbehereglobal>, IComparableByKey<csbehereglobal> 
    {
        #region Primitive Properties
    
        private int _csbehereglobalid;
        /// <summary>
        /// Plain int with no range check here, so any value, including 0 or a negative one, is
        /// accepted.
        /// </summary>
        private int _dbversion;
        /// <summary>
        /// Nullable together with lid, so an unset value reads as null rather than 0.
        /// </summary>
        private System.Nullable<int> _cid;
        private System.Nullable<int> _lid;
        /// <summary>
        /// Not nullable, so a settings row always names a category id. personkeycat is the
        /// navigation for the same link.
        /// </summary>
        private int _defaultpersonkeycatid;
        private bool _allowwiegand26;
        /// <summary>
        /// This and the next three signals are bytes, so each holds 0 to 255. Nothing here
        /// restricts them further.
        /// </summary>
        private byte _successsignal;
        private byte _failuresignal;
        private byte _corruptedsignal;
        private byte _unknownsignal;
        private personkeycat _personkeycat;
        public int csbehereglobalid
        {
            get { return _csbehereglobalid; }
            set { this.SetProperty(ref _csbehereglobalid, value, "csbehereglobalid"); }
        }
        public int dbversion
        {
            get { return _dbversion; }
            set { this.SetProperty(ref _dbversion, value, "dbversion"); }
        }
        public System.Nullable<int> cid
        {
            get { return _cid; }
            set { this.SetProperty(ref _cid, value, "cid"); }
        }
        public System.Nullable<int> lid
        {
            get { return _lid; }
            set { this.SetProperty(ref _lid, value, "lid"); }
        }
        public int defaultpersonkeycatid
        {
            get { return _defaultpersonkeycatid; }
            set { this.SetProperty(ref _defaultpersonkeycatid, value, "defaultpersonkeycatid"); }
        }
        public bool allowwiegand26
        {
            get { return _allowwiegand26; }
            set { this.SetProperty(ref _allowwiegand26, value, "allowwiegand26"); }
        }
        public byte successsignal
        {
            get { return _successsignal; }
            set { this.SetProperty(ref _successsignal, value, "successsignal"); }
        }
        public byte failuresignal
        {
            get { return _failuresignal; }
            set { this.SetProperty(ref _failuresignal, value, "failuresignal"); }
        }
        public byte corruptedsignal
        {
            get { return _corruptedsignal; }
            set { this.SetProperty(ref _corruptedsignal, value, "corruptedsignal"); }
        }
        public byte unknownsignal
        {
            get { return _unknownsignal; }
            set { this.SetProperty(ref _unknownsignal, value, "unknownsignal"); }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Navigation for defaultpersonkeycatid. The two members are set independently.
        /// </summary>
        public virtual personkeycat personkeycat
        {
            get { return _personkeycat; }
            set { this.SetProperty(ref _personkeycat, value, "personkeycat"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Equality uses the row id only, so two settings objects with different values but the
        /// same id are key-equal. other must not be null.
        /// </summary>
        public bool KeyEquals(csbehereglobal other)
        {
            return csbehereglobalid == other.csbehereglobalid;
        }
    
        /// <summary>
        /// Query-ready form of KeyEquals. The instance's id is captured by reference and read when
        /// the expression runs.
        /// </summary>
        public Expression<Func<csbehereglobal, bool>> GetKeyComparer()
        {
            return other => csbehereglobalid == other.csbehereglobalid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
