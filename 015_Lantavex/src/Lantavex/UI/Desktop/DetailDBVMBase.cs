using System.Data.Entity;
using System.Linq;
using Lantavex.Base;
using Lantavex.Entity;

namespace Lantavex.UI.Desktop
{
    /// <summary>
    /// It is assumed that the supplied item is tracked until the editor closes
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DetailDBVMBase<T, C> : DetailVMBase<T> where T : class, IComparableByKey<T>, IKeyEquatable<T> where C : DbContext, new()
    {
        protected C dbctx = new C();

        public DetailDBVMBase(T item) : base(item) { }

        /// <summary>
        /// Loads the item again through this view model's own context by its key; Single throws if
        /// no row or several rows match.
        /// </summary>
        protected override T GetItemForShow(T a) => dbctx.Set<T>().Single(a.GetKeyComparer());
    }
}
