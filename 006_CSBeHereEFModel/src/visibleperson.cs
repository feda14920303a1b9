/*
 * Links a master person to a related person they may view, with two flags saying whether the
 * master may also change that person's pass presences and vacations. The key is the pair of ids,
 * not a single id: KeyEquals and GetKeyComparer both require masterpersonid and relatedpersonid to
 * match. Each id sits beside its person navigation property, and each setter passes through
 * BaseModel's SetProperty with the property name.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// People a person may see (view): each person sees himself, and through the role relations the
    /// people holding the related roles, with the further rights those relations give.
    /// </summary>
    public class visibleperson : BaseModel, IKeyEquatable<visibleperson>, IComparableByKey<visibleperson> 
    {
        #region Primitive Properties
    
        private int _masterpersonid;
        private int _relatedpersonid;
        /// <summary>
        /// Rights beyond viewing. A bool field starts false, so a new instance grants neither right
        /// until it is set.
        /// </summary>
        private bool _canchangepasspresence;
        private bool _canchangevacations;
        /// <summary>
        /// masterperson and relatedperson are both of type person and are told apart only by name.
        /// </summary>
        private person _masterperson;
        private person _relatedperson;
        public int masterpersonid
        {
            get { return _masterpersonid; }
            set { this.SetProperty(ref _masterpersonid, value, "masterpersonid"); }
        }
        public int relatedpersonid
        {
            get { return _relatedpersonid; }
            set { this.SetProperty(ref _relatedpersonid, value, "relatedpersonid"); }
        }
        public bool canchangepasspresence
        {
            get { return _canchangepasspresence; }
            set { this.SetProperty(ref _canchangepasspresence, value, "canchangepasspresence"); }
        }
        public bool canchangevacations
        {
            get { return _canchangevacations; }
            set { this.SetProperty(ref _canchangevacations, value, "canchangevacations"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person masterperson
        {
            get { return _masterperson; }
            set { this.SetProperty(ref _masterperson, value, "masterperson"); }
        }
        public virtual person relatedperson
        {
            get { return _relatedperson; }
            set { this.SetProperty(ref _relatedperson, value, "relatedperson"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(visibleperson other)
        {
            // Both parts of the composite key must match, so an equal masterpersonid alone is not
            // enough. other must not be null.
            return masterpersonid == other.masterpersonid && relatedpersonid == other.relatedpersonid;
        }
    
        public Expression<Func<visibleperson, bool>> GetKeyComparer()
        {
            // Builds the same two-part test as an expression over this instance's ids, for
            // filtering a queryable set.
            return other => masterpersonid == other.masterpersonid && relatedpersonid == other.relatedpersonid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
