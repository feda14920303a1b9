/*
 * Builds one row per person, day and activity for the checked people in the chosen date range.
 * Each row holds hours, last authorization and change dates, authorizers and email.
 * ZobrazitCommand calls the base StartFillingItems, and the rows come from the delegate made in
 * CreateItemReader, which queries through its own context. The grid given to the constructor gets
 * a CSV save button.
 */
using Lantavex.UI.Desktop;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CSBeHereEFModel;
using MilaLio;
using MilaLio.Data;
using MilaLio.Utils;
using System.Windows.Controls;
using Csbehere.Data.Other;
using Csbehere.UIUtilities;
using Z.EntityFramework.Plus;

namespace Csbehere.Modules.PersonDayActivities
{
    /// <summary>
    /// Viewmodel modulu pro vypocet pritomnosti
    /// - vysledkem bude CsDataGrid s daty, ktera se daji vytahnout do excelu
    /// </summary>
    class PersonDayActivitiesVM : CSBeHereAsyncOverviewVMBase<PersonDayActivity>
    {
        /// <summary>
        /// datum od
        /// </summary>
        public DateTime IntervalFrom { get; set; } = DateTime.Today;
        /// <summary>
        /// datum do
        /// </summary>
        public DateTime IntervalTo { get; set; } = DateTime.Today;
        /// <summary>
        /// strom pro vyber zamestnancu
        /// </summary>
        public Csbehere.SpecificControls.PersonGroupByTreeVM PersonTree { get; } = new SpecificControls.PersonGroupByTreeVM();
        /// <summary>
        /// konstruktor s naplnenim kontextovych tlacitek
        /// </summary>
        /// <param name="maingrid"></param>
        public PersonDayActivitiesVM(DataGrid maingrid)
        {
            ContextButtonList.Add(PredefinedContextButtons.SaveCsvButton(maingrid));
        }
        /// <summary>
        /// vrati asynchroneho ctenare
        /// </summary>
        /// <returns></returns>
        protected override ItemReader<PersonDayActivity> CreateItemReader()
        {
            return new DelegateItemReader<PersonDayActivity>(() =>
            {
                // Every query in a run shares this context. Results are turned into lists before
                // it is disposed, since enumerating a lazy EF query after disposal throws.
                using (CsbehereDbContext dbcontext = new CsbehereDbContext())
                {
                    //zjisteni identifikatoru vybranych zamestcnancu
                    int[] persids = PersonTree.CheckedPeople.Select(p => p.personid).ToArray();
                    //vypsat z databaze seznam zamestannci, kteri ve vybranem casovem obdobi vyhovuji vyberu
                    var persons = dbcontext.GetVisiblePersons(App.LoggedPersonId).Where(vp => persids.Contains(vp.personid)).OrderBy(vp => vp.lastname).ThenBy(vp => vp.firstname).Future();
                    // The end passed is the day after IntervalTo, so the whole last selected day
                    // is covered. For example, days 1 to 3 become 1 to 4.
                    var pc = new PresenceComputer(dbcontext, IntervalFrom, IntervalTo.AddDays(1), persids, true);
                    var visiblePresence = pc.FindPresenceAndPauses();
                    List<PersonAndPersence> holidaypresence = pc.FindHolidayPresence();//pritomnost pri svatcich
                    // persons.ToList() runs the deferred Future query. Each person gets a
                    // PersonMonth over the same extended interval. Holiday presence is empty when
                    // the person has no entry, and SingleOrDefault throws if a person appears
                    // twice.
                    var pmlist = persons.ToList().Select(p => new PersonMonth(p, new Interval(IntervalFrom, IntervalTo.AddDays(1)), 
                                                                                        visiblePresence[p.personid] ?? Enumerable.Empty<PersonPresence>(), 
                                                                                        holidaypresence.SingleOrDefault(hp => hp.Person.personid == p.personid) is PersonAndPersence _hp ? _hp.Presence : Enumerable.Empty<PersonPresence>(), 
                                                                                        pc.personshifts[p.personid].ToList())).ToList();
                    // Flattens every person's days into tuples of activity sums, person and day
                    // start, so the later steps work on a single list.
                    var personsdaysactivities = pmlist.SelectMany(pm => pm.PersonDays.Select(pd => ( actsums : pd.ActivitySums(), pm.Person, Day : pd.Day.From))).ToList();
                    // Authorization ids from all days are deduplicated so the authorizations are
                    // fetched with one query and looked up by id in the projection. The same is
                    // done for work time change ids below.
                    var allpresauthids = personsdaysactivities.SelectMany(d => d.actsums.SelectMany(acts => acts.Value.PresAuthIds)).Distinct().ToList();
                    var presauths = dbcontext.presenceauthorizations.Where(pa => allpresauthids.Contains(pa.presauthid)).ToDictionary(pa => pa.presauthid);
                    var allwtcids = personsdaysactivities.SelectMany(d => d.actsums.SelectMany(acts => acts.Value.wtcids)).Distinct().ToList();
                    var wtcs = dbcontext.worktimechanges.Where(wtc => allwtcids.Contains(wtc.worktimechangeid)).ToDictionary(wtc => wtc.worktimechangeid);

                    // One row per activity in each person-day. With no authorizations,
                    // DefaultIfEmpty yields a null element, so LastAuthDate is null and
                    // Authorizers is an empty string. LastChangeDate is the latest of the change
                    // times and vacation change dates, or null if there are none. Email takes the
                    // first mail in descending loginmanagement order, or null when the person has
                    // none.
                    return personsdaysactivities.SelectMany(d => d.actsums.Select(ppas => new PersonDayActivity()
                    {
                        Person = d.Person,
                        Activity = ppas.Key,
                        Hours = ppas.Value.NetLength.TotalHours,
                        Day = d.Day,
                        LastAuthDate = ppas.Value.PresAuthIds.Select(paid => presauths[paid]).DefaultIfEmpty().Max(pa => pa?.authorizedat),
                        Authorizers = string.Join(",", ppas.Value.PresAuthIds.Select(paid => presauths[paid]).Select(pa => pa.person).Distinct().Select(p => p.nick)),
                        LastChangeDate = ppas.Value.wtcids.Select(wtcid => wtcs[wtcid].madeat).Concat(ppas.Value.vacationchangedates).Cast<DateTime?>().DefaultIfEmpty().Max(),
                        Email = d.Person.personmails.OrderByDescending(pm => pm.loginmanagement).FirstOrDefault()?.mail,
                    })).ToList();
                }
            });
        }
        /// <summary>
        /// zjistovani pritomnosti
        /// </summary>
        public ICommand ZobrazitCommand { get { return new RelayCommand(() => { base.StartFillingItems(); }); } }
    }
}
