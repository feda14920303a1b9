/*
 * Holds one configuration record for an external API connection: the API address and credentials,
 * optional pupil and employee team ids, a day count for export, a chip import format, an optional
 * person group id and a key-import flag, with a navigation object beside each linked id. Every
 * property write goes through the base class's SetProperty, and the property name is passed as a
 * literal string, so renaming a property does not update that string. Identity is the single
 * integer edookitsettingid, which KeyEquals uses in memory and GetKeyComparer uses in queries.
 * ConnectionFilled reports whether all three API connection fields hold a value.
 */
using Lantavex.Base;
using Lantavex.Entity;
using DC;
using System;
using System.Linq.Expressions;

namespace CSBeHereEFModel
{
    public class EdookitSetting : BaseModel, IComparableByKey<EdookitSetting>
    {
        private int _edookitsettingid;
        private string _name;
        private int _persidsetid;
        private string _aPIURL;
        private string _aPIUser;
        private string _aPIPassword;
        private int? _pupilsTeamId;
        private int? _employeesTeamId;
        private int _daysToExport;
        private ChipImportFormat _chipImportFormat;
        private int? _obligatoryButEmptyPersonGroupId;
        private bool _doImportKeys;
        /// <summary>
        /// Each navigation field is set on its own, apart from the id field that matches it.
        /// Setting one does not change the other, so nothing here keeps, for example, PupilsTeamId
        /// and PupilsTeam in step.
        /// </summary>
        private team _employeesTeam;
        private persongroup _obligatoryButEmptyPersonGroup;
        private persidset _persidset;
        private team _pupilsTeam;

        public int edookitsettingid
        {
            get { return _edookitsettingid; }
            set { this.SetProperty(ref _edookitsettingid, value, "edookitsettingid"); }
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
            get { return _aPIURL; }
            set { this.SetProperty(ref _aPIURL, value, "APIURL"); }
        }

        public string APIUser
        {
            get { return _aPIUser; }
            set { this.SetProperty(ref _aPIUser, value, "APIUser"); }
        }

        public string APIPassword
        {
            get { return _aPIPassword; }
            set { this.SetProperty(ref _aPIPassword, value, "APIPassword"); }
        }

        public int? PupilsTeamId
        {
            get { return _pupilsTeamId; }
            set { this.SetProperty(ref _pupilsTeamId, value, "PupilsTeamId"); }
        }

        public int? EmployeesTeamId
        {
            get { return _employeesTeamId; }
            set { this.SetProperty(ref _employeesTeamId, value, "EmployeesTeamId"); }
        }

        public int DaysToExport
        {
            get { return _daysToExport; }
            set { this.SetProperty(ref _daysToExport, value, "DaysToExport"); }
        }

        public ChipImportFormat ChipImportFormat
        {
            get { return _chipImportFormat; }
            set { this.SetProperty(ref _chipImportFormat, value, "ChipImportFormat"); }
        }

        public int? ObligatoryButEmptyPersonGroupId
        {
            get { return _obligatoryButEmptyPersonGroupId; }
            set { this.SetProperty(ref _obligatoryButEmptyPersonGroupId, value, "ObligatoryButEmptyPersonGroupId"); }
        }

        public bool DoImportKeys
        {
            get { return _doImportKeys; }
            set { this.SetProperty(ref _doImportKeys, value, "DoImportKeys"); }
        }

        public virtual team EmployeesTeam
        {
            get { return _employeesTeam; }
            set { this.SetProperty(ref _employeesTeam, value, "EmployeesTeam"); }
        }

        public virtual persongroup ObligatoryButEmptyPersonGroup
        {
            get { return _obligatoryButEmptyPersonGroup; }
            set { this.SetProperty(ref _obligatoryButEmptyPersonGroup, value, "ObligatoryButEmptyPersonGroup"); }
        }

        public virtual persidset persidset
        {
            get { return _persidset; }
            set { this.SetProperty(ref _persidset, value, "persidset"); }
        }

        public virtual team PupilsTeam
        {
            get { return _pupilsTeam; }
            set { this.SetProperty(ref _pupilsTeam, value, "PupilsTeam"); }
        }

        /// <summary>
        /// Compares only edookitsettingid and ignores every settings field. A null other throws
        /// NullReferenceException when its id is read.
        /// </summary>
        public bool KeyEquals(EdookitSetting other)
        {
            return this.edookitsettingid == other.edookitsettingid;
        }

        /// <summary>
        /// The lambda captures this instance. Its edookitsettingid is read when the expression is
        /// evaluated, not when it is built, so the id in force at query time is the one used.
        /// </summary>
        public Expression<Func<EdookitSetting, bool>> GetKeyComparer()
        {
            return other => this.edookitsettingid == other.edookitsettingid;
        }

        /// <summary>
        /// True only if APIURL, APIUser and APIPassword are all non-null and non-empty. Whitespace
        /// counts as filled. For example, a URL and user with a password of "" gives false.
        /// </summary>
        public bool ConnectionFilled()
        {
            return !(string.IsNullOrEmpty(APIURL) || string.IsNullOrEmpty(APIUser) || string.IsNullOrEmpty(APIPassword));
        }
    }
}
