/*
 * Describes one named block of free days, from fromdate to todate, with an externalid string. It
 * belongs to a free-block category through both freeblockcatid and the freeblockcat navigation.
 * Identity is freedayblockid alone. Nothing here checks that todate is not before fromdate.
 */
using Lantavex.Base;
using Lantavex.Entity;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace CSBeHereEFModel
{
    [MetadataType(typeof(freedayblockMetadata))]
    public class freedayblock : BaseModel, IComparableByKey<freedayblock>
    {
        private int _freedayblockid;
        private int _freeblockcatid;
        private DateTime _fromdate;
        private DateTime _todate;
        private string _name;
        private string _externalid;
        private freeblockcat _freeblockcat;

        public int freedayblockid
        {
            get { return _freedayblockid; }
            set { this.SetProperty(ref _freedayblockid, value, "freedayblockid"); }
        }

        public int freeblockcatid
        {
            get { return _freeblockcatid; }
            set { this.SetProperty(ref _freeblockcatid, value, "freeblockcatid"); }
        }

        public DateTime fromdate
        {
            get { return _fromdate; }
            set { this.SetProperty(ref _fromdate, value, "fromdate"); }
        }

        public DateTime todate
        {
            get { return _todate; }
            set { this.SetProperty(ref _todate, value, "todate"); }
        }

        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }

        public string externalid
        {
            get { return _externalid; }
            set { this.SetProperty(ref _externalid, value, "externalid"); }
        }

        public virtual freeblockcat freeblockcat
        {
            get { return _freeblockcat; }
            set { this.SetProperty(ref _freeblockcat, value, "freeblockcat"); }
        }

        /// <summary>
        /// A null other throws NullReferenceException when its id is read.
        /// </summary>
        public bool KeyEquals(freedayblock other)
        {
            return freedayblockid == other.freedayblockid;
        }

        public Expression<Func<freedayblock, bool>> GetKeyComparer()
        {
            return other => freedayblockid == other.freedayblockid;
        }

        /// <summary>
        /// Metadata class read through the MetadataType attribute above. Its fields are matched to
        /// the entity's properties by name, so freeblockcat becomes required and labelled
        /// Kategorie. name takes its required rule and label from namedMetadataBase. The private
        /// constructor keeps the class from being created; it is only inspected.
        /// </summary>
        internal sealed class freedayblockMetadata : namedMetadataBase
        {
            [Required, Display(Name = "Kategorie")]
            public freeblockcat freeblockcat;

            private freedayblockMetadata()
            {
            }
        }
    }
}
