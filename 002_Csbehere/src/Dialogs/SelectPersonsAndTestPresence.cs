/*
 * Lets the user pick persons for a period and warns when any of them have unauthorized presences
 * in it. It then returns their IDs or their duties for the caller to go on with.
 */
using Lantavex.UI.Desktop;
using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MilaLio;
using Csbehere.Modules.UnauthorizedPresence;

namespace Csbehere.Dialogs
{
    internal static class SelectPersonsAndTestPresence
    {
        public static bool SelectPersons(DateTime from, DateTime toplus1, out int[] persons)
        {
            var i = new SelectPersons();
            // Returns false when the selection is cancelled.
            if (!(bool)i.Execute(null, true, false, false, null, out persons))
                return false;
            List<person> unauthpersons;
            using (var ctx = new CsbehereDbContext())
            {
                var pc = new PresenceComputer(ctx, from, toplus1, persons, true);
                unauthpersons = pc.GetNotAuthPersons();
            }
            if (unauthpersons.Any())
            {
                var answer = MessageBox.Show($"Data uživatelů: \r\n" +
                    string.Join(", ", unauthpersons.Select(p => p.firstnamelastname)) +
                    $"\r\nObsahují neautorizované prezence, zobrazit nyní tyto prezence?",
                    "Pozor", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                // Yes opens the unauthorized presences and stops the caller's action; No goes on
                // with all selected persons; Cancel stops.
                switch (answer)
                {
                    case MessageBoxResult.Yes:
                        DocumentManager.FindOrCreateDocument_EDC<UnauthorizedPresenceV, UnauthorizedPresenceVM>(() => new UnauthorizedPresenceVM(from, toplus1, unauthpersons.Select(p => p.personid)));
                        return false;
                    case MessageBoxResult.No:
                        return true;
                    case MessageBoxResult.Cancel:
                        return false;
                    default:
                        throw new InvalidOperationException("unexpected modal result");
                }
            }
            return true;
        }
        public static bool SelectPersonDuties(CsbehereDbContext ctx, DateTime from, DateTime toplus1, out IEnumerable<personduty> personduties)
        {
            if (SelectPersons(from, toplus1, out var personids))
            {
                // Keeps duties that overlap the period: those starting before toplus1 that are
                // either open-ended or end on or after from, so a duty ending exactly on from
                // still counts. The list is sorted by last name, then first name, and
                // materialized.
                personduties = ctx.personduties.Where(pd => personids.Contains(pd.personid) && pd.fromdate < toplus1 && (pd.todate == null || pd.todate.Value >= from)).OrderBy(pd => pd.person.lastname).ThenBy(pd => pd.person.firstname).ToList();
                return true;
            }
            // Null when the user stopped.
            personduties = null;
            return false;
        }
    }
}
