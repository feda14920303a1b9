/*
 * Holds one stored configuration for pulling people from an external web API: the endpoint and
 * credentials, which data to import, how chips are read, the teams and person group imported
 * people are sorted into, and how many days to export. Each primitive and navigation property
 * keeps its value in its own backing field and writes it through BaseModel's SetProperty, passing
 * its own name as a string. Identity rests on solsettingid alone. HasTeams reads only the four
 * team navigation properties and not the Id fields. A setting whose four team ids are set but
 * whose team objects are null therefore reports false, and ObligatoryButEmptyPersonGroup plays no
 * part in that check.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Settings of one connection to Škola OnLine.
    /// </summary>
    public class SOLSetting : BaseModel, IKeyEquatable<SOLSetting>, IComparableByKey<SOLSetting> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// solsettingid is the only value KeyEquals and GetKeyComparer compare, so two instances
        /// with different names but the same id count as the same setting.
        /// </summary>
        private int _solsettingid;
        private string _name;
        /// <summary>
        /// A non-nullable int, so every setting points at one persidset, unlike the team and group
        /// ids below, which may be null.
        /// </summary>
        private int _persidsetid;
        private string _APIURL;
        private string _APIUser;
        private string _APIPassword;
        private bool _ImportPresenceOnly;
        private bool _ImportName;
        private bool _ImportCourse;
        private bool _ImportChip;
        private ChipImportFormat _ChipImportFormat;
        /// <summary>
        /// These five ids are nullable, and null means no team or group is linked. Each pairs with
        /// a navigation field of the same stem further down, and each setter hands only its own
        /// field to SetProperty, so an id and its object are assigned separately.
        /// </summary>
        private System.Nullable<int> _PupilsTeamId;
        private System.Nullable<int> _TeachersTeamId;
        private System.Nullable<int> _OthersTeamId;
        private System.Nullable<int> _AmbiguousTeamId;
        private System.Nullable<int> _ObligatoryButEmptyPersonGroupId;
        /// <summary>
        /// A plain int with no range check here, so zero or negative values are stored as given.
        /// </summary>
        private int _DaysToExport;
        private persidset _persidset;
        private team _PupilsTeam;
        private team _TeachersTeam;
        private team _OthersTeam;
        private team _AmbiguousTeam;
        private persongroup _ObligatoryButEmptyPersonGroup;
        public int solsettingid
        {
            get { return _solsettingid; }
            // The string passed to SetProperty must match the property name. If the property is
            // renamed without changing the string, the call still carries the old name.
            set { this.SetProperty(ref _solsettingid, value, "solsettingid"); }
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
        public bool ImportPresenceOnly
        {
            get { return _ImportPresenceOnly; }
            set { this.SetProperty(ref _ImportPresenceOnly, value, "ImportPresenceOnly"); }
        }
        public bool ImportName
        {
            get { return _ImportName; }
            set { this.SetProperty(ref _ImportName, value, "ImportName"); }
        }
        public bool ImportCourse
        {
            get { return _ImportCourse; }
            set { this.SetProperty(ref _ImportCourse, value, "ImportCourse"); }
        }
        public bool ImportChip
        {
            get { return _ImportChip; }
            set { this.SetProperty(ref _ImportChip, value, "ImportChip"); }
        }
        public ChipImportFormat ChipImportFormat
        {
            get { return _ChipImportFormat; }
            set { this.SetProperty(ref _ChipImportFormat, value, "ChipImportFormat"); }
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
        public System.Nullable<int> OthersTeamId
        {
            get { return _OthersTeamId; }
            set { this.SetProperty(ref _OthersTeamId, value, "OthersTeamId"); }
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
        public virtual team OthersTeam
        {
            get { return _OthersTeam; }
            set { this.SetProperty(ref _OthersTeam, value, "OthersTeam"); }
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
    
        /// <summary>
        /// Compares only the key. other must not be null, because reading other.solsettingid on a
        /// null reference throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(SOLSetting other)
        {
            return solsettingid == other.solsettingid;
        }
    
        public Expression<Func<SOLSetting, bool>> GetKeyComparer()
        {
            // The lambda captures this instance, so solsettingid is read when the expression is
            // compiled or translated, not when GetKeyComparer returns. An id changed in between
            // changes what the expression matches.
            return other => solsettingid == other.solsettingid;
        }
    
        #endregion
        #region Custom code
    
        /// <summary>
        /// All four teams the import sorts people into are chosen.
        /// </summary>
        public bool HasTeams => PupilsTeam != null && TeachersTeam != null && OthersTeam != null && AmbiguousTeam != null;
    
        #endregion
    }
}
