/*
 * Lists the door openings, with their controller and person loaded, newest first, written on the
 * days from IntervalFrom to IntervalTo inclusive, and reloads through DoZobrazit when created and
 * whenever either day changes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows.Controls;
using CSBeHereEFModel;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.DoorOpenings
{
    /// <summary>
    /// The door openings that the server writes, for the chosen days.
    /// </summary>
    [DoorOpeningsModuleInfo]
    public partial class DoorOpeningsV : UserModule
    {
        public DoorOpeningsV()
        {
            InitializeComponent();
            DataContext = new DoorOpeningsVM(maingrid);
        }
    }

    class DoorOpeningsVM : ListingVMBase<dooropening>
    {
        public DoorOpeningsVM(DataGrid d) : base(d)
        {
            DoZobrazit();
        }

        /// <summary>
        /// Both bounds start at today, so the list first shows today's openings.
        /// </summary>
        DateTime _intervalFrom = DateTime.Today;
        public DateTime IntervalFrom
        {
            get => _intervalFrom;
            set
            {
                // Only a real change of the value reloads the list.
                if (SetProperty(ref _intervalFrom, value))
                    DoZobrazit();
            }
        }

        DateTime _intervalTo = DateTime.Today;
        public DateTime IntervalTo
        {
            get => _intervalTo;
            set
            {
                if (SetProperty(ref _intervalTo, value))
                    DoZobrazit();
            }
        }

        protected override List<dooropening> spocti()
        {
            // The upper bound is the start of the next day and is exclusive, so all of IntervalTo
            // counts: To of 5 March takes rows written before 6 March 00:00.
            var toPlus1 = IntervalTo.AddDays(1);
            using var ctx = new CsbehereDbContext();
            // The related entities are loaded here because the context is disposed before the grid
            // shows them.
            return ctx.dooropenings.Include(d => d.controller).Include(d => d.person)
                .Where(d => d.dbwritetime >= IntervalFrom && d.dbwritetime < toPlus1)
                .OrderByDescending(d => d.dbwritetime).ToList();
        }
    }
}
