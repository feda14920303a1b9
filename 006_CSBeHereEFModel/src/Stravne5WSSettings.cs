/*
 * Stores one configuration for importing people from a web service: its URL, a template team, two
 * optional persidset ids, the nickfield name and six optional chip formats. SettingsOK is the only
 * logic. It checks the fields an import cannot do without, in a fixed order, and reports the first
 * one that fails. Properties write their backing fields through BaseModel's SetProperty, and
 * identity rests on s5wssettingid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Settings of the Stravné 5 web service import.
    /// </summary>
    public class Stravne5WSSettings : BaseModel, IKeyEquatable<Stravne5WSSettings>, IComparableByKey<Stravne5WSSettings> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// The only value KeyEquals and GetKeyComparer compare.
        /// </summary>
        private int _s5wssettingid;
        private string _name;
        private string _url;
        /// <summary>
        /// Nullable, with templateteam as its navigation counterpart; SettingsOK requires neither.
        /// </summary>
        private System.Nullable<int> _templateteamid;
        /// <summary>
        /// persidsetid_evcislo must be non-null for SettingsOK to pass, while
        /// persidsetid_parovacicislo may stay null because it is never checked.
        /// </summary>
        private System.Nullable<int> _persidsetid_evcislo;
        private System.Nullable<int> _persidsetid_parovacicislo;
        /// <summary>
        /// A null or empty value passes SettingsOK; any other value must be exactly "Email1" or
        /// "Email2". For example, "email1" fails because != compares ordinally and
        /// case-sensitively. " " also fails, because IsNullOrEmpty does not treat whitespace as
        /// empty, unlike the IsNullOrWhiteSpace used for url.
        /// </summary>
        private string _nickfield;
        /// <summary>
        /// Nullable like the Stravne5Settings formats; SettingsOK checks none of these six.
        /// </summary>
        private System.Nullable<ChipImportFormat> _chipimport1;
        private System.Nullable<ChipImportFormat> _chipimport2;
        private System.Nullable<ChipImportFormat> _chipimport3;
        private System.Nullable<ChipImportFormat> _chipimport1_D;
        private System.Nullable<ChipImportFormat> _chipimport2_D;
        private System.Nullable<ChipImportFormat> _chipimport3_D;
        private team _templateteam;
        public int s5wssettingid
        {
            get { return _s5wssettingid; }
            set { this.SetProperty(ref _s5wssettingid, value, "s5wssettingid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public string url
        {
            get { return _url; }
            set { this.SetProperty(ref _url, value, "url"); }
        }
        public System.Nullable<int> templateteamid
        {
            get { return _templateteamid; }
            set { this.SetProperty(ref _templateteamid, value, "templateteamid"); }
        }
        public System.Nullable<int> persidsetid_evcislo
        {
            get { return _persidsetid_evcislo; }
            set { this.SetProperty(ref _persidsetid_evcislo, value, "persidsetid_evcislo"); }
        }
        public System.Nullable<int> persidsetid_parovacicislo
        {
            get { return _persidsetid_parovacicislo; }
            set { this.SetProperty(ref _persidsetid_parovacicislo, value, "persidsetid_parovacicislo"); }
        }
        public string nickfield
        {
            get { return _nickfield; }
            set { this.SetProperty(ref _nickfield, value, "nickfield"); }
        }
        public System.Nullable<ChipImportFormat> chipimport1
        {
            get { return _chipimport1; }
            set { this.SetProperty(ref _chipimport1, value, "chipimport1"); }
        }
        public System.Nullable<ChipImportFormat> chipimport2
        {
            get { return _chipimport2; }
            set { this.SetProperty(ref _chipimport2, value, "chipimport2"); }
        }
        public System.Nullable<ChipImportFormat> chipimport3
        {
            get { return _chipimport3; }
            set { this.SetProperty(ref _chipimport3, value, "chipimport3"); }
        }
        public System.Nullable<ChipImportFormat> chipimport1_D
        {
            get { return _chipimport1_D; }
            set { this.SetProperty(ref _chipimport1_D, value, "chipimport1_D"); }
        }
        public System.Nullable<ChipImportFormat> chipimport2_D
        {
            get { return _chipimport2_D; }
            set { this.SetProperty(ref _chipimport2_D, value, "chipimport2_D"); }
        }
        public System.Nullable<ChipImportFormat> chipimport3_D
        {
            get { return _chipimport3_D; }
            set { this.SetProperty(ref _chipimport3_D, value, "chipimport3_D"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual team templateteam
        {
            get { return _templateteam; }
            set { this.SetProperty(ref _templateteam, value, "templateteam"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(Stravne5WSSettings other)
        {
            // Key-only comparison; a null other throws NullReferenceException.
            return s5wssettingid == other.s5wssettingid;
        }
    
        public Expression<Func<Stravne5WSSettings, bool>> GetKeyComparer()
        {
            // Captures this instance, so s5wssettingid is read when the expression runs or is
            // translated.
            return other => s5wssettingid == other.s5wssettingid;
        }
    
        #endregion
        #region Custom code
    
        /// <summary>
        /// The import can run: the service URL and the numbering set of the evidence numbers are
        /// given and the nick field is one the import knows. Otherwise excuse tells what is missing.
        /// </summary>
        public bool SettingsOK(out string excuse)
        {
            // The checks run in order and only the first failure sets excuse. With url set to "  "
            // and persidsetid_evcislo null, only the URL message comes back, and the missing
            // persidset goes unreported until a URL is filled in.
            if (string.IsNullOrWhiteSpace(url))
                excuse = "Není zadána adresa webové služby Stravné 5.";
            else if (persidsetid_evcislo == null)
                excuse = "Není vybrán číselník evidenčních čísel.";
            else if (!string.IsNullOrEmpty(nickfield) && nickfield != "Email1" && nickfield != "Email2")
                excuse = "Nepodporované pole pro login: " + nickfield;
            else
                excuse = null;
            // excuse is null only in the final branch, so the result is true exactly when all
            // three checks pass, and a message is always supplied when false is returned.
            return excuse == null;
        }
    
        #endregion
    }
}
