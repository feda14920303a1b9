/*
 * Five indexer classes give name-based access to the context's global tables for strings, ints,
 * bits, teams and person groups. Each getter and setter first calls GlobalRow.Find, which finds
 * the row by its name key and treats a row marked for deletion as missing. Setters only stage
 * changes in the context: a null value removes an existing row, a missing row is added, and an
 * existing one is updated in place. For example, setting globalintindexer["x"] = 5 with no row
 * adds a globalint with id "x" and value 5, and reading "x" again before saving returns 5.
 */
namespace CSBeHereEFModel
{
    using System.Data.Entity;

    /// <summary>
    /// Named texts of the installation (globalstrings). A missing name reads as null and writing
    /// null removes it; changes are saved with the context.
    /// </summary>
    public class globalstringsindexer
    {
        /// <summary>
        /// The context that both reads and staged changes go through. All indexers over one context
        /// see each other's unsaved changes.
        /// </summary>
        private readonly CsbehereDbContext _ctx;

        public globalstringsindexer(CsbehereDbContext ctx)
        {
            _ctx = ctx;
        }

        public string this[string name]
        {
            get { return GlobalRow.Find(_ctx, _ctx.globalstrings, name)?.stringvalue; }
            set
            {
                // Looked up once and then used for all three branches, so the choice between
                // remove, add and update matches the row's state at this moment.
                var row = GlobalRow.Find(_ctx, _ctx.globalstrings, name);
                // Null means delete. When no row exists it is a no-op, so setting an absent name
                // to null does nothing.
                if (value == null)
                {
                    if (row != null)
                        _ctx.globalstrings.Remove(row);
                }
                else if (row == null)
                    _ctx.globalstrings.Add(new globalstring { globalstringid = name, stringvalue = value });
                else
                    row.stringvalue = value;
            }
        }
    }

    /// <summary>
    /// Named numbers of the installation (globalints), as globalstringsindexer.
    /// </summary>
    public class globalintindexer
    {
        private readonly CsbehereDbContext _ctx;

        public globalintindexer(CsbehereDbContext ctx)
        {
            _ctx = ctx;
        }

        /// <summary>
        /// Nullable so that a missing name reads as null rather than 0.
        /// </summary>
        public int? this[string name]
        {
            get { return GlobalRow.Find(_ctx, _ctx.globalints, name)?.intvalue; }
            set
            {
                var row = GlobalRow.Find(_ctx, _ctx.globalints, name);
                if (value == null)
                {
                    if (row != null)
                        _ctx.globalints.Remove(row);
                }
                else if (row == null)
                    _ctx.globalints.Add(new globalint { globalintid = name, intvalue = value.Value });
                else
                    row.intvalue = value.Value;
            }
        }
    }

    /// <summary>
    /// Named yes/no values of the installation (globalbits), as globalstringsindexer.
    /// </summary>
    public class globalbitindexer
    {
        private readonly CsbehereDbContext _ctx;

        public globalbitindexer(CsbehereDbContext ctx)
        {
            _ctx = ctx;
        }

        public bool? this[string name]
        {
            get { return GlobalRow.Find(_ctx, _ctx.globalbits, name)?.bitvalue; }
            set
            {
                var row = GlobalRow.Find(_ctx, _ctx.globalbits, name);
                if (value == null)
                {
                    if (row != null)
                        _ctx.globalbits.Remove(row);
                }
                else if (row == null)
                    _ctx.globalbits.Add(new globalbit { globalbitid = name, bitvalue = value.Value });
                else
                    row.bitvalue = value.Value;
            }
        }
    }

    /// <summary>
    /// Named teams of the installation (globalteams), as globalstringsindexer.
    /// </summary>
    public class globalteamindexer
    {
        private readonly CsbehereDbContext _ctx;

        public globalteamindexer(CsbehereDbContext ctx)
        {
            _ctx = ctx;
        }

        public team this[string name]
        {
            // Reads the team navigation of the row. The result is null both when the name is
            // missing and when the row's team is null.
            get { return GlobalRow.Find(_ctx, _ctx.globalteams, name)?.team; }
            set
            {
                var row = GlobalRow.Find(_ctx, _ctx.globalteams, name);
                if (value == null)
                {
                    if (row != null)
                        _ctx.globalteams.Remove(row);
                }
                else if (row == null)
                    _ctx.globalteams.Add(new globalteam { globalteamid = name, team = value });
                else
                    row.team = value;
            }
        }
    }

    /// <summary>
    /// Named classes of the installation (globalpersongroups), as globalstringsindexer.
    /// </summary>
    public class globalpersongroupindexer
    {
        private readonly CsbehereDbContext _ctx;

        public globalpersongroupindexer(CsbehereDbContext ctx)
        {
            _ctx = ctx;
        }

        public persongroup this[string name]
        {
            get { return GlobalRow.Find(_ctx, _ctx.globalpersongroups, name)?.persongroup; }
            set
            {
                var row = GlobalRow.Find(_ctx, _ctx.globalpersongroups, name);
                if (value == null)
                {
                    if (row != null)
                        _ctx.globalpersongroups.Remove(row);
                }
                else if (row == null)
                    _ctx.globalpersongroups.Add(new globalpersongroup { globalpersongroupid = name, persongroup = value });
                else
                    row.persongroup = value;
            }
        }
    }

    /// <summary>
    /// Shared lookup behind all five indexers.
    /// </summary>
    internal static class GlobalRow
    {
        /// <summary>
        /// The row of that name, one added in the context included and one removed there left out.
        /// </summary>
        internal static T Find<T>(CsbehereDbContext ctx, DbSet<T> set, string name) where T : class
        {
            // DbSet.Find first checks entities the context already tracks, including newly added
            // ones, before querying the database. The name must be the table's whole key.
            var row = set.Find(name);
            // A tracked row marked Deleted is reported as missing, so a read after setting null
            // returns null before saving, and a later set takes the add branch.
            return row != null && ctx.Entry(row).State != EntityState.Deleted ? row : null;
        }
    }
}
