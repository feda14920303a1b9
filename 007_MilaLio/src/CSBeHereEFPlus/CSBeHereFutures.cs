/*
 * Builds deferred reads of a person's saved settings on a CsbehereDbContext with Entity Framework
 * Plus futures. Pending futures on a context run together in one round trip when the first one's
 * value is read. The extension methods only build queries and wrap them, or their Future()
 * results, in small holder classes; reading Value() or the indexer is what produces results.
 * FuturePersonSettingsList keeps plain queries so the caller can choose an empty-list or a
 * null-when-unsaved reading before any future is registered. A separate helper narrows
 * authentication queries to a time range.
 */
using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Z.EntityFramework.Plus;

namespace CSBeHereEFPlus
{
    /// <summary>
    /// A person's saved view settings (checked people, integers, checkboxes) read as futures, so
    /// that a screen sends all its setting queries at once. Without a person nothing is found.
    /// </summary>
    public static class CSBeHereFutures
    {
        /// <summary>
        /// The people saved in the person's settings set of the given name.
        /// </summary>
        public static FuturePersonSettingsList<person> PersonSettingsPersonList(this CsbehereDbContext ctx, int? personid, string name)
        {
            // Two queries are built. The first finds the settings sets with this person and name
            // and only tells whether anything was saved. The second finds the people linked from
            // such sets and drops links whose person is null. Neither query runs here.
            return new FuturePersonSettingsList<person>(
                ctx.personsettingssets.Where(s => s.personid == personid && s.pssetname == name),
                ctx.personsettingspersons.Where(sp => sp.personsettingsset.personid == personid && sp.personsettingsset.pssetname == name && sp.person != null).Select(sp => sp.person));
        }

        /// <summary>
        /// Same pattern as PersonSettingsPersonList, for terminals linked from the named set.
        /// </summary>
        public static FuturePersonSettingsList<terminal> PersonSettingsTerminalList(this CsbehereDbContext ctx, int? personid, string name)
        {
            return new FuturePersonSettingsList<terminal>(
                ctx.personsettingssets.Where(s => s.personid == personid && s.pssetname == name),
                ctx.personsettingsterminals.Where(st => st.personsettingsset.personid == personid && st.personsettingsset.pssetname == name && st.terminal != null).Select(st => st.terminal));
        }

        /// <summary>
        /// Same pattern again, for authentication devices linked from the named set.
        /// </summary>
        public static FuturePersonSettingsList<authentdevice> PersonSettingsAuthentDeviceList(this CsbehereDbContext ctx, int? personid, string name)
        {
            return new FuturePersonSettingsList<authentdevice>(
                ctx.personsettingssets.Where(s => s.personid == personid && s.pssetname == name),
                ctx.personsettingsauthentdevices.Where(sd => sd.personsettingsset.personid == personid && sd.personsettingsset.pssetname == name && sd.authentdevice != null).Select(sd => sd.authentdevice));
        }

        public static FuturePersonStructValue<int> PreparePersonInt(this CsbehereDbContext ctx, int? personid, string name)
        {
            // Unlike the list methods, this registers its future at once. Value() later expects
            // zero or one saved int for this person and name.
            return new FuturePersonStructValue<int>(ctx.personints.Where(pi => pi.personid == personid && pi.intname == name).Select(pi => pi.intvalue).Future());
        }

        public static FuturePersonCheckboxes PreparePersonCheckboxes(this CsbehereDbContext ctx, int? personid, params string[] names)
        {
            // One future covers all the requested names, because names.Contains becomes an IN list
            // in the query. The indexer then picks a single name from the loaded rows. With no
            // names passed, no bit can match.
            return new FuturePersonCheckboxes(ctx.personbits.Where(pb => pb.personid == personid && names.Contains(pb.bitname)).Future());
        }

        /// <summary>
        /// Passes from "from" to before toExclusive; a missing bound leaves that side open.
        /// </summary>
        public static IQueryable<authentication> AuthenticationsFilterElletra(this IQueryable<authentication> authentications, DateTime? from, DateTime? toExclusive)
        {
            // Each bound adds its own Where, so a null bound adds no condition. Example: from
            // 08:00 and toExclusive 09:00 keeps a pass requested at 08:00 but not one at 09:00.
            if (from != null)
                authentications = authentications.Where(a => a.requesttime >= from.Value);
            if (toExclusive != null)
                authentications = authentications.Where(a => a.requesttime < toExclusive.Value);
            return authentications;
        }
    }

    public class FuturePersonSettingsList<T>
    {
        /// <summary>
        /// Only Future_Null reads _sets, to tell a setting that was never saved from one saved
        /// empty.
        /// </summary>
        private readonly IQueryable<personsettingsset> _sets;
        private readonly IQueryable<T> _items;

        internal FuturePersonSettingsList(IQueryable<personsettingsset> sets, IQueryable<T> items)
        {
            _sets = sets;
            _items = items;
        }

        /// <summary>
        /// Nothing saved reads as an empty list.
        /// </summary>
        public FuturePersonSettingsList_Empty<T> Future_Empty() => new FuturePersonSettingsList_Empty<T>(_items.Future());

        /// <summary>
        /// Nothing saved reads as null, an empty saved list as empty.
        /// </summary>
        public FuturePersonSettingsList_Nulling<T> Future_Null() => new FuturePersonSettingsList_Nulling<T>(_sets.DeferredAny().FutureValue(), _items.Future());

        /// <summary>
        /// Runs the items query right away with ToList, outside any future batch. An unsaved
        /// setting gives an empty list here.
        /// </summary>
        public IEnumerable<T> Immediate_Empty() => _items.ToList();
    }

    public class FuturePersonSettingsList_Empty<T>
    {
        private readonly QueryFutureEnumerable<T> _items;

        internal FuturePersonSettingsList_Empty(QueryFutureEnumerable<T> items)
        {
            _items = items;
        }

        /// <summary>
        /// Reading the future runs every future pending on the context if they have not yet run,
        /// then copies the items into a new list. No saved set gives an empty list.
        /// </summary>
        public IEnumerable<T> Value() => _items.ToList();
    }

    public class FuturePersonSettingsList_Nulling<T>
    {
        private readonly QueryFutureValue<bool> _exists;
        private readonly QueryFutureEnumerable<T> _items;

        internal FuturePersonSettingsList_Nulling(QueryFutureValue<bool> exists, QueryFutureEnumerable<T> items)
        {
            _exists = exists;
            _items = items;
        }

        /// <summary>
        /// Both futures were registered together, so reading _exists.Value runs them in one batch.
        /// When no set exists, the result is null and the items are not read; a saved set with no
        /// items gives an empty list.
        /// </summary>
        public IEnumerable<T> Value() => _exists.Value ? _items.ToList() : null;
    }

    public class FuturePersonStructValue<T> where T : struct
    {
        /// <summary>
        /// Holds every matching int. Value() maps each to T? first, so no row gives null rather
        /// than 0, while two or more rows for one person and name make SingleOrDefault throw
        /// InvalidOperationException.
        /// </summary>
        private readonly QueryFutureEnumerable<T> _values;

        internal FuturePersonStructValue(QueryFutureEnumerable<T> values)
        {
            _values = values;
        }

        /// <summary>
        /// Null when the setting is not saved.
        /// </summary>
        public T? Value() => _values.Select(v => (T?)v).SingleOrDefault();
    }

    public class FuturePersonCheckboxes
    {
        /// <summary>
        /// Holds the bits loaded for the names passed to PreparePersonCheckboxes, and the indexer
        /// filters them in memory. A name that was not passed reads as null, and two saved rows for
        /// one name make SingleOrDefault throw InvalidOperationException.
        /// </summary>
        private readonly QueryFutureEnumerable<personbit> _bits;

        internal FuturePersonCheckboxes(QueryFutureEnumerable<personbit> bits)
        {
            _bits = bits;
        }

        /// <summary>
        /// Null when the checkbox is not saved.
        /// </summary>
        public bool? this[string name] => _bits.Where(b => b.bitname == name).Select(b => (bool?)b.bitvalue).SingleOrDefault();
    }
}
