using CSBeHereEFModel;
using System;
using System.Linq;

using System.Windows;
using MilaLio.Utils;

namespace Csbehere.Utils
{
    /// <summary>
    /// uchovava outhenticationy a predstavuje presence
    /// </summary>
    public class presence
    {
       

        /// <summary>
        /// startovaci autentizace, pokud je null pak se jedna o MomentActivity
        /// </summary>
        public authforpresence startauthentication { get; set; }// null pro MomentAcitivity

         public authforpresence endauthentication { get; set; }


        /// <summary>
        /// Nullable, so from or to can be absent; this class does not check that from comes before
        /// to.
        /// </summary>
        public DateTime? from
        {
            get; set;
        }

        public DateTime? to
        {
            get; set;
        }


        /// <summary>
        /// osoba z caonetu
        /// </summary>
        public int personid { get; set; }

        /// <summary>
        /// nemusi tam byt nekdy je null 
        /// </summary>

        public personduty personduty { get; set; }

        public activity activity { get; set; }     // zde by nemela byt URČITÁ aktivita ale maximálně zprostředkující aktivita

        

        public PresenceMode presencemode
        {
            get {
                // With no activity set, the mode falls back to the default PresenceMode.
                return activity?.presencemode ??PresenceMode.PresenceMode;
            }
        }

        /// <summary>
        /// ID areal, ktere se zobrazi v ActualizationPage
        /// </summary>
        public int? areaid { get; set; }// musi se setovat podle linenumbers coz je  primarni klic,
                                // podle toho se znovu setuje v updateaccesspoints

        public string note { get
            {
                // Only the start authentication carries a note, so a MomentActivity with no start
                // has a null note.
                return startauthentication?.note;
            }
        }

        public void OverrideActivity(activity toactivity)
        {
            // Setting null through the activity property is still allowed; only this method
            // rejects it.
            if (toactivity == null)
            {
                throw new ArgumentNullException("toactivity", "prepisovat aktivitu 'zadnou aktivitou' neni podporovano");
            }
            this.activity = toactivity;
        }

    }
}
