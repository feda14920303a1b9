namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Settings of one connection to Bakaláři.
    /// </summary>
    public class BakalariSetting : BaseModel, IKeyEquatable<BakalariSetting>, IComparableByKey<BakalariSetting> 
    {
        #region Primitive Properties
    
        private int _bakalarisettingid;
        private string _name;
        private int _persidsetid;
        private string _APIURL;
        private string _APIUser;
        private string _APIPassword;
        private System.Nullable<int> _PupilsTeamId;
        private System.Nullable<int> _TeachersTeamId;
        private System.Nullable<int> _DiscardedTeamId;
        private System.Nullable<int> _AmbiguousTeamId;
        private System.Nullable<int> _ObligatoryButEmptyPersonGroupId;
        private int _DaysToExport;
        private ChipImportFormat _ChipImportFormat;
        private string _FieldWithChip;
        private bool _DoImportKeys;
        private bool _DiscardPeople;
        private bool _ExportIdsInclusiveFirstChar;
        private persidset _persidset;
        private team _PupilsTeam;
        private team _TeachersTeam;
        private team _DiscardedTeam;
        private team _AmbiguousTeam;
        private persongroup _ObligatoryButEmptyPersonGroup;
        public int bakalarisettingid
        {
            get { return _bakalarisettingid; }
            set { this.SetProperty(ref _bakalarisettingid, value, "bakalarisettingid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public int persidsetid
        {
            get { return _persidsetid; }
            set { this.SetProperty(ref _persidsetid, value, "persidsetid"); }
        }
        public string APIURL
        {
            get { return _APIURL; }
            set { this.SetProperty(ref _APIURL, value, "APIURL"); }
        }
        public string APIUser
        {
            get { return _APIUser; }
            set { this.SetProperty(ref _APIUser, value, "APIUser"); }
        }
        public string APIPassword
        {
            get { return _APIPassword; }
            set { this.SetProperty(ref _APIPassword, value, "APIPassword"); }
        }
        public System.Nullable<int> PupilsTeamId
        {
            get { return _PupilsTeamId; }
            set { this.SetProperty(ref _PupilsTeamId, value, "PupilsTeamId"); }
        }
        public System.Nullable<int> TeachersTeamId
        {
            get { return _TeachersTeamId; }
            set { this.SetProperty(ref _TeachersTeamId, value, "TeachersTeamId"); }
        }
        public System.Nullable<int> DiscardedTeamId
        {
            get { return _DiscardedTeamId; }
            set { this.SetProperty(ref _DiscardedTeamId, value, "DiscardedTeamId"); }
        }
        public System.Nullable<int> AmbiguousTeamId
        {
            get { return _AmbiguousTeamId; }
            set { this.SetProperty(ref _AmbiguousTeamId, value, "AmbiguousTeamId"); }
        }
        public System.Nullable<int> ObligatoryButEmptyPersonGroupId
        {
            get { return _ObligatoryButEmptyPersonGroupId; }
            set { this.SetProperty(ref _ObligatoryButEmptyPersonGroupId, value, "ObligatoryButEmptyPersonGroupId"); }
        }
        public int DaysToExport
        {
            get { return _DaysToExport; }
            set { this.SetProperty(ref _DaysToExport, value, "DaysToExport"); }
        }
        public ChipImportFormat ChipImportFormat
        {
            get { return _ChipImportFormat; }
            set { this.SetProperty(ref _ChipImportFormat, value, "ChipImportFormat"); }
        }
        public string FieldWithChip
        {
            get { return _FieldWithChip; }
            set { this.SetProperty(ref _FieldWithChip, value, "FieldWithChip"); }
        }
        public bool DoImportKeys
        {
            get { return _DoImportKeys; }
            set { this.SetProperty(ref _DoImportKeys, value, "DoImportKeys"); }
        }
        public bool DiscardPeople
        {
            get { return _DiscardPeople; }
            set { this.SetProperty(ref _DiscardPeople, value, "DiscardPeople"); }
        }
        public bool ExportIdsInclusiveFirstChar
        {
            get { return _ExportIdsInclusiveFirstChar; }
            set { this.SetProperty(ref _ExportIdsInclusiveFirstChar, value, "ExportIdsInclusiveFirstChar"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual persidset persidset
        {
            get { return _persidset; }
            set { this.SetProperty(ref _persidset, value, "persidset"); }
        }
        public virtual team PupilsTeam
        {
            get { return _PupilsTeam; }
            set { this.SetProperty(ref _PupilsTeam, value, "PupilsTeam"); }
        }
        public virtual team TeachersTeam
        {
            get { return _TeachersTeam; }
            set { this.SetProperty(ref _TeachersTeam, value, "TeachersTeam"); }
        }
        public virtual team DiscardedTeam
        {
            get { return _DiscardedTeam; }
            set { this.SetProperty(ref _DiscardedTeam, value, "DiscardedTeam"); }
        }
        public virtual team AmbiguousTeam
        {
            get { return _AmbiguousTeam; }
            set { this.SetProperty(ref _AmbiguousTeam, value, "AmbiguousTeam"); }
        }
        public virtual persongroup ObligatoryButEmptyPersonGroup
        {
            get { return _ObligatoryButEmptyPersonGroup; }
            set { this.SetProperty(ref _ObligatoryButEmptyPersonGroup, value, "ObligatoryButEmptyPersonGroup"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(BakalariSetting other)
        {
            return bakalarisettingid == other.bakalarisettingid;
        }
    
        public Expression<Func<BakalariSetting, bool>> GetKeyComparer()
        {
            return other => bakalarisettingid == other.bakalarisettingid;
        }
    
        #endregion
        #region Custom code
    
        /// <summary>
        /// An absolute URL, a user and a password are given.
        /// </summary>
        public bool ConnectionDataValid()
        {
            return Uri.IsWellFormedUriString(APIURL, UriKind.Absolute) && !string.IsNullOrEmpty(APIUser) && !string.IsNullOrEmpty(APIPassword);
        }
    
        #endregion
    }
}
