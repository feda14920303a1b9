/*
 * Models whether a module's data may be closed and how a save request is handled. NoChanges always
 * allows closing. The Changed variants hold the owning module and a save action: Changed_Savable
 * saves only when its prompt answers SaveInPlace, and Changed_NotSavable shows a message and lets
 * the user choose to discard. Subclasses supply the prompt, the save routine or the message text.
 */
using System.Windows;

namespace Lantavex.UI.Desktop;

public abstract class DataState
{
    public abstract bool EvaluateCanClose();

    public sealed class NoChanges : DataState
    {
        public override bool EvaluateCanClose()
        {
            return true;
        }
    }

    public abstract class Changed : DataState, ISavableDataState
    {
        public ICanClose Module { get; }

        /// <summary>
        /// Looks up the document whose DataContext is Module, and the lookup throws unless exactly
        /// one document has it.
        /// </summary>
        public string Title { get { return DocumentManager.GetTitleOfDocumentWithVM(Module); } }

        public abstract void ProcessSaveRequest();

        protected Changed(ICanClose amodule)
        {
            Module = amodule;
        }
    }

    /// <summary>
    /// EvaluateCanClose stays abstract here, so each concrete savable state decides closing on its
    /// own.
    /// </summary>
    public abstract class Changed_Savable : Changed
    {
        public abstract AskSaveChangesResult PreapprovedAskIfSave();

        protected abstract void SaveChanges();

        public Changed_Savable(ICanClose amodule) : base(amodule)
        {
        }

        public override void ProcessSaveRequest()
        {
            // Saving happens only when the document saves in place; any other answer leaves the
            // data unsaved.
            if (PreapprovedAskIfSave() == AskSaveChangesResult.SaveInPlace)
            {
                SaveChanges();
            }
        }
    }

    public abstract class Changed_NotSavable : Changed
    {
        protected abstract string GetUnsavableText();

        public Changed_NotSavable(ICanClose amodule) : base(amodule)
        {
        }

        public override void ProcessSaveRequest()
        {
            MessageBox.Show(GetUnsavableText());
        }

        public override bool EvaluateCanClose()
        {
            // Closing is allowed only when the user answers Yes, and No keeps the module open.
            return MessageBox.Show(GetUnsavableText(), "Zadání nejde uložit, zahodit změny?", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }
    }

    public sealed class Changed_NotSavable_Simple : Changed_NotSavable
    {
        readonly string simpletext;

        public Changed_NotSavable_Simple(ICanClose amodule, string asimpletext) : base(amodule)
        {
            this.simpletext = asimpletext;
        }

        protected override string GetUnsavableText()
        {
            return simpletext;
        }
    }
}
