/*
 * Lists one entity set from a caller-supplied DbContext, which disposing the reader also disposes.
 */
using System.Collections.Generic;
using System.Data.Entity;

namespace Lantavex.UI.Desktop
{
    /// <summary>
    /// DbContext will never be created
    /// </summary>
    /// <typeparam name="ItemClass"></typeparam>
    public class SimpleDbItemReader<ItemClass> : DbItemReaderAnc<ItemClass, DbContext> where ItemClass : class
    {
        public SimpleDbItemReader(DbContext dbc) : base(dbc)
        {
        }

        /// <summary>
        /// AsNoTracking keeps the returned entities out of the change tracker.
        /// </summary>
        public override IEnumerable<ItemClass> ReadItems() => dbctx.Set<ItemClass>().AsNoTracking();
    }
}
