using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;

namespace Lantavex.UI.Desktop
{
    /// <summary>
    /// The delegate can not cache the results, if cache is needed, it should be supplied as a simple result IEnumerable<ItemClass> itemlist. The delegate result will be materialized in other cases.
    public class DelegateDbItemReader<ItemClass, C> : DbItemReaderAnc<ItemClass, C> where ItemClass : class where C : DbContext, new()
    {
        private readonly Func<C, IQueryable<ItemClass>> qcreator;
        private readonly bool needspeciallazyloading;
        /// <param name="aneedspeciallazyloading">No tracking (cache) will be created else</param>
        public DelegateDbItemReader(Func<C, IQueryable<ItemClass>> aqcreator, bool aneedspeciallazyloading) : base(new C())
        {
            qcreator = aqcreator;
            needspeciallazyloading = aneedspeciallazyloading;
        }

        public override IEnumerable<ItemClass> ReadItems()
        {
            // The delegate only builds the query against the reader's own context; nothing runs
            // until the result is enumerated.
            var q = qcreator(dbctx);
            // Without the flag, results are untracked, so lazy loading and change detection do not
            // apply to them.
            if (!needspeciallazyloading)
                q = q.AsNoTracking();
            // The query is returned unmaterialized and runs again on every enumeration.
            return q; // Needed to set the IEnumerable of the correct type 
        }
    }
}
