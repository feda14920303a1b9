/*
 * Builds the person-selection checkbox tree and the date filter for a page, grouped either by team
 * or by person group. Get reads the date from the session and the logged-in person's saved
 * settings. Set parses a posted date, passes it to the session helpers, applies the posted filters
 * and writes the settings back. Rerender applies posted values only to this instance, without
 * using the session or saving. Each of the three loads Settings and ends by rebuilding
 * CheckBoxTree, so one of them must run before Settings, CheckBoxTree or TreePersonVariantOptions
 * are read.
 */
using Lantavex.Base;
using Csbehere;
using CSBeHereEFModel;
using CSBeHereEFPlus;
using CSBeHereWEB.Extensions.CsAuthentication;
using MilaLio.CommonControls;
using MilaLio.Data;
using MilaLio.SpecificControls;
using MilaLio.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CSBeHereWEB.Models.Shared
{
    public class PersonGroupByTreeModel
    {
        /// <summary>
        /// Per-user settings loaded and written through FuturePersonSettings. When Set or Rerender
        /// fill WebPersons, each entry carries only a personid.
        /// </summary>
        public class SettingsModel
        {
            public List<person> WebPersons { get; set; } = new List<person>();
            [Description("Zobrazit jen zaměstnance se směnou")]
            public bool WebOnlyWithDuty { get; set; }
            [Description("Zobrazit jen zaměstnance zaměstnané a přítomné-promítnuté do kalendáře")]
            public bool WebOnlyPresnet { get; set; }
            [Description("Zobrazit jen zaměstnance s neoprávněnou absencí")]
            public bool WebOnlyUnauthorized { get; set; }
            [Description("Zobrazit jen zaměstnance s nárokem na dovolenou")]
            public bool WebOnlyWithRights { get; set; }
            [Description("Zobrazit seskupení podle CSB týmů/skupin")]
            public int WebPersonTreeVariant { get; set; } = 0;
        }

        private List<SelectListItem> treePersonVariantOptions;
        private HttpSessionStateBase Session;

        public CheckBoxTreeModel CheckBoxTree { get; private set; }

        /// <summary>
        /// A new two-item list is built on each read, and Selected reflects the current Settings.
        /// This throws if Settings has not been loaded yet.
        /// </summary>
        public List<SelectListItem> TreePersonVariantOptions
        {
            get
            {
                return new List<SelectListItem>()
                {
                    new SelectListItem() { Text = SettingsSingleton.Instance.LabelTeam, Value = "0", Selected = Settings.WebPersonTreeVariant == 0 },
                    new SelectListItem() { Text = SettingsSingleton.Instance.LabelGroup, Value = "1", Selected = Settings.WebPersonTreeVariant == 1 },
                };
            }
        }

        public DateTime Date { get; private set; }
        public DateTime DateTo { get; private set; }
        public FilterDateType DateType { get; }

        public bool FilterButton { get; set; } = true;

        public bool PeopleSelect { get; set; } = true;

        public bool EmployedAndPresentOptions { get; set; }

        public bool UnauthorizedAndWithRightsOptions { get; set; }

        private int? LoggedPersonId { get; }

        public PersonGroupByTreeModel.SettingsModel Settings { get; private set; }

        public List<SelectListItem> PeriodOptions
        {
            get
            {
                // Each quick-selection interval becomes an option valued "from;to" in dd/M/yyyy
                // form: two-digit day, unpadded month, four-digit year. An interval without From
                // gets an empty value.
                return IntervalAndCaption.QuickSelection(DateTime.Now, string.Empty).ConvertAll(x => new SelectListItem()
                {
                    Text = x.Caption,
                    Value = x.From == null
                        ? ""
                        : x.From.Value.ToString("dd/M/yyyy", CultureInfo.InvariantCulture) + ";" + x.To.Value.ToString("dd/M/yyyy", CultureInfo.InvariantCulture),
                });
            }
        }

        /// <summary>
        /// The key includes the DateType name, so models of different date types keep separate
        /// session dates, for example "PGBTD_Month" and "PGBTD_Date".
        /// </summary>
        private string DateSession => string.Format("PGBTD_{0}", DateType);

        /// <summary>
        /// One context per model instance, shared by every settings load and write this model
        /// makes.
        /// </summary>
        CsbehereDbContext dbc = new CsbehereDbContext();

        public PersonGroupByTreeModel(HttpSessionStateBase session, FilterDateType dateType = FilterDateType.Date)
        {
            // The user id is read once here. Later calls keep using it even if the session
            // changes.
            LoggedPersonId = session.UserID();
            Session = session;
            this.DateType = dateType;
        }

        /// <summary>
        /// Bude se nacitat
        /// </summary>
        /// <returns></returns>
        public void Get(bool? onlyWithDuty = null)
        {
            // Get passes no new value, so only a stored session date or the default applies. Range
            // defaults to yesterday through now, Month to the start of the current month, and
            // other types to now.
            if (DateType == FilterDateType.Range)
            {
                Date = Session.TryGetDate(DateSession + "_F", null, DateTime.Now.AddDays(-1));
                DateTo = Session.TryGetDate(DateSession + "_T", null, DateTime.Now);
            }
            else if (DateType == FilterDateType.Month)
            {
                Date = Session.TryGetDate(DateSession, null, DateTime.Now).StartOfMonth();
            }
            else
            {
                Date = Session.TryGetDate(DateSession, null, DateTime.Now);
            }
            Settings = FuturePersonSettings.LoadSettings<PersonGroupByTreeModel.SettingsModel>(dbc, LoggedPersonId);
            // The override applies to this request only, because Get never writes Settings back.
            if (onlyWithDuty != null)
            {
                Settings.WebOnlyWithDuty = onlyWithDuty.Value;
            }
            // The saved person ids become the candidates for the checked state of the new tree.
            GenerateChackBoxTree(Settings.WebPersons.Select(x => x.personid).ToArray());
        }

        /// <summary>
        /// Nacte se, zmeni se, a ulozi
        /// </summary>
        /// <param name="selectDate"></param>
        /// <param name="personTreeVariant"></param>
        /// <param name="onlyEmployed"></param>
        /// <param name="onlyPresent"></param>
        /// <param name="onlyUnauthorized"></param>
        /// <param name="onlyWithRights"></param>
        /// <param name="persons"></param>
        public void Set(string selectDate, int? personTreeVariant, bool? onlyEmployed = null, bool? onlyPresent = null,
            bool? onlyUnauthorized = null, bool? onlyWithRights = null, params int[] persons)
        {
            // A null selectDate yields (null, null). Otherwise ParseDates has already replaced
            // failed parts with defaults.
            var (from, to) = ParseDates(selectDate);

            if (DateType == FilterDateType.Range)
            {
                Date = Session.TryGetDate(DateSession + "_F", from, DateTime.Now.AddDays(-1));
                DateTo = Session.TryGetDate(DateSession + "_T", to, DateTime.Now);
            }
            else if (DateType == FilterDateType.Month)
            {
                Date = Session.TryGetDate(DateSession, from, DateTime.Now).StartOfMonth();
            }
            else
            {
                Date = Session.TryGetDate(DateSession, from, DateTime.Now);
            }
            Settings = FuturePersonSettings.LoadSettings<PersonGroupByTreeModel.SettingsModel>(dbc, LoggedPersonId);

            // The flags change only when the page enables these options. Otherwise the stored
            // values stay, and a null posted value counts as false.
            if (EmployedAndPresentOptions)
            {
                Settings.WebOnlyWithDuty = onlyEmployed ?? false;
                Settings.WebOnlyPresnet = onlyPresent ?? false;
            }
            if (UnauthorizedAndWithRightsOptions)
            {
                Settings.WebOnlyUnauthorized = onlyUnauthorized ?? false;
                Settings.WebOnlyWithRights = onlyWithRights ?? false;
            }
            // A missing variant resets the grouping to team (0).
            Settings.WebPersonTreeVariant = personTreeVariant ?? 0;
            // With params, a call that passes no ids gives an empty array, which clears the saved
            // list. Only an explicit null keeps the stored persons.
            if (persons != null)
            {
                Settings.WebPersons = persons.Select(x => new person() { personid = x }).ToList();
            }

            // .Value throws InvalidOperationException when the session has no user id, so Set
            // requires a logged-in user.
            FuturePersonSettings.WriteSettings(dbc, LoggedPersonId.Value, Settings);

            GenerateChackBoxTree(Settings.WebPersons.Select(x => x.personid).ToArray());
        }
        /// <summary>
        /// Pouze se zmeni
        /// </summary>
        public void Rerender(string selectDate, int personTreeVariant, bool onlyWithDuty, bool onlyPresent,
            bool onlyUnauthorized, bool onlyWithRights, params int[] persons)
        {
            var (from, to) = ParseDates(selectDate);

            // ParseDates fills in defaults for any non-null input, so these fallbacks (three days
            // back, now) apply only when selectDate is null.
            Date = from ?? DateTime.Now.AddDays(-3);
            DateTo = to ?? DateTime.Now;

            // Settings is loaded but never written here, so the changes below last only for this
            // render.
            Settings = FuturePersonSettings.LoadSettings<PersonGroupByTreeModel.SettingsModel>(dbc, LoggedPersonId);

            if (EmployedAndPresentOptions)
            {
                Settings.WebOnlyWithDuty = onlyWithDuty;
                Settings.WebOnlyPresnet = onlyPresent;
            }
            if (UnauthorizedAndWithRightsOptions)
            {
                Settings.WebOnlyUnauthorized = onlyUnauthorized;
                Settings.WebOnlyWithRights = onlyWithRights;
            }
            Settings.WebPersonTreeVariant = personTreeVariant;
            if (persons != null)
            {
                Settings.WebPersons = persons.Select(x => new person() { personid = x }).ToList(); ;
            }

            GenerateChackBoxTree(Settings.WebPersons.Select(x => x.personid).ToArray());
        }

        /// <summary>
        /// Parses the posted date text according to DateType. Except for null input, the result
        /// always has both values set.
        /// </summary>
        private (DateTime? from, DateTime? to) ParseDates(string selectDate)
        {
            DateTime? from = null, to = null;
            if (selectDate == null) return (null, null);

            if (DateType == FilterDateType.Range)
            {
                // Expects "dd.MM.yyyy - dd.MM.yyyy". A missing second part is padded with "" so
                // that s[1] exists and then falls back to now. Parts after the second are ignored.
                var s = selectDate.Split('-').ToList();
                if (s.Count < 2)
                    s.Add("");

                if (DateTime.TryParseExact(
                    s[0].Trim(),
                    "dd.MM.yyyy",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var date1))
                {
                    from = date1;
                }

                if (DateTime.TryParseExact(
                    s[1].Trim(),
                    "dd.MM.yyyy",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var date2))
                {
                    to = date2;
                }
            }
            else if (DateType == FilterDateType.Date)
            {
                // A single date is parsed with the current culture's rules, not a fixed format.
                if (DateTime.TryParse(selectDate, out var date))
                {
                    from = date;
                }
            }
            else if (DateType == FilterDateType.Month)
            {
                if (DateTime.TryParse(selectDate, out var date))
                {
                    // The date is truncated to the first of its month. An unparsable value gives
                    // the start of the current month, so Month never reaches the yesterday default
                    // below.
                    from = date.StartOfMonth();
                }
                else
                {
                    from = DateTime.Now.StartOfMonth();
                }
            }

            // Defaults for parts that failed to parse: from becomes yesterday and to becomes now,
            // whatever the DateType.
            if (from == null)
                from = DateTime.Now.AddDays(-1);

            if (to == null)
                to = DateTime.Now;
            return (from, to);
        }

        private void GenerateChackBoxTree(int[] prevChecked)
        {
            // Candidates come from FilterPersons using only the duty and present flags. Top-level
            // nodes appear in the order their first person is met.
            var persons = PersonGroupByTreeBase.FilterPersons(LoggedPersonId, (List<person>)null, Settings.WebOnlyWithDuty, Settings.WebOnlyPresnet);

            List<CheckBoxTreeItem> tree = new List<CheckBoxTreeItem>();

            persons.ForEach(person =>
            {
                CheckBoxTreeItem treeItem;

                // Variant 0 keys nodes by teamid. Other variants key them by persongroupid, with
                // null mapped to 0, so every ungrouped person shares one node labelled Nezarazeni.
                if (Settings.WebPersonTreeVariant == 0)
                {
                    // podle CSB týmu
                    treeItem = tree.FirstOrDefault(x => x.InnerValue == person.teamid);
                    if (treeItem == null)
                    {
                        tree.Add(new CheckBoxTreeItem(person.team.name, person.teamid, new List<CheckBoxTreeItem>()));
                        treeItem = tree.First(x => x.InnerValue == person.teamid);
                    }
                }
                else
                {
                    // podle CSB skupiny
                    treeItem = tree.FirstOrDefault(x => x.InnerValue == (person.persongroupid ?? 0));
                    if (treeItem == null)
                    {
                        var name = person.persongroupid != null ? person.persongroup.name : Csbehere.Properties.Labels.Nezarazeni;
                        tree.Add(new CheckBoxTreeItem(name, person.persongroupid ?? 0, new List<CheckBoxTreeItem>()));
                        treeItem = tree.First(x => x.InnerValue == (person.persongroupid ?? 0));
                    }
                }

                // The person's label falls back to the nick when lastnamefirstname is blank.
                treeItem.AddSubitem(new CheckBoxTreeItem(string.IsNullOrWhiteSpace(person.lastnamefirstname) ? person.nick : person.lastnamefirstname, person.personid));
            });

            // A single root node with value -1 wraps all team or group nodes.
            CheckBoxTree = new CheckBoxTreeModel(new List<CheckBoxTreeItem>() { new CheckBoxTreeItem(Csbehere.Properties.Labels.Vsichni, -1, tree) }, new List<int>(),
                "persons");
            // Only previously checked ids that survive the filter stay checked, in filtered order.
            // For example, with prevChecked {3, 7} and filtered persons 1, 3, 5, the result is
            // {3}.
            CheckBoxTree.Checked = persons.Select(x => x.personid).Where(x => prevChecked.Contains(x)).ToList();
        }
    }

}
