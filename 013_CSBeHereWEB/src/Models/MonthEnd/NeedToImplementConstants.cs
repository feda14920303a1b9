/*
 * Column definitions for a web table that pair a header with a selector reading either a display
 * string or an activity summary from a personstat row.
 */
using Csbehere.Utils;
using MilaLio.CommonControls;
using MilaLio.Utils;
using System;
using System.Web;

namespace CSBeHereWEB.Models.MonthEnd
{
    public class ColumnDefWeb : ColumnDefLib
    {
        /// <summary>
        /// Read-only view of the header text that the constructor passed to the base class.
        /// </summary>
        public string Header { get { return base.header; } }

        public Func<personstat, string> Select { get; }

        public ColumnDefWeb(string aheader, Func<personstat, string> select) : base(aheader)
        {
            Select = select;
        }
    }

    public class ColumnActivitysumDef : ColumnDefWeb
    {

        public string StartValueHeader { get; }
        public string UsedValueHeader { get; }
        public string CorrectionHeader { get; }
        public string FinalValueHeader { get; }
        public string StateTextHeader { get; }

        public int Activityid { get; }

        /// <summary>
        /// This Select hides the inherited string selector with one that returns a
        /// personstat.activitysum. The inherited one is set to null below, so code holding the
        /// object as ColumnDefWeb sees a null Select.
        /// </summary>
        public Func<personstat, personstat.activitysum> Select { get; }

        public ColumnActivitysumDef(string startValueHeader, string usedValueHeader, string correctionHeader, string finalValueHeader,
            string stateTextHeader, int activityid, Func<personstat, personstat.activitysum> select) : base("", null)
        {
            StartValueHeader = startValueHeader;
            UsedValueHeader = usedValueHeader;
            CorrectionHeader = correctionHeader;
            FinalValueHeader = finalValueHeader;
            StateTextHeader = stateTextHeader;
            Select = select;

            Activityid = activityid;
        }


    }


}
