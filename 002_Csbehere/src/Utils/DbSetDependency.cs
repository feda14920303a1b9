using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CSBeHereEFModel;

namespace Csbehere.Utils
{
    /// <summary>
    /// The rows of a set of the editor's context, in the query's order, read again on each enumeration, so choices
    /// are the context's own entities.
    /// </summary>
    public class DbSetDependency<T> : IEnumerable<T> where T : class
    {
        readonly CsbehereDbContext ctx;
        readonly Func<IQueryable<T>, IQueryable<T>> query;

        public DbSetDependency(CsbehereDbContext ctx, Func<IQueryable<T>, IQueryable<T>> query)
        {
            this.ctx = ctx;
            this.query = query;
        }

        public IEnumerator<T> GetEnumerator() => query(ctx.Set<T>()).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
