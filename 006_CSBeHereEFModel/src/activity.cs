/*
 * Stores one activity definition: its name, its category, how its time counts, its place in two
 * orderings, a color, an SVG image held as bytes, and five flags. Each property writes its backing
 * field through BaseModel's SetProperty under its own name, and identity is activityid alone.
 * actcatid points at an activitycategory, whose own key carries the same name.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// An activity a presence is spent on (work, doctor, holiday...). presencemode tells how its time counts;
    /// holidays1 offers it for holidays.
    /// </summary>
    public class activity : BaseModel, IKeyEquatable<activity>, IComparableByKey<activity> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// The only value KeyEquals and GetKeyComparer compare.
        /// </summary>
        private int _activityid;
        private string _name;
        private int _actcatid;
        /// <summary>
        /// Typed as PresenceMode, whose underlying type is short. An unset field holds 0, which is
        /// the PresenceMode.PresenceMode member, not Normal.
        /// </summary>
        private PresenceMode _presencemode;
        /// <summary>
        /// normalordering is always present, while appordering is nullable, so an activity may have
        /// no place in the second ordering.
        /// </summary>
        private int _normalordering;
        private System.Nullable<int> _appordering;
        /// <summary>
        /// A plain int with no range check here; this class does not say how it maps to a displayed
        /// color.
        /// </summary>
        private int _color;
        /// <summary>
        /// A byte array that may be null; nothing here checks its contents.
        /// </summary>
        private byte[] _svgimage;
        /// <summary>
        /// The five flags are independent booleans with no rule among them in this class, and each
        /// defaults to false.
        /// </summary>
        private bool _passpresence;
        private bool _blockpresence;
        private bool _holidays1;
        private bool _fundmanagement;
        private bool _countonlyinfixedschedule;
        private activitycategory _activitycategory;
        public int activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public int actcatid
        {
            get { return _actcatid; }
            set { this.SetProperty(ref _actcatid, value, "actcatid"); }
        }
        public PresenceMode presencemode
        {
            get { return _presencemode; }
            set { this.SetProperty(ref _presencemode, value, "presencemode"); }
        }
        public int normalordering
        {
            get { return _normalordering; }
            set { this.SetProperty(ref _normalordering, value, "normalordering"); }
        }
        public System.Nullable<int> appordering
        {
            get { return _appordering; }
            set { this.SetProperty(ref _appordering, value, "appordering"); }
        }
        public int color
        {
            get { return _color; }
            set { this.SetProperty(ref _color, value, "color"); }
        }
        public byte[] svgimage
        {
            get { return _svgimage; }
            set { this.SetProperty(ref _svgimage, value, "svgimage"); }
        }
        public bool passpresence
        {
            get { return _passpresence; }
            set { this.SetProperty(ref _passpresence, value, "passpresence"); }
        }
        public bool blockpresence
        {
            get { return _blockpresence; }
            set { this.SetProperty(ref _blockpresence, value, "blockpresence"); }
        }
        public bool holidays1
        {
            get { return _holidays1; }
            set { this.SetProperty(ref _holidays1, value, "holidays1"); }
        }
        public bool fundmanagement
        {
            get { return _fundmanagement; }
            set { this.SetProperty(ref _fundmanagement, value, "fundmanagement"); }
        }
        public bool countonlyinfixedschedule
        {
            get { return _countonlyinfixedschedule; }
            set { this.SetProperty(ref _countonlyinfixedschedule, value, "countonlyinfixedschedule"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual activitycategory activitycategory
        {
            get { return _activitycategory; }
            set { this.SetProperty(ref _activitycategory, value, "activitycategory"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares only activityid; a null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(activity other)
        {
            return activityid == other.activityid;
        }
    
        public Expression<Func<activity, bool>> GetKeyComparer()
        {
            return other => activityid == other.activityid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
