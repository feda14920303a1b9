namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using System.Data.Entity;
    using System.Linq;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A chip (key) given to a person. keybinarydata1 holds the bytes as read; wiegand26, viscode and fullem
    /// are the codes readers of the other kinds deliver for it, or null where that reader cannot tell it apart.
    /// </summary>
    public class personkey : BaseModel, IKeyEquatable<personkey>, IComparableByKey<personkey> 
    {
        public personkey()
        {
            this.personkeyassignmenthistories = new HashSet<personkeyassignmenthistory>();
        }
    
        #region Primitive Properties
    
        private int _personkeyid;
        private System.Nullable<int> _personid;
        private System.Nullable<int> _persondutyid;
        private int _personkeycatid;
        private string _name;
        private KeyTechId _keytechid;
        private byte[] _keybinarydata1;
        private byte[] _wiegand26;
        private byte[] _viscode;
        private byte[] _fullem;
        private person _person;
        private personduty _personduty;
        private personkeycat _personkeycat;
        private ICollection<personkeyassignmenthistory> _personkeyassignmenthistories;
        public int personkeyid
        {
            get { return _personkeyid; }
            set { this.SetProperty(ref _personkeyid, value, "personkeyid"); }
        }
        public System.Nullable<int> personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public System.Nullable<int> persondutyid
        {
            get { return _persondutyid; }
            set { this.SetProperty(ref _persondutyid, value, "persondutyid"); }
        }
        public int personkeycatid
        {
            get { return _personkeycatid; }
            set { this.SetProperty(ref _personkeycatid, value, "personkeycatid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public KeyTechId keytechid
        {
            get { return _keytechid; }
            set { this.SetProperty(ref _keytechid, value, "keytechid"); }
        }
        public byte[] keybinarydata1
        {
            get { return _keybinarydata1; }
            set { this.SetProperty(ref _keybinarydata1, value, "keybinarydata1"); }
        }
        public byte[] wiegand26
        {
            get { return _wiegand26; }
            set { this.SetProperty(ref _wiegand26, value, "wiegand26"); }
        }
        public byte[] viscode
        {
            get { return _viscode; }
            set { this.SetProperty(ref _viscode, value, "viscode"); }
        }
        public byte[] fullem
        {
            get { return _fullem; }
            set { this.SetProperty(ref _fullem, value, "fullem"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
        public virtual personduty personduty
        {
            get { return _personduty; }
            set { this.SetProperty(ref _personduty, value, "personduty"); }
        }
        public virtual personkeycat personkeycat
        {
            get { return _personkeycat; }
            set { this.SetProperty(ref _personkeycat, value, "personkeycat"); }
        }
        public virtual ICollection<personkeyassignmenthistory> personkeyassignmenthistories
        {
            get { return _personkeyassignmenthistories; }
            set { this.SetProperty(ref _personkeyassignmenthistories, value, "personkeyassignmenthistories"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(personkey other)
        {
            return personkeyid == other.personkeyid;
        }
    
        public Expression<Func<personkey, bool>> GetKeyComparer()
        {
            return other => personkeyid == other.personkeyid;
        }
    
        #endregion
        #region Custom code
    
        /// <summary>
        /// When the key was given to the person who holds it, from its handover history; null when
        /// nobody holds it or the history does not tell.
        /// </summary>
        public DateTime? AssignedOn => personid == null ? null
            : personkeyassignmenthistories.Where(h => h.personid == personid).Select(h => (DateTime?)h.assignmentdate).Max();
    
        /// <summary>
        /// Stores the chip as read and the codes the other kinds of readers give for it.
        /// </summary>
        public void SetData(KeyTechId kti, byte[] data)
        {
            var codes = Codes(kti, data);
            keytechid = kti;
            keybinarydata1 = data;
            wiegand26 = codes.wiegand26;
            viscode = codes.viscode;
            fullem = codes.fullem;
        }
    
        /// <summary>
        /// Takes over a reading of the same chip when it tells more than what is stored, e.g. a full
        /// EM reading of a chip registered by its wiegand26 code.
        /// </summary>
        public void PreciseInfos(KeyTechId kti, byte[] data)
        {
            if (Precision(kti) > Precision(keytechid))
                SetData(kti, data);
        }
    
        /// <summary>
        /// The key among keys that is the same chip as the reading: one with the same reading, else
        /// one with the same MIVEZO code, else, where one side knows only the wiegand26 code, one with
        /// that code. Keys deleted in ctx are passed over.
        /// </summary>
        public static personkey FindPersonKey(CsbehereDbContext ctx, IQueryable<personkey> keys, KeyTechId kti, byte[] data)
        {
            var c = Codes(kti, data);
            var candidates = keys.Where(k => (k.keytechid == kti && k.keybinarydata1 == data)
                    || (c.viscode != null && k.viscode == c.viscode)
                    || (c.wiegand26 != null && k.wiegand26 == c.wiegand26 && (kti == KeyTechId.wiegand26 || k.keytechid == KeyTechId.wiegand26)))
                .ToList()
                .Where(k => ctx.Entry(k).State != EntityState.Deleted);
            return Best(candidates, kti, data, c);
        }
    
        /// <summary>
        /// As FindPersonKey, among keys already in memory.
        /// </summary>
        public static personkey FindPersonKeyLocal(CsbehereDbContext ctx, IEnumerable<personkey> keys, KeyTechId kti, byte[] data)
        {
            var c = Codes(kti, data);
            var candidates = keys.Where(k => (k.keytechid == kti && Same(k.keybinarydata1, data))
                    || (c.viscode != null && Same(k.viscode, c.viscode))
                    || (c.wiegand26 != null && Same(k.wiegand26, c.wiegand26) && (kti == KeyTechId.wiegand26 || k.keytechid == KeyTechId.wiegand26)))
                .Where(k => ctx.Entry(k).State != EntityState.Deleted)
                .ToList();
            return Best(candidates, kti, data, c);
        }
    
        private static personkey Best(IEnumerable<personkey> candidates, KeyTechId kti, byte[] data, (byte[] wiegand26, byte[] viscode, byte[] fullem) c)
        {
            return candidates.FirstOrDefault(k => k.keytechid == kti && Same(k.keybinarydata1, data))
                ?? candidates.FirstOrDefault(k => c.viscode != null && Same(k.viscode, c.viscode))
                ?? candidates.FirstOrDefault();
        }
    
        private static bool Same(byte[] a, byte[] b) => a != null && b != null && a.SequenceEqual(b);
    
        private static int Precision(KeyTechId kti)
        {
            switch (kti)
            {
                case KeyTechId.wiegand26:
                    return 0;
                case KeyTechId.visfullem:
                case KeyTechId.visflipfullem:
                    return 1;
                default:
                    return 2;
            }
        }
    
        /// <summary>
        /// The wiegand26 code (3 bytes), the MIVEZO code (4 bytes) and the full EM data (5 bytes) of a
        /// reading, each null where that reader cannot tell the chip apart.
        /// </summary>
        private static (byte[] wiegand26, byte[] viscode, byte[] fullem) Codes(KeyTechId kti, byte[] data)
        {
            switch (kti)
            {
                case KeyTechId.wiegand26:
                    return (data, null, null);
                case KeyTechId.descriptor:
                    return (data.Skip(2).ToArray(), data.Skip(1).ToArray(), data);
                case KeyTechId.visfullem:
                    return (null, data, null);
                case KeyTechId.visflipfullem:
                    return (data.Skip(1).ToArray(), data, null);
                case KeyTechId.mifareuid:
                    return (data.Skip(data.Length - 3).ToArray(), CsbehereDbContext.GetMIVEZOCodeFromMifare(data).ToArray(), null);
                default:
                    throw new ArgumentOutOfRangeException(nameof(kti));
            }
        }
    
        #endregion
    }
}
