/*
 * Base for list views. DoZobrazit marks the application busy, recomputes the list through the
 * subclass's spocti and assigns it to Prehled, which raises a change notification. ContextButtons
 * offers refresh (F5) and print (Ctrl+P) buttons. CreateSimpleEditor_EDC opens an editor document
 * whose save event triggers the same refresh.
 */
using Lantavex.UI.Generic;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lantavex.UI.Desktop;
public abstract class ListingVMBase<T> : UserModuleVM, IHasContextButtons
{
    List<T> _prehled;

    [Obsolete("Use UserModule.Title")]
    public virtual string TabTitle { get; }

    public List<T> Prehled { get { return _prehled; } protected set { SetProperty(ref _prehled, value); } }

    T _selectedItem;
    public T SelectedItem { get { return _selectedItem; } set { SetProperty(ref _selectedItem, value); } }

    /// <summary>
    /// Returns a new RelayCommand on every read.
    /// </summary>
    public ICommand Zobrazit { get { return new RelayCommand(DoZobrazit); } }

    protected void DoZobrazit()
    {
        AppBusyManager.SetBusyState();
        Prehled = spocti();
    }

    protected abstract List<T> spocti();

    /// <summary>
    /// Must be set before printing, because the print command reads MainGrid.Columns; the
    /// parameterless constructor leaves it null.
    /// </summary>
    public DataGrid MainGrid { get; set; }

    protected ListingVMBase()
    {
    }

    protected ListingVMBase(DataGrid d)
    {
        MainGrid = d;
    }

    ~ListingVMBase()
    {
    }

    public virtual IEnumerable<ButtonData> ContextButtons
    {
        get
        {
            // Builds new ButtonData objects on every read. FindResource throws if either drawing
            // resource is missing from the application, and printing is enabled only while Prehled
            // is non-null.
            return new[] {
                new ButtonData
                {
                    Action = DoZobrazit,
                    Label = DLabels.Aktualizovat,
                    Drawing = (System.Windows.Media.Drawing)System.Windows.Application.Current.FindResource("DG_Refresh"),
                    KeyGesture = new KeyGesture(Key.F5),
                },
            new ButtonData
            {
                Command = new RelayCommand(() => {GenericReportV.PrintInteractive(DocumentManager.GetTitleOfDocumentWithVM(this), MainGrid.Columns, Prehled!); },()=>Prehled != null),
                Label=DLabels.Tisk,
                Drawing = (System.Windows.Media.Drawing)System.Windows.Application.Current.FindResource("_085_printerDrawingGroup"),
                KeyGesture=new KeyGesture(Key.P,ModifierKeys.Control)
                }
            };

        }
    }

    protected void DetailSaved(object sender, System.EventArgs e)
    {
        DoZobrazit();
    }

    protected ItemEditViewModelClass CreateSimpleEditor_EDC<ItemEditViewClass, ItemEditViewModelClass>(System.Func<ItemEditViewModelClass> vmcreator)
            where ItemEditViewClass : UserControl, new()
            where ItemEditViewModelClass : class, INotifyContextSaved
    {
        var page = DocumentManager.CreateDocument_EDC<ItemEditViewClass, ItemEditViewModelClass>(vmcreator);
        // The editor's OnSave reloads this listing, and the handler keeps this view-model
        // reachable from the editor while the editor lives.
        page.OnSave += new System.EventHandler(this.DetailSaved);
        return page;
    }
}
