/*
 * Represents a category that groups free-day blocks, week schedules, external free-day blocks and
 * two kinds of free-day import mappings, each held as a child collection. The constructor sets all
 * five collections to empty ObservableCollections, so a new category does not start with a null
 * collection. Identity is the integer freeblockcatid alone.
 */
using Lantavex.Base;
using Lantavex.Entity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace CSBeHereEFModel
{
    /// <summary>
    /// Takes its validation and display metadata from namedMetadataBase, which labels name as Název
    /// and marks it required with empty strings allowed. So null is rejected but "" passes.
    /// </summary>
    [MetadataType(typeof(namedMetadataBase))]
    public class freeblockcat : BaseModel, IComparableByKey<freeblockcat>
    {
        private int _freeblockcatid;
        private string _name;
        private ICollection<freedayblock> _freedayblocks;
        private ICollection<weekschedule> _weekschedules;
        private ICollection<freedayimportmappings_district> _freedayimportmappings_district;
        private ICollection<freedayimportmapping> _freedayimportmappings;
        private ICollection<externalfreedayblock> _externalfreedayblocks;

        public freeblockcat()
        {
            freedayblocks = new ObservableCollection<freedayblock>();
            weekschedules = new ObservableCollection<weekschedule>();
            // The this. prefix makes no difference. Like the other lines here, this assignment
            // goes through the property setter and so through SetProperty.
            this.freedayimportmappings_district = new ObservableCollection<freedayimportmappings_district>();
            freedayimportmappings = new ObservableCollection<freedayimportmapping>();
            externalfreedayblocks = new ObservableCollection<externalfreedayblock>();
        }

        public int freeblockcatid
        {
            get { return _freeblockcatid; }
            set { this.SetProperty(ref _freeblockcatid, value, "freeblockcatid"); }
        }

        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }

        public virtual ICollection<freedayblock> freedayblocks
        {
            get { return _freedayblocks; }
            set { this.SetProperty(ref _freedayblocks, value, "freedayblocks"); }
        }

        public virtual ICollection<weekschedule> weekschedules
        {
            get { return _weekschedules; }
            set { this.SetProperty(ref _weekschedules, value, "weekschedules"); }
        }

        public virtual ICollection<freedayimportmappings_district> freedayimportmappings_district
        {
            get { return _freedayimportmappings_district; }
            set { this.SetProperty(ref _freedayimportmappings_district, value, "freedayimportmappings_district"); }
        }

        public virtual ICollection<freedayimportmapping> freedayimportmappings
        {
            get { return _freedayimportmappings; }
            set { this.SetProperty(ref _freedayimportmappings, value, "freedayimportmappings"); }
        }

        public virtual ICollection<externalfreedayblock> externalfreedayblocks
        {
            get { return _externalfreedayblocks; }
            set { this.SetProperty(ref _externalfreedayblocks, value, "externalfreedayblocks"); }
        }

        /// <summary>
        /// Compares only freeblockcatid; name and the child collections play no part. A null other
        /// throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(freeblockcat other)
        {
            return freeblockcatid == other.freeblockcatid;
        }

        /// <summary>
        /// The expression reads this instance's freeblockcatid when it is evaluated, so an id
        /// assigned after this call is still the one used.
        /// </summary>
        public Expression<Func<freeblockcat, bool>> GetKeyComparer()
        {
            return other => freeblockcatid == other.freeblockcatid;
        }
    }
}
