/*
 * Holds the settings of one EduPage connection as an entity. Every setter routes through
 * SetProperty from BaseModel, passing the field by reference and the property's own name as a
 * string, so that name must change with any rename. Scalar foreign-key ids sit beside navigation
 * properties for the related persidset, the two teams and the person group. The three nullable ids
 * make those links optional, while persidsetid is a plain int and so always has a value. KeyEquals
 * and GetKeyComparer both judge identity by edupagesettingid alone, so two instances with the same
 * id count as equal whatever their other values.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Settings of one connection to EduPage.
    /// </summary>
    public class EduPageSetting : BaseModel, IKeyEquatable<EduPageSetting>, IComparableByKey<EduPageSetting> 
    {
        #region Primitive Properties
    
        private int _edupagesettingid;
        private string _name;
        private int _persidsetid;
        private string _edupage_name;
        private string _apikey;
        private string _StudentPrefix;
        private string _TeacherPrefix;
        /// <summary>
        /// Nothing in this class keeps an id and its navigation property in step. Setting
        /// StudentsTeamId leaves StudentsTeam unchanged, and the reverse also holds.
        /// </summary>
        private System.Nullable<int> _StudentsTeamId;
        private System.Nullable<int> _TeachersTeamId;
        private System.Nullable<int> _ObligatoryButEmptyPersonGroupId;
        private int _DaysToExport;
        private ChipImportFormat _ChipImportFormat;
        private bool _DoImportKeys;
        private persidset _persidset;
        private team _StudentsTeam;
        private team _TeachersTeam;
        private persongroup _ObligatoryButEmptyPersonGroup;
        /// <summary>
        /// Key value, and the only field that KeyEquals and GetKeyComparer compare.
        /// </summary>
        public int edupagesettingid
        {
            get { return _edupagesettingid; }
            // The assignment happens inside SetProperty, because the field is handed over by ref
            // and not written by this setter.
            set { this.SetProperty(ref _edupagesettingid, value, "edupagesettingid"); }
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
        public string edupage_name
        {
            get { return _edupage_name; }
            set { this.SetProperty(ref _edupage_name, value, "edupage_name"); }
        }
        public string apikey
        {
            get { return _apikey; }
            set { this.SetProperty(ref _apikey, value, "apikey"); }
        }
        public string StudentPrefix
        {
            get { return _StudentPrefix; }
            set { this.SetProperty(ref _StudentPrefix, value, "StudentPrefix"); }
        }
        public string TeacherPrefix
        {
            get { return _TeacherPrefix; }
            set { this.SetProperty(ref _TeacherPrefix, value, "TeacherPrefix"); }
        }
        public System.Nullable<int> StudentsTeamId
        {
            get { return _StudentsTeamId; }
            set { this.SetProperty(ref _StudentsTeamId, value, "StudentsTeamId"); }
        }
        public System.Nullable<int> TeachersTeamId
        {
            get { return _TeachersTeamId; }
            set { this.SetProperty(ref _TeachersTeamId, value, "TeachersTeamId"); }
        }
        public System.Nullable<int> ObligatoryButEmptyPersonGroupId
        {
            get { return _ObligatoryButEmptyPersonGroupId; }
            set { this.SetProperty(ref _ObligatoryButEmptyPersonGroupId, value, "ObligatoryButEmptyPersonGroupId"); }
        }
        /// <summary>
        /// This class enforces no range, so zero or negative values are stored as given.
        /// </summary>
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
        public bool DoImportKeys
        {
            get { return _DoImportKeys; }
            set { this.SetProperty(ref _DoImportKeys, value, "DoImportKeys"); }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Holds the related persidset entity, while persidsetid holds its key.
        /// </summary>
        public virtual persidset persidset
        {
            get { return _persidset; }
            set { this.SetProperty(ref _persidset, value, "persidset"); }
        }
        public virtual team StudentsTeam
        {
            get { return _StudentsTeam; }
            set { this.SetProperty(ref _StudentsTeam, value, "StudentsTeam"); }
        }
        public virtual team TeachersTeam
        {
            get { return _TeachersTeam; }
            set { this.SetProperty(ref _TeachersTeam, value, "TeachersTeam"); }
        }
        public virtual persongroup ObligatoryButEmptyPersonGroup
        {
            get { return _ObligatoryButEmptyPersonGroup; }
            set { this.SetProperty(ref _ObligatoryButEmptyPersonGroup, value, "ObligatoryButEmptyPersonGroup"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// The other argument must not be null because it is dereferenced without a check. The
        /// result matches what GetKeyComparer builds, as a direct in-memory test.
        /// </summary>
        public bool KeyEquals(EduPageSetting other)
        {
            return edupagesettingid == other.edupagesettingid;
        }
    
        /// <summary>
        /// Returns an expression tree rather than a delegate so a LINQ provider can translate it
        /// into a query. It reads this instance's edupagesettingid when the expression is
        /// evaluated, so with id 5 it keeps only rows whose id is 5.
        /// </summary>
        public Expression<Func<EduPageSetting, bool>> GetKeyComparer()
        {
            return other => edupagesettingid == other.edupagesettingid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
