/*
 * View model for a single weekschedcategory entity. Its item getter receives a CsbehereDbContext,
 * returns the entity with a flag, and goes unchanged to ItemVMBaseNew. TabTitle is always an empty
 * string.
 */
using System;
using CSBeHereEFModel;
using Lantavex.Base;
using Csbehere;
using System.Windows;

namespace Csbehere.Modules.WeekSchedCats
{
    class WeekSchedCatVM : ItemVMBaseNew<weekschedcategory, SimpleEntityFactory<weekschedcategory>>
    {
        public WeekSchedCatVM(Func<CsbehereDbContext, (weekschedcategory, bool)> itemgetter) : base(itemgetter)
        {
        }

        public override string TabTitle
        {
            get
            {
                return "";
            }
        }
    }
}
