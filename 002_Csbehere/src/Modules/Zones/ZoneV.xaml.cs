/*
 * Edit view and view model for one zone. The view model hands an item getter to its base and shows
 * the zone's name in the tab title.
 */
using System;
using System.Data.Entity;
using System.Windows;
using System.Windows.Controls;
using Lantavex.UI.Desktop;
using CSBeHereEFModel;
using CSBeHereEFPlus;

namespace Csbehere.Modules.Zones
{
    public partial class ZoneV
        : UserControlBase
    {

        public ZoneV()
        {
            InitializeComponent();
        }
    }

    public class ZoneVM
        : ItemVMBaseNew
        <
            zone,
            SimpleEntityFactory<zone>
        >
    {

        public ZoneVM(Func<CsbehereDbContext, (zone item, bool isnew)> itemgetter)
            : base(itemgetter)
        {
            // Loads every area into dbctx before editing, so they are tracked by the same context
            // as the zone.
            dbctx.areas.Load();
        }


        public override string TabTitle
        {
            get { return Csbehere.Properties.Labels.Zóna + ": " + CurrentItem.name; }
        }

    }

}
