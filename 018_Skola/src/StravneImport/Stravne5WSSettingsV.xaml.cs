/*
 * Holds the editor view for one Stravne5WSSettings row and the factory that creates new rows. The
 * factory lets the base class create and register the entity with the given context, then fills a
 * default name and a placeholder URL template with parts for the user to replace.
 */
using System.Windows;
using System.Windows.Controls;
using Lantavex.UI.Desktop;
using CSBeHereEFModel;
using System.Windows.Controls.Primitives;
using Csbehere.Modules;
using Lantavex.UI.Generic;
using Csbehere;
using System.Windows.Threading;

namespace Skola.StravneImport
{
    public partial class Stravne5WSSettingsV : UserControlBase
    {
        public Stravne5WSSettingsV()
        {
            InitializeComponent();
        }

    }

    class Stravne5WSSettingsFactory : SimpleEntityFactory<Stravne5WSSettings>
    {
        public override Stravne5WSSettings CreateAndRegisterNew(CsbehereDbContext dbctx)
        {
            var res = base.CreateAndRegisterNew(dbctx);
            res.name = "Stravné 5 webservice";

            // the url depends on _where_ the webservice is located; whether in a subpath or in a separate (sub)domain
            res.url = "https://ADRESA:PORT/WSStravne5.svc/XMLService/WSPSeznamKlientu?uzivatelWS=UZIVATEL&hesloWS=HESLO&databaze=NAZEV_DB";
            

            return res;
        }
    }


}
