/*
 * Builds the editing model for Wiegand buttons, with one row per entry in
 * Constants.WiegandActivitiesList paired with the stored wiegandbutton for that id, if one exists.
 * The constructor loads the selectable activities and areas from the shared context, ends each
 * list with a null-item entry, and picks each row's current selection from those lists.
 * WiegandButtonInfo writes edits straight to the tracked entity. It adds a new wiegandbutton to
 * the context only when a value that needs one is set.
 */
using CSBeHereEFModel;
using Csbehere.commoncs;
using Lantavex.Base;
using System.Linq;
using Csbehere.Properties;
using Lantavex.UI.Desktop;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Reflection.Emit;
using System.Data.Entity;
using System.Security.Policy;
using System.Data.SqlTypes;

namespace Csbehere.Modules.WiegandButtons
{
    internal class WiegandButtonsVM : DBBasedVM
    {
        public override string TabTitle { get => "Wiegand tlačítka"; }
        /// <summary>
        /// Pairs a selectable entity with its caption; a null item stands for "none".
        /// </summary>
        public class itemhelper<T>
        {
            public T item { get; }
            public string caption { get; }
            public itemhelper(T aitem, string acaption) { this.item = aitem; this.caption = acaption; }
        }
        public class WiegandButtonInfo
        {
            public CsbehereDbContext dbctx;
            public int wiegandid { get; set; }
            public string buttondescription { get; set; }
            public wiegandbutton button { get; set; }
            /// <summary>
            /// Creates the row's entity on first need and adds it to dbctx. A button never given a
            /// true flag or a non-null choice gets no row.
            /// </summary>
            private void ValidateButton()
            {
                if (this.button == null)
                {
                    this.button = new wiegandbutton() { wiegandid = (byte)this.wiegandid };
                    this.dbctx.wiegandbuttons.Add(this.button);
                }
            }
            public bool setactivity
            {
                get { return this.button?.setactivity ?? false; }
                set
                {
                    if (value)
                    {
                        this.ValidateButton();
                        this.button.setactivity = true;
                    }
                    else if (this.button != null) this.button.setactivity = false;
                }
            }
            private itemhelper<activity> _activity;
            public itemhelper<activity> activity
            {
                get { return this._activity; }
                // A non-null choice creates the entity if needed; a null choice clears the
                // activity only on an existing entity. The helper is stored either way, so the
                // selection stays shown without an entity.
                set {if (value.item!=null)
                    {
                        this.ValidateButton();
                        this.button.activity = value.item;
                    } else if (this.button != null) this.button.activity = value.item;
                    this._activity = value; }
            }
            private itemhelper<activity> _prevactivity;
            public itemhelper<activity> prevactivity
            {
                get { return this._prevactivity; }
                set
                {
                    if (value.item != null)
                    {
                        ValidateButton();
                        this.button.prevactivity = value.item;
                    }
                    else if (this.button != null) this.button.prevactivity = value.item;
                    this._prevactivity = value;
                }
            }
            public bool setarea
            {
                get { return this.button?.setarea ?? false; }
                set
                {
                    if (value)
                    {
                        this.ValidateButton();
                        this.button.setarea = true;
                    }
                    else if (this.button != null) this.button.setarea = false;
                }
            }
            private itemhelper<area> _area;
            public itemhelper<area> area
            {
                get { return this._area;}
                set { if (value?.item!=null)
                    {
                        ValidateButton();
                        this.button.area = value.item;
                    } else if (this.button != null) this.button.area = value.item;
                    this._area = value;}

            }
            /// <summary>
            /// Initial selections go to the backing fields and bypass the setters, so building a
            /// row never creates or changes an entity.
            /// </summary>
            public WiegandButtonInfo(CsbehereDbContext dbctx, int wiegandid1, string buttondescription1, wiegandbutton button1, itemhelper<activity> aactivity, itemhelper<activity> aprevactivity, itemhelper<area> aarea)
            {
                this.dbctx = dbctx;
                this.wiegandid = wiegandid1;
                this.buttondescription = buttondescription1;
                this.button = button1;
                this._activity = aactivity;
                this._prevactivity = aprevactivity;
                this._area = aarea;
            }
        }
        public List<WiegandButtonInfo> Buttons { get; }
        public List<itemhelper<activity>> activities { get; }
        public List<itemhelper<activity>> prevactivities { get; }
        public List<itemhelper<area>> areas { get; }
        public WiegandButtonsVM()
        {
            // Loaded into a list once, so both lists below hold the same activity instances, and a
            // reference comparison can match either one.
            var passpresenceactivities = this.dbctx.activities.OrderBy(a => a.normalordering).Where(a => a.passpresence).ToList();
            // Only activities with passpresence are offered, in normalordering order. Each list
            // ends with its own null-item entry under a different caption.
            this.activities = passpresenceactivities.Select(a => new itemhelper<activity>(a, a.name)).Concat(new List<itemhelper<activity>> { new itemhelper<activity>(null, "<bez aktivity>") }).ToList();
            this.prevactivities = passpresenceactivities.Select(a => new itemhelper<activity>(a, a.name)).Concat(new List<itemhelper<activity>> { new itemhelper<activity>(null, "<není>") }).ToList();

            this.areas = this.dbctx.areas.OrderBy(a => a.name).ToList().Select(a => new itemhelper<area>(a, a.name)).Concat(new List<itemhelper<area>> { new itemhelper<area>(null, "<bez oblasti>") }).ToList();

            // Stored buttons keyed by wiegandid, with null given as the default for an id that has
            // no stored button.
            var currentbuttons = this.dbctx.wiegandbuttons.ToDefaultingDictionary(wb => wb.wiegandid, wb => wb, null);
            // Selections match by reference, which works because the lists and the buttons come
            // from one context. A missing button or a null activity matches the null-item entry,
            // e.g. "<bez aktivity>". A stored activity that is not offered, such as one without
            // passpresence, gets a new placeholder whose item is null.
            this.Buttons = Constants.WiegandActivitiesList.Select(wa => new WiegandButtonInfo(this.dbctx, wa.Key, wa.Value, currentbuttons[wa.Key], this.activities.SingleOrDefault(a => a.item == currentbuttons[wa.Key]?.activity) ?? new itemhelper<activity>(null, "<divna aktivita>"), this.prevactivities.SingleOrDefault(a => a.item == currentbuttons[wa.Key]?.prevactivity) ?? new itemhelper<activity>(null, "<divna aktivita>"), this.areas.SingleOrDefault(a => a.item == currentbuttons[wa.Key]?.area) ?? new itemhelper<area>(null, "<divna oblast>"))).ToList();
        }
    }
}
