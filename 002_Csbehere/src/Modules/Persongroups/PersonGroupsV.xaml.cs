/*
 * Lists person groups in a table, loading each group with its persons and roles, sorted by name.
 * Deletion runs in two steps. DeleteCheck performs blocking checks and confirmations and records
 * in DeletePersonSettings whether links from person settings must also go. RemoveItemsFromDB then
 * reads that flag and bulk-deletes those links before the base removal. This means DeleteCheck has
 * to run before RemoveItemsFromDB.
 */
using Lantavex.UI.Desktop;
using Csbehere.Utils;
using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using Z.EntityFramework.Plus;

namespace Csbehere.Modules.Persongroups
{
    [PersonGroupsModuleInfo]
    [ItemShower(typeof(CSBeHereEFModel.persongroup))]
    public partial class PersonGroupsV
    {
        public PersonGroupsV()
        {
            InitializeComponent();
            DataContext = new PersonGroupsVM(maingridandstats.InnerGrid);
        }
    }

    #region ViewModels
    public class PersonGroupsVM :
          TableVMBase<CSBeHereEFModel.persongroup, PersonGroupV, PersonGroupVM>
    {
        public PersonGroupsVM(System.Windows.Controls.DataGrid maingrid) : base(maingrid)
        {
        }

        protected override string GenericTitle => (string)Application.Current.FindResource("Label_persongroups");

        protected override void FillItems()
        {
            using (var ctx = new CSBeHereEFModel.CsbehereDbContext())
            {
                Items = new System.Collections.ObjectModel.ObservableCollection<persongroup>(ctx.persongroups
                    .Include(pg => pg.persons)
                    .Include(pg => pg.roles)
                    .OrderBy(pg => pg.name));
            }
        }

        /// <summary>
        /// Posila na potvrzeni, jestli si uzivatel chce opravdu smazat - napr. za podminky, ze v nejake osobni konfiguraci se odkazuje na danou skupinu
        /// </summary>
        protected override bool DeleteCheck(IEnumerable<persongroup> items)
        {
            // The ids of the groups being deleted; all three queries below filter by them.
            var groupnrn = items.Select(pg => pg.persongroupid).ToArray();
            using (var ctx = new CsbehereDbContext())
            {
                //Nacteni obce: zalezi, jestli je trida uvedena v globalnim nastaveni: nelze
                globalpersongroup usedGlobal = ctx.globalpersongroups.Where(gpg => groupnrn.Contains(gpg.persongroupid)).FirstOrDefault();
                // A group referenced by a global setting blocks the deletion outright, with no
                // prompt. Only the first match found is reported.
                if (usedGlobal != null)
                {
                    MessageBox.Show($"Třída {usedGlobal.persongroup.name} je použita v globálním nastavení \"{usedGlobal.globalpersongroupid}\" a nelze ji tedy smazat.");
                    return false;
                }

                //Nacteni obce: zda je trida prirazena k nejake osobe. Pokud trida neni prazdna, je dotaz
                persongroup nonEmptyGroup = ctx.persongroups.Where(pg => groupnrn.Any(pgnr => pgnr == pg.persongroupid) && pg.persons.Any()).FirstOrDefault();
                // A group that still has persons needs a Yes answer; any other answer cancels the
                // whole deletion. Only the first such group is named.
                if (nonEmptyGroup != null
                    && MessageBox.Show($"Milý Obi-Wane... Třída {nonEmptyGroup.name}, kterou se chystáš zrušit není prázdná. I přes to si přeješ tuto třídu smazat?",
                            "Odstranění tříd", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    return false;

                //V nastaveni osob hledani pg s IDckama z listu
                var settingsSets = ctx.personsettingssets.Where(pss =>
                    pss.personsettingspersongroups.Any(pspg =>
                        groupnrn.Any(pgnr => pgnr == pspg.persongroupid))).ToList();

                if (settingsSets.Any())
                {
                    // Keeps only links whose group is one of the deleted ones, skipping links
                    // without a group. For example, if groups 3 and 7 are deleted and a set links
                    // groups 3 and 9, only group 3 is named.
                    var pgNames = settingsSets.SelectMany(l => l.personsettingspersongroups).Select(pspg => pspg.persongroup).Where(pg => pg != null && groupnrn.Any(pgnr => pgnr == pg.persongroupid)).Distinct().ToList().Select(i => i.name);

                    // Set names and owner names are each de-duplicated and joined with commas.
                    var pssNames = string.Join(", ", settingsSets.Select(pss => pss.pssetname).Distinct());

                    var pplNames = string.Join(", ", settingsSets.Select(pss => pss.person.firstnamelastname).Distinct());

                    //Budu se jeste ptat, jestli skutecne chce mazat i odkazy
                    if (MessageBox.Show(
                            $"Pozor, mazaná skupina {string.Join(", ", pgNames)} je uvedena v seznamu {pssNames} osoby {pplNames}. Opravdu smazat včetně těchto odkazů?",
                            $"{Application.Current.FindResource("Label_persongroup")} - odstranění",
                            MessageBoxButton.YesNo, MessageBoxImage.Stop) != MessageBoxResult.Yes)
                            return false;

                    // Remembered for RemoveItemsFromDB, which runs later in the same deletion.
                    DeletePersonSettings = true;   //Mazou se i odkazy v nastaveni osob
                }
                else
                    DeletePersonSettings = false;   //Odkazy v nastaveni osob nejsou

                //Posledni potvrzeni smazani
                return MessageBox.Show($"Opravdu si přejete odstranit skupinu/y {string.Join(", ", SelectedItemsTyped.Select(i => i.name))}?", "Odstranění skupin",
                          MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
            }
        }

        /// <summary>
        /// Null until DeleteCheck runs; true means settings links are deleted together with the
        /// groups.
        /// </summary>
        private bool? DeletePersonSettings;

        /// <summary>
        /// Prepsana metoda volana pro vymazani typed entit
        /// </summary>
        protected override void RemoveItemsFromDB(CsbehereDbContext ctx, List<persongroup> items)
        {
            // Collects the ids once for the batch delete below.
            var deletedpgids = items.ConvertAll(i => i.persongroupid);

            if (DeletePersonSettings.Value)
            {
                // Delete() from Z.EntityFramework.Plus runs as a single database statement without
                // loading the link rows. It runs before the base removal, so the links are gone by
                // the time the groups are removed.
                ctx.personsettingspersongroups.Where(pst => pst.persongroupid.HasValue && deletedpgids.Contains(pst.persongroupid.Value)).Delete();
            }

            base.RemoveItemsFromDB(ctx, items);
        }
    }
    #endregion
}
