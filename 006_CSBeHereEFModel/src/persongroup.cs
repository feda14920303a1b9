/*
 * Holds one group of people: an int key, a name, and collections of its people, roles and aliases.
 * Each setter passes through BaseModel's SetProperty with the property's own name. The two key
 * members compare groups by persongroupid alone, one as a direct check on objects in memory and
 * one as an expression for building queries.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A class (group) of people.
    /// </summary>
    public class persongroup : BaseModel, IKeyEquatable<persongroup>, IComparableByKey<persongroup> 
    {
        /// <summary>
        /// Starts all three collections as empty HashSets, so members can be added to a new group
        /// at once; a setter may later replace any of them with another collection, null included.
        /// </summary>
        public persongroup()
        {
            this.persons = new HashSet<person>();
            this.roles = new HashSet<role>();
            this.persongroupaliases = new HashSet<persongroupalias>();
        }
    
        #region Primitive Properties
    
        private int _persongroupid;
        private string _name;
        private ICollection<person> _persons;
        private ICollection<role> _roles;
        private ICollection<persongroupalias> _persongroupaliases;
        public int persongroupid
        {
            get { return _persongroupid; }
            set { this.SetProperty(ref _persongroupid, value, "persongroupid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual ICollection<person> persons
        {
            get { return _persons; }
            set { this.SetProperty(ref _persons, value, "persons"); }
        }
        public virtual ICollection<role> roles
        {
            get { return _roles; }
            set { this.SetProperty(ref _roles, value, "roles"); }
        }
        public virtual ICollection<persongroupalias> persongroupaliases
        {
            get { return _persongroupaliases; }
            set { this.SetProperty(ref _persongroupaliases, value, "persongroupaliases"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Only the ids count: two groups with the same persongroupid are equal whatever their
        /// names or members, and two new groups both still at id 0 are equal too; other is
        /// dereferenced, so it must not be null.
        /// </summary>
        public bool KeyEquals(persongroup other)
        {
            return persongroupid == other.persongroupid;
        }
    
        public Expression<Func<persongroup, bool>> GetKeyComparer()
        {
            return other => persongroupid == other.persongroupid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
