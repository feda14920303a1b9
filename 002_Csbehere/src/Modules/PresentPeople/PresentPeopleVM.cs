using System.Windows.Controls;
using CSBeHereEFModel;
using System.Collections.Generic;
using System.Data.Entity;
using Z.EntityFramework.Plus;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using CSBeHereEFPlus;
using Lantavex.UI.Desktop;
using Csbehere.CommonControls;
using System.Linq;
using Csbehere.Properties;
using System;
using System.Windows.Data;
using CSBeHereEFPlus.LogicSimply;

namespace Csbehere.Modules.PresentPeople
{
    /// <summary>
    /// Modul 'Přítomné osoby'.
    /// </summary>
    class PresentPeopleVM : ListingVMBase<personstate>
    {
        public PresentPeopleVM(DataGrid maingrid)
            : base(maingrid)
        {
            // The visible persons are read once, when the module opens; later changes to
            // visibility reach this list only when the module is opened again.
            using (var db = new CsbehereDbContext())
            {
                CheckedPeople = new SuppressableObservableCollection<person>(
                        db.GetVisiblePersons(App.LoggedPersonId)
                    );
            }
            // Ticking or unticking a person changes what FilterPeople lets through, so the grid
            // view must be refreshed.
            CheckedPeople.CollectionChanged += (s, e) =>
            {
                CollectionViewSource.GetDefaultView(Prehled).Refresh();
            };
            
            // Runs only after CheckedPeople exists, because loading the grid already applies
            // FilterPeople.
            DoZobrazit();
        }

        protected override List<personstate> spocti()
        {
            using (var db = new CsbehereDbContext())
            {
                // Tyto "prefetche" zrychlí načtení všech přítomných osob a jejich stavů.
                db.teams.Future();
                // The Future queries are batched together with the final ToList into one round
                // trip, so the related entities are already loaded when personstate rows are read.
                db.persongroups.Future();
                db.terminal_buttons.Future();
                db.terminals.Future();
                db.authentdevices.Future();
                // A state whose toareaid is null is treated as "not present" and is left out.
                return db.GetVisiblePersons(App.LoggedPersonId)
                    .Select(p => p.personstate)
                    .Include(ps => ps.person)
                    .Where(ps => ps.toareaid != null)
                    .Future().ToList();
            }
        }

        /// <summary>
        /// Tabulka tisku pro modul 'Přítomné osoby'.
        /// </summary>
        public override IEnumerable<ButtonData> ContextButtons => base.ContextButtons.Concat(new ButtonData[]
            {
                new ButtonData
                {
                    Action = TiskPoTridach,
                    Image = (DrawingImage)App.Current.FindResource("_085_printerDrawingImage"),
                    Label = Labels.TiskPoTridach,
                },
            });

        /// <summary>
        /// Property navázaná na přepínač zobrazící jen osoby s právy odchozích.
        /// </summary>
        public bool OnlyWithDuty { get; set; }

        /// <summary>
        /// Zobrazit všechny osoby nebo jen přítomné.
        /// </summary>
        public bool OnlyPresentPersons { get; set; }

        public int PersonGroupingIndex { get; set; }

        /// <summary>
        /// Zaškrtnuté osoby v tabulce "Seznam osob".
        /// </summary>
        public SuppressableObservableCollection<person> CheckedPeople { get; }

        /// <summary>
        /// Vytiskne zobrazené osoby.
        /// </summary>
        void TiskPoTridach()
        {
            // Prints the filtered and sorted default view of Prehled, not the raw list, so the
            // printout matches the screen.
            DocumentManager.FindOrCreateDocument_DDC<PresentPeopleRV>(prv => prv.SetPeople(CollectionViewSource.GetDefaultView(Prehled).Cast<personstate>())
            );
        }

        /// <summary>
        /// Filter osob v tabulce dole.
        /// </summary>
        public Predicate<object> FilterPeople => obj => CheckedPeople.Any(cp => cp.personid == ((personstate)obj).personid);
    }
}
