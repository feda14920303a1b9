using System;
using System.Data.Entity;
using System.Windows;

namespace Lantavex.UI.Desktop
{
    /// <summary>
    /// Let's assume that only one changes can be done at a single moment only, when opening a window (a check for validity is considered to be enough).
    /// This type exists only to the convenience of usage
    /// </summary>
    /// <typeparam name="CtxClass"></typeparam>
    public abstract class DBBasedVMAnc<CtxClass> : EditorAnc, IDisposable where CtxClass : DbContext, Entity.ISaveExceptionClassifier, new()
    {
        public CtxClass dbctx { get; set; } = new CtxClass();

        public override DataState InternalCanClose()
        {
            // Unsaved changes are detected only through the change tracker, so entities loaded
            // with AsNoTracking never count as changes.
            if (dbctx.ChangeTracker.HasChanges())
                if (ChangesSavable(out var cannotremark))
                    return new EditorAnc_Changed_Savable(this);
                else
                    return new DataState.Changed_NotSavable_Simple(this, cannotremark);
            else
                return new DataState.NoChanges();
        }

        protected override bool InternalSave()
        {
            // Any exception from SaveChanges propagates; reaching the return means everything was
            // written.
            dbctx.SaveChanges();
            return true;
        }

        protected override bool TryHandleSaveError(Exception e)
        {
            // The context decides whether an exception is meant for users; returning false leaves
            // the error to the base class handling.
            if (dbctx.IsUserShowableException(e, out var caption))
            {
                MessageBox.Show(caption);
                return true;
            }
            return false;
        }

        private bool disposedValue = false;

        /// <summary>
        /// Only a flag is set here; the context is not disposed by this method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
