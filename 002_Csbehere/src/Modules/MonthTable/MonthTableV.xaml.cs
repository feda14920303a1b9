/*
 * Code-behind that loads the view and binds it to a MonthTableVM built from this view's MainGrid.
 */
using System.Windows.Controls;

namespace Csbehere.Modules.MonthTable;

[MonthTableModuleInfo]
public partial class MonthTableV
{
    public MonthTableV()
    {
        InitializeComponent();
        DataContext = new MonthTableVM(MainGrid);
    }
}
