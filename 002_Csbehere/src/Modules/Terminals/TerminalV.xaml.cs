/*
 * Provides the editor for a terminal entity, with area and activity lists for the form, commands
 * to add and remove terminal buttons, defaults for new terminals and an optional digits-only
 * administration PIN. Save deletes button entities detached from their terminal and rejects
 * non-positive order numbers. InternalSave then stores the data in two passes inside one
 * transaction.
 */
using CSBeHereEFModel;
using Lantavex.Entity;
using Lantavex.UI.Generic;
using Microsoft.Win32;
using System.Data.Entity;
using System.Linq;
using System.Drawing.Printing;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System;
using System.Drawing;
using static Csbehere.Utils.DesktopUtils;
using Csbehere.Properties;
using Csbehere.Utils;
using System.Collections.Generic;
using Lantavex.UI.Desktop;
namespace Csbehere.Modules.Terminals
{
    public partial class TerminalV : UserControlBase
    {
        public TerminalV()
        {
            InitializeComponent();
        }
    }

    internal class TerminalVM : ItemVMBase<terminal>
    {
        public override string TabTitle => "Terminál: " + CurrentItem.name;
        public TerminalVM()
        {
            AllAreas = dbctx.areas.ToList();
            AllActivities = dbctx.activities.Where(a => a.passpresence).OrderBy(a => a.normalordering).ToList();
        }
        public List<CSBeHereEFModel.area> AllAreas { get; }
        public List<CSBeHereEFModel.activity> AllActivities { get; }

        /// <summary>
        /// A new button gets the highest ordernr plus one; DefaultIfEmpty makes the first button 1,
        /// and existing 1, 2, 5 give 6.
        /// </summary>
        public RelayCommand AddButton => new RelayCommand(() =>
        {
            CurrentItem.terminal_buttons.Add(new terminal_buttons { caption = "", ordernr = (short)(CurrentItem.terminal_buttons.Select(tb => (int)tb.ordernr).DefaultIfEmpty().Max() + 1) });
            // Refreshing the default view makes bound lists re-read the collection.
            CollectionViewSource.GetDefaultView(CurrentItem.terminal_buttons).Refresh();
        });
        public RelayCommand<terminal_buttons> RemoveButton => new RelayCommand<terminal_buttons>(tb =>
        {
            CurrentItem.terminal_buttons.Remove(tb);
            CollectionViewSource.GetDefaultView(CurrentItem.terminal_buttons).Refresh();
        }, tb => tb != null);

        protected override terminal CreateNewItem()
        {
            var newpp= base.CreateNewItem();
            newpp.address = "";
            // Colours are stored as ARGB integers.
            newpp.openpopupbackgroundcolor=System.Drawing.Color.Blue.ToArgb();
            newpp.openpopupfontcolor = System.Drawing.Color.White.ToArgb();
            return newpp;
        }
        /// <summary>
        /// A null PIN means no PIN. Switching it on sets an empty string, and switching it off sets
        /// null; notification is raised only when the state changes.
        /// </summary>
        public bool HasAdministrationPIN { get=>CurrentItem.administrationpin!=null; set { if(value) { if (CurrentItem.administrationpin == null) { CurrentItem.administrationpin = ""; RaisePropertyChanged(nameof(HasAdministrationPIN)); } } else { if (CurrentItem.administrationpin != null) { CurrentItem.administrationpin = null; RaisePropertyChanged(nameof(HasAdministrationPIN)); } } } }
        protected override bool Validate()
        {
            if (!base.Validate()) return false;
            // An empty PIN passes; char.IsDigit also accepts Unicode digits outside 0–9.
            if(CurrentItem.administrationpin!=null && CurrentItem.administrationpin.Any(c => !char.IsDigit(c)))
            {
                System.Windows.MessageBox.Show("PIN smí obsahovat pouze číslice!");
                return false; ;
            }
            return true;
        }
        protected override bool Save()
        {
            // Buttons taken out of a terminal stay tracked with a null terminal, so they are
            // deleted here explicitly.
            var orphanedtbs=dbctx.ChangeTracker.Entries<terminal_buttons>().ToList();
            foreach (var tbe in orphanedtbs)
            {
                if (tbe.Entity.terminal == null) dbctx.terminal_buttons.Remove(tbe.Entity);
            }
            // Only positive ordernr values are allowed, so the sign flip in InternalSave never
            // maps two buttons to one value.
            if (dbctx.ChangeTracker.Entries<terminal_buttons>().ToList().Any(tbe => tbe.Entity.ordernr <= 0)) throw new InvalidOperationException("Tlačítka v nekonzistentním stavu!");
            return base.Save();
        }
        protected override bool InternalSave()
        {
            using (var tn = dbctx.BeginTransaction())
            {
                // In the first pass every tracked button is written with a negative ordernr, so
                // while buttons swap or shift positions, no stored number equals any positive
                // number being assigned.
                foreach (var tbe in dbctx.ChangeTracker.Entries<terminal_buttons>()) tbe.Entity.ordernr=(short)(-tbe.Entity.ordernr);
                try
                {
                    base.InternalSave();
                }
                finally
                {
                    // Runs even if the first save throws, so the in-memory numbers are positive
                    // again; the transaction then ends without commit.
                    foreach (var tbe in dbctx.ChangeTracker.Entries<terminal_buttons>()) tbe.Entity.ordernr = (short)(-tbe.Entity.ordernr);
                }
                // The second pass writes the real positive numbers, and the commit makes both
                // passes permanent together.
                base.InternalSave();
                tn.Commit();
            }
            return true;
        }
    }
}
