using CSBeHereEFModel;

namespace Csbehere.Modules
{
    /// <summary>
    /// Gives an editor its item in the editor's own context: a new one, the one being edited, or a copy.
    /// </summary>
    public interface IEntityFactory<T>
    {
        T CreateAndRegisterNew(CsbehereDbContext dbctx);

        T FindInContext(CsbehereDbContext dbctx, T a);

        T CreateAndRegisterDuplicate(CsbehereDbContext dbctx, T a);
    }
}
