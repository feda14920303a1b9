/*
 * Stores one configuration for importing people from a DBF file: the file path, the persidset the
 * imported numbers belong to, a default team and a discarded team, and six optional chip formats.
 * Each property keeps its value in a backing field written through BaseModel's SetProperty under
 * the property's own name. There is no custom logic, and identity is stravne5settingsid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Settings of the Stravné 5 DBF import; the chip formats tell how each card column is read.
    /// </summary>
    public class Stravne5Settings : BaseModel, IKeyEquatable<Stravne5Settings>, IComparableByKey<Stravne5Settings> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// The key compared by KeyEquals and GetKeyComparer; name and DBFFile play no part in
        /// identity.
        /// </summary>
        private int _stravne5settingsid;
        private string _name;
        /// <summary>
        /// A plain string; nothing here checks that it is set or that the file exists.
        /// </summary>
        private string _DBFFile;
        /// <summary>
        /// Non-nullable, so each setting names one persidset, while DefaultTeamId and
        /// DiscardedTeamId may be null.
        /// </summary>
        private int _persidsetid;
        private System.Nullable<int> _DefaultTeamId;
        private System.Nullable<int> _DiscardedTeamId;
        /// <summary>
        /// Six nullable formats in two groups of three, numbered 1 to 3 and 1_D to 3_D. A null
        /// leaves that slot without a format, and no rule here requires any slot to be set or ties
        /// a slot to its _D partner.
        /// </summary>
        private System.Nullable<ChipImportFormat> _ChipImportFormat1;
        private System.Nullable<ChipImportFormat> _ChipImportFormat2;
        private System.Nullable<ChipImportFormat> _ChipImportFormat3;
        private System.Nullable<ChipImportFormat> _ChipImportFormat1_D;
        private System.Nullable<ChipImportFormat> _ChipImportFormat2_D;
        private System.Nullable<ChipImportFormat> _ChipImportFormat3_D;
        /// <summary>
        /// These are the navigation counterparts of persidsetid, DefaultTeamId and DiscardedTeamId.
        /// Each setter hands only its own field to SetProperty, so an id and its object are
        /// assigned separately.
        /// </summary>
        private persidset _persidset;
        private team _DefaultTeam;
        private team _DiscardedTeam;
        public int stravne5settingsid
        {
            get { return _stravne5settingsid; }
            set { this.SetProperty(ref _stravne5settingsid, value, "stravne5settingsid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public string DBFFile
        {
            get { return _DBFFile; }
            set { this.SetProperty(ref _DBFFile, value, "DBFFile"); }
        }
        public int persidsetid
        {
            get { return _persidsetid; }
            set { this.SetProperty(ref _persidsetid, value, "persidsetid"); }
        }
        public System.Nullable<int> DefaultTeamId
        {
            get { return _DefaultTeamId; }
            set { this.SetProperty(ref _DefaultTeamId, value, "DefaultTeamId"); }
        }
        public System.Nullable<int> DiscardedTeamId
        {
            get { return _DiscardedTeamId; }
            set { this.SetProperty(ref _DiscardedTeamId, value, "DiscardedTeamId"); }
        }
        public System.Nullable<ChipImportFormat> ChipImportFormat1
        {
            get { return _ChipImportFormat1; }
            set { this.SetProperty(ref _ChipImportFormat1, value, "ChipImportFormat1"); }
        }
        public System.Nullable<ChipImportFormat> ChipImportFormat2
        {
            get { return _ChipImportFormat2; }
            set { this.SetProperty(ref _ChipImportFormat2, value, "ChipImportFormat2"); }
        }
        public System.Nullable<ChipImportFormat> ChipImportFormat3
        {
            get { return _ChipImportFormat3; }
            set { this.SetProperty(ref _ChipImportFormat3, value, "ChipImportFormat3"); }
        }
        public System.Nullable<ChipImportFormat> ChipImportFormat1_D
        {
            get { return _ChipImportFormat1_D; }
            set { this.SetProperty(ref _ChipImportFormat1_D, value, "ChipImportFormat1_D"); }
        }
        public System.Nullable<ChipImportFormat> ChipImportFormat2_D
        {
            get { return _ChipImportFormat2_D; }
            set { this.SetProperty(ref _ChipImportFormat2_D, value, "ChipImportFormat2_D"); }
        }
        public System.Nullable<ChipImportFormat> ChipImportFormat3_D
        {
            get { return _ChipImportFormat3_D; }
            set { this.SetProperty(ref _ChipImportFormat3_D, value, "ChipImportFormat3_D"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual persidset persidset
        {
            get { return _persidset; }
            set { this.SetProperty(ref _persidset, value, "persidset"); }
        }
        public virtual team DefaultTeam
        {
            get { return _DefaultTeam; }
            set { this.SetProperty(ref _DefaultTeam, value, "DefaultTeam"); }
        }
        public virtual team DiscardedTeam
        {
            get { return _DiscardedTeam; }
            set { this.SetProperty(ref _DiscardedTeam, value, "DiscardedTeam"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Key-only comparison; a null other throws NullReferenceException when its
        /// stravne5settingsid is read.
        /// </summary>
        public bool KeyEquals(Stravne5Settings other)
        {
            return stravne5settingsid == other.stravne5settingsid;
        }
    
        public Expression<Func<Stravne5Settings, bool>> GetKeyComparer()
        {
            // Captures this instance, so the key is read when the expression runs or is
            // translated, not when it is built.
            return other => stravne5settingsid == other.stravne5settingsid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
