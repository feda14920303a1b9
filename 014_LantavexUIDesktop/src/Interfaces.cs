using System;
using System.Collections.Generic;
using System.Windows;

namespace Lantavex.UI.Desktop
{
    /// <summary>
    /// The host's tabs, on which the static DocumentManager works.
    /// </summary>
    public interface IDocumentManager
    {
        T TrySelectDocument<T>(Func<T, bool> f, Action<T> doBeforeGoTo) where T : FrameworkElement;

        T CreateDocument<T>(Type righttype, Func<T> c) where T : FrameworkElement;

        IEnumerable<IDocumentInfo> GetDocuments();

        void CloseDocument(IDocumentInfo di);

        void ForceCloseDocument(IDocumentInfo di);
    }

    public interface IDocumentInfo
    {
        FrameworkElement Document { get; }
    }

    public interface IHasContextButtons
    {
        IEnumerable<ButtonData> ContextButtons { get; }
    }

    public interface ICanClose
    {
        DataState CanClose();
    }

    public interface ISavableDataState
    {
        string Title { get; }

        void ProcessSaveRequest();
    }

    public interface INotifyContextSaved
    {
        event EventHandler OnSave;
    }

    public interface IItemShower<T>
    {
        bool Contains(T item);
    }

    public interface IOverview
    {
    }

    /// <summary>
    /// A list that can be asked to select (and show) a given item.
    /// </summary>
    public interface ICanSelect<T>
    {
        void SelectItem(T item);
    }

    public interface IModuleWithAccessControl
    {
        IEnumerable<short> AccessLevels { get; set; }
    }

    public interface IRefreshable
    {
        void Refresh();
    }

    /// <summary>
    /// What a document answers when the host asks, with saving already approved, how its changes get saved.
    /// </summary>
    public enum AskSaveChangesResult
    {
        SaveInPlace,
        SaveOutOfPlace,
        Cancel
    }
}
