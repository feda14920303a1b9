/*
 * Stores one logged exception: its time, message, full text, computer name, a nullable
 * networkdeployed flag, three version strings, and two child collections for inner exception logs
 * and execution records. The constructor fills both collections with empty ObservableCollections,
 * so items can be added to a new instance right away. Identity is the integer id alone.
 * completetext flattens the outer message and text, plus every inner exception, into one multiline
 * string.
 */
using Lantavex.Base;
using Lantavex.Entity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace CSBeHereEFModel
{
    public class exceptionlog : BaseModel, IComparableByKey<exceptionlog>
    {
        private int _id;
        private DateTime _exdatetime;
        private string _msg;
        private string _exceptionlog1;
        private string _computername;
        private bool? _networkdeployed;
        private string _assemblyversion;
        private string _fileversion;
        private string _productversion;
        private ICollection<innerexceptionlog> _innerexceptionlogs;
        private ICollection<executioninfo> _executioninfoes;

        /// <summary>
        /// The assignments go through the property setters rather than the fields, so SetProperty
        /// is called for both collections during construction.
        /// </summary>
        public exceptionlog()
        {
            innerexceptionlogs = new ObservableCollection<innerexceptionlog>();
            executioninfoes = new ObservableCollection<executioninfo>();
        }

        public int id
        {
            get { return _id; }
            set { this.SetProperty(ref _id, value, "id"); }
        }

        public DateTime exdatetime
        {
            get { return _exdatetime; }
            set { this.SetProperty(ref _exdatetime, value, "exdatetime"); }
        }

        public string msg
        {
            get { return _msg; }
            set { this.SetProperty(ref _msg, value, "msg"); }
        }

        public string exceptionlog1
        {
            get { return _exceptionlog1; }
            set { this.SetProperty(ref _exceptionlog1, value, "exceptionlog1"); }
        }

        public string computername
        {
            get { return _computername; }
            set { this.SetProperty(ref _computername, value, "computername"); }
        }

        public bool? networkdeployed
        {
            get { return _networkdeployed; }
            set { this.SetProperty(ref _networkdeployed, value, "networkdeployed"); }
        }

        public string assemblyversion
        {
            get { return _assemblyversion; }
            set { this.SetProperty(ref _assemblyversion, value, "assemblyversion"); }
        }

        public string fileversion
        {
            get { return _fileversion; }
            set { this.SetProperty(ref _fileversion, value, "fileversion"); }
        }

        public string productversion
        {
            get { return _productversion; }
            set { this.SetProperty(ref _productversion, value, "productversion"); }
        }

        public virtual ICollection<innerexceptionlog> innerexceptionlogs
        {
            get { return _innerexceptionlogs; }
            set { this.SetProperty(ref _innerexceptionlogs, value, "innerexceptionlogs"); }
        }

        public virtual ICollection<executioninfo> executioninfoes
        {
            get { return _executioninfoes; }
            set { this.SetProperty(ref _executioninfoes, value, "executioninfoes"); }
        }

        public bool KeyEquals(exceptionlog other) => id == other.id;
        public Expression<Func<exceptionlog, bool>> GetKeyComparer() => other => id == other.id;

        public string completetext
        {
            get
            {
                // Builds a sequence whose first item is msg, a newline and exceptionlog1. After it
                // comes, for each inner log in the collection's enumeration order, its msg, a
                // newline and its exceptionlog. All items are then joined with newlines. With msg
                // "A", exceptionlog1 "B" and one inner log of "C" and "D", the result is A, B, C,
                // D on four lines. Null strings concatenate as empty. If innerexceptionlogs was
                // set to null, Select throws.
                return string.Join(Environment.NewLine, new[] { msg + Environment.NewLine + exceptionlog1 }.Concat(innerexceptionlogs.Select(iel => iel.msg + Environment.NewLine + iel.exceptionlog)));
            }
        }
    }
}
