/*
 * Holds one stored block absence or presence of a person duty, from a start date and day fraction
 * to an end date and day fraction. It also links to an activity, an optional authorization and the
 * people who created and last changed the row. Each setter passes its field, the new value and the
 * property name to BaseModel's SetProperty, and each foreign-key id sits beside a navigation
 * property. Identity is the single key vacationid, which KeyEquals compares in memory and
 * GetKeyComparer returns as an expression for queries. Two computed properties join each date with
 * its day fraction into one DateTime.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A block presence (vacation, sickness...) of a duty from datefrom + timefrom to dateto + timeto, the
    /// times being fractions of a day as in holiday.
    /// </summary>
    public class vacation : BaseModel, IKeyEquatable<vacation>, IComparableByKey<vacation> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// Primary key, and the only field that KeyEquals and GetKeyComparer look at.
        /// </summary>
        private int _vacationid;
        private int _persondutyid;
        private int _activityid;
        private System.DateTime _datefrom;
        /// <summary>
        /// Fraction of a day added to datefrom by datetimefrom after a decimal-to-double cast. For
        /// example, 0.75 added to a datefrom at midnight gives 18:00 on that day, and 0.25 gives
        /// 06:00. If datefrom already carries a time of day, the fraction is added on top of it.
        /// </summary>
        private decimal _timefrom;
        private System.DateTime _dateto;
        /// <summary>
        /// Fraction of a day added to dateto by datetimeto. For example, 1.0 added to a dateto at
        /// midnight gives midnight of the following day, not the end of dateto. A result outside
        /// the DateTime range makes AddDays throw ArgumentOutOfRangeException.
        /// </summary>
        private decimal _timeto;
        private string _note;
        /// <summary>
        /// Non-nullable, so a new instance holds DateTime.MinValue until it is set.
        /// </summary>
        private System.DateTime _createdat;
        /// <summary>
        /// Nullable id of the creating person, beside the createdbyperson navigation; a row can
        /// carry no author id.
        /// </summary>
        private System.Nullable<int> _createdby;
        private System.Nullable<int> _lastchangedby;
        /// <summary>
        /// Nullable time of the last change, set apart from lastchangedby.
        /// </summary>
        private System.Nullable<System.DateTime> _lastchangedatat;
        /// <summary>
        /// Nullable link to an authorization, beside the presauth navigation.
        /// </summary>
        private System.Nullable<int> _presauthid;
        /// <summary>
        /// Two navigations below, createdbyperson and lastchangedbyperson, share the type person
        /// and differ only by name.
        /// </summary>
        private personduty _personduty;
        private activity _activity;
        private presenceauthorization _presauth;
        private person _createdbyperson;
        private person _lastchangedbyperson;
        public int vacationid
        {
            get { return _vacationid; }
            set { this.SetProperty(ref _vacationid, value, "vacationid"); }
        }
        public int persondutyid
        {
            get { return _persondutyid; }
            set { this.SetProperty(ref _persondutyid, value, "persondutyid"); }
        }
        public int activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }
        public System.DateTime datefrom
        {
            get { return _datefrom; }
            set { this.SetProperty(ref _datefrom, value, "datefrom"); }
        }
        public decimal timefrom
        {
            get { return _timefrom; }
            set { this.SetProperty(ref _timefrom, value, "timefrom"); }
        }
        public System.DateTime dateto
        {
            get { return _dateto; }
            set { this.SetProperty(ref _dateto, value, "dateto"); }
        }
        public decimal timeto
        {
            get { return _timeto; }
            set { this.SetProperty(ref _timeto, value, "timeto"); }
        }
        public string note
        {
            get { return _note; }
            set { this.SetProperty(ref _note, value, "note"); }
        }
        public System.DateTime createdat
        {
            get { return _createdat; }
            set { this.SetProperty(ref _createdat, value, "createdat"); }
        }
        public System.Nullable<int> createdby
        {
            get { return _createdby; }
            set { this.SetProperty(ref _createdby, value, "createdby"); }
        }
        public System.Nullable<int> lastchangedby
        {
            get { return _lastchangedby; }
            set { this.SetProperty(ref _lastchangedby, value, "lastchangedby"); }
        }
        public System.Nullable<System.DateTime> lastchangedatat
        {
            get { return _lastchangedatat; }
            set { this.SetProperty(ref _lastchangedatat, value, "lastchangedatat"); }
        }
        public System.Nullable<int> presauthid
        {
            get { return _presauthid; }
            set { this.SetProperty(ref _presauthid, value, "presauthid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual personduty personduty
        {
            get { return _personduty; }
            set { this.SetProperty(ref _personduty, value, "personduty"); }
        }
        public virtual activity activity
        {
            get { return _activity; }
            set { this.SetProperty(ref _activity, value, "activity"); }
        }
        public virtual presenceauthorization presauth
        {
            get { return _presauth; }
            set { this.SetProperty(ref _presauth, value, "presauth"); }
        }
        public virtual person createdbyperson
        {
            get { return _createdbyperson; }
            set { this.SetProperty(ref _createdbyperson, value, "createdbyperson"); }
        }
        public virtual person lastchangedbyperson
        {
            get { return _lastchangedbyperson; }
            set { this.SetProperty(ref _lastchangedbyperson, value, "lastchangedbyperson"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares only vacationid, so two instances with different dates but the same key count
        /// as equal. other must not be null, or reading its key throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(vacation other)
        {
            return vacationid == other.vacationid;
        }
    
        /// <summary>
        /// The lambda reads vacationid from this instance, so the expression can filter a queryable
        /// set, for example with Where, down to the row with the same key. Because it refers to
        /// this instance rather than to a copied number, a later change to vacationid changes what
        /// it matches.
        /// </summary>
        public Expression<Func<vacation, bool>> GetKeyComparer()
        {
            return other => vacationid == other.vacationid;
        }
    
        #endregion
        #region Custom code
    
        /// <summary>
        /// datefrom + timefrom
        /// </summary>
        public DateTime datetimefrom => datefrom.AddDays((double)timefrom);
    
        /// <summary>
        /// dateto + timeto
        /// </summary>
        public DateTime datetimeto => dateto.AddDays((double)timeto);
    
        #endregion
    }
}
