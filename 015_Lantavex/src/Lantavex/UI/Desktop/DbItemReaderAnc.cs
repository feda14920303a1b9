using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace Lantavex.UI.Desktop
{
    /// <summary>
    /// Uses dbcontext by the convenience of other class. It will NEVER provide a context to user! User callbacks must never create contexts, if they are not their.
    /// </summary>
    /// <typeparam name="ItemClass"></typeparam>
    /// <typeparam name="C"></typeparam>
    public abstract class DbItemReaderAnc<ItemClass, C> : ItemReader<ItemClass> where ItemClass : class where C : DbContext
    {
        protected readonly C dbctx;
        protected DbItemReaderAnc(C dbc)
        {
            dbctx = dbc;
        }

        public override void Dispose()
        {
            base.Dispose();
            dbctx.Dispose();
        }
    }
}
