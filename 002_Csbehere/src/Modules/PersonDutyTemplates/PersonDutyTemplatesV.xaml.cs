/*
 * Lists duty templates in a table. The code-behind creates the view model on the inner grid of
 * maingridandstats. FillItems loads every template with its personduties, sorted by name, in a
 * short-lived context. Before deletion, the user is asked to confirm, with a dedicated warning if
 * any selected template still has a personduty assigned.
 */
using Lantavex.UI.Desktop;
using System.Windows;
using CSBeHereEFModel;
using System.Linq;
using System.Data.Entity;
using Lantavex.UI.Generic;
using Csbehere.Properties;

namespace Csbehere.Modules.PersonDutyTemplates
{
    [PersonDutyTemplatesModuleInfo]
    public partial class PersonDutyTemplatesV
    {
        public PersonDutyTemplatesV()
        {
            InitializeComponent();
            DataContext = new PersonDutyTemplatesVM(maingridandstats.InnerGrid);
        }
    }

    #region ViewModels
    class PersonDutyTemplatesVM :
          TableVMBase<CSBeHereEFModel.persondutytemplate, PersonDutyTemplateV, PersonDutyTemplateVM>
    {
        public PersonDutyTemplatesVM(System.Windows.Controls.DataGrid maingrid) : base(maingrid)
        {
        }

        protected override string GenericTitle => Labels.SablonyUvazku;

        protected override void FillItems()
        {
            using (var ctx = new CSBeHereEFModel.CsbehereDbContext())
            {
                // The ObservableCollection constructor enumerates the query inside the using
                // block. Include loads personduties eagerly, because the context is disposed right
                // after.
                Items = new System.Collections.ObjectModel.ObservableCollection<persondutytemplate>(ctx.persondutytemplates
                    .Include(pd => pd.personduties)
                    .OrderBy(pd => pd.name));
            }
        }

        /// <summary>
        /// Returns true only on a Yes answer. Either message lets the deletion go ahead when
        /// confirmed.
        /// </summary>
        protected override bool DeleteWarning()
        {
            using (var ctx = new CsbehereDbContext())
            {
                //Nacteni: zda existuje nejake prirazeni k nejakemu personalu pro tuto sablonu
                int[] templateids = SelectedItemsTyped.Select(pg => pg.persondutytemplateid).ToArray();
                // The local id array is compared inside the query. Only the first matching
                // personduty is fetched, and its name is the one shown in the warning.
                personduty pdt = ctx.personduties
                    .Where(pd => templateids.Any(pdtid => pdtid == pd.persondutytemplateid))
                    .FirstOrDefault();

                if (pdt != null)
                {
                    return MessageBox.Show(string.Format(Labels.SablonaMaPrirazeneUvazky, pdt.name), Labels.OdstraneniSablon, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                }

                return MessageBox.Show(string.Format(Labels.OpravduOdstranitSablonu, $"{string.Join(", ", SelectedItemsTyped.Select(i => i.name))}"), Labels.OdstraneniSablon,
                          MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
            }
        }
    }
    #endregion
}
