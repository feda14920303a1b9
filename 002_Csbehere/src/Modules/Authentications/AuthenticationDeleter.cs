/*
 * Soft-deletes authentication records: no row is removed, and each record instead points to a new
 * work-time change. Items are grouped by person, and each group gets one worktimechange stamped
 * with the current time and the logged-in person. The change also carries a presence authorization
 * when nobody is logged in or the logged-in person may change that person's pass presence.
 * DeleteCheck applies the guards and asks the user to confirm; RemoveItemsFromDB writes all groups
 * in one save.
 */
using MilaLio.Data;
using CSBeHereEFModel;
using Csbehere.Messages;
using Csbehere.Properties;
using Csbehere.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;

namespace Csbehere.Modules.Authentications
{
    public class AuthenticationDeleter : CSBeHereOverviewDeletor<authentication>
    {
        protected override void RemoveItemsFromDB(CsbehereDbContext ctx, List<authentication> items)
        {
            // personid.Value throws for an item without a person; DeleteCheck rejects such items
            // with an exception.
            var authGroups = items.ToLookup(a => a.personid.Value);
            // A null set means nobody is logged in, and then every group gets an authorization.
            HashSet<int> personsChangablePass = App.LoggedPersonId.HasValue ?
                new HashSet<int>(ctx.GetPersonsWithChangablePassPresence(App.LoggedPersonId.Value).Select(p => p.relatedpersonid)) : null;
            foreach (var pAGrp in authGroups)
            {
                // One change is made per person, so three authentications of person 7 and one of
                // person 9 produce two worktimechange rows.
                worktimechange wtc = new worktimechange
                {
                    madeat = DateTime.Now,
                    madeby = App.LoggedPersonId,
                    changetype = WorkTimeChangeType.change,
                    personid = pAGrp.Key
                };
                if (personsChangablePass == null || personsChangablePass.Contains(pAGrp.Key))
                {
                    wtc.presauth = new presenceauthorization()
                    {
                        authorizedat = DateTime.Now,
                        authorizedby = App.LoggedPersonId
                    };
                }
                ctx.worktimechanges.Add(wtc);
                foreach (var pa in pAGrp)
                {
                    pa.deletedwtc = wtc;
                    //pa je zachyceno v cache, ale nejsme si jisti, že je načteno aktuální nastavení
                    var pa_q = ctx.authentications.Single(p2 => p2.authenticationid == pa.authenticationid);
                    // Single throws if the row no longer exists in the database.
                    pa_q.deletedwtc = wtc;
                }
            }
            // One SaveChanges writes every change, authorization and link together.
            ctx.SaveChanges();
        }
        public override bool DeleteCheck(IEnumerable<authentication> tobedeleted)
        {
            // An item that already has a deletedwtc is treated as an error, not skipped.
            if(tobedeleted.Any(a => a.deletedwtc != null))
                throw new InvalidOperationException("already deleted?!");
            if (tobedeleted.Any(a => a.personid == null))
                throw new InvalidOperationException("authentications without person don't need to be deleted");
            // A missing permission only shows a message and returns false, with no exception.
            if (!CsbehereDbContext.CanPersonChangePassPresenceOfOtherPersons_Static(App.LoggedPersonId,
                                    tobedeleted.Select(a => a.personid.Value).Distinct()))
            {
                MessageBox.Show(Labels.NeniPravoProMazaniPruchodu);
                return false;
            }
            // Deletion goes ahead only if the user answers Yes.
            return MessageBox.Show(Labels.OpravduOdstranitPruchody, Labels.OdstraneniPruchodu, MessageBoxButton.YesNo,
                MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }
    }
}
