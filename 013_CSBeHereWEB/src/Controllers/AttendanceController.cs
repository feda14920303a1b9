/*
 * An MVC controller that serves the signed-in user's attendance dashboard. It renders the main
 * page and partial views for software entry devices, today's presence, a month's presence and
 * balances, and it drives the dialogs that edit, authorize and delete presence records, vacation
 * blocks and the latest work-time change. Each action reads the user id from the session and opens
 * its own CsbehereDbContext, so actions share no database state, only session keys such as
 * SelectedMonth. Destructive actions use two calls: with messageBoxShowen false they return a
 * confirmation MessageBox partial, and with true they apply the change and return a short JSON
 * string.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Web.Mvc;
using CSBeHereEFModel;
using MilaLio;
using MilaLio.Const;
using MilaLio.Data;
using MilaLio.Modules;
using MilaLio.Utils;
using CSBeHereSrvAccess.CSBeHereAccessReference;
using CSBeHereWEB.Extensions;
using CSBeHereWEB.Extensions.CsAuthentication;
using CSBeHereWEB.Extensions.Shift;
using CSBeHereWEB.Models.Attendance;
using Lantavex.Base;

namespace CSBeHereWEB.Controllers
{
    /// <summary>
    /// The CsAuthorize attribute with "Dashboard" applies to every action here, and CancelLast adds
    /// a second attribute of its own.
    /// </summary>
    [CsAuthorize("Dashboard")]
    public class AttendanceController : Controller
    {
        /// <summary>
        /// Records this page as the session's CurrentPage, then builds the page model from the
        /// nullable session user id; unlike the other actions it does not unwrap it with .Value.
        /// </summary>
        public ActionResult Attendance()
        {
            Session["CurrentPage"] = WebConst.Attendance.This;

            var model = new AttendanceModel(Session.UserID());
            return View(model);
        }

        /// <summary>
        /// Lists every authentication device whose devicetechid is SW, whatever the user, and
        /// passes the list to the view via ViewBag.devices; ToList runs the query while the context
        /// is still open.
        /// </summary>
        public ActionResult AllDevices()
        {
            using (var dbc = new CsbehereDbContext())
            {
                var devs = dbc.authentdevices
                    .Where(d => d.devicetechid == DeviceTechId.SW)
                    .ToList();

                ViewBag.devices = devs;
            }

            return PartialView();
        }

        /// <summary>
        /// Shows the devices assigned to the signed-in user, but only when at least one of the
        /// person's roles has swaccess_www; otherwise the view gets an empty list. Single throws if
        /// no person row matches the session id.
        /// </summary>
        public ActionResult UserDevices()
        {
            var userId = Session.UserID().Value;

            using (var dbc = new CsbehereDbContext())
            {
                List<authentdevice> devices;
                if (dbc.persons.Single(p => p.personid == userId).person_allroles.Any(par => par.swaccess_www))
                {
                    // Include eager-loads toarea, because the partial view renders after the
                    // action returns, when the using block has already disposed the context.
                    devices = dbc.personswdevices.Where(psd => psd.personid == userId)
                        .Select(psd => psd.authentdevice)
                        .Include(ad => ad.toarea)
                        .ToList();
                }
                else
                {
                    devices = new List<authentdevice>();
                }

                // The user's current area name: SingleOrDefault yields null when there is no
                // personstates row, and ?. then leaves AreaName null; more than one row would
                // throw.
                ViewBag.AreaName = dbc.personstates.Where(ps => ps.personid == userId)
                    .Select(ps => ps.area)
                    .SingleOrDefault()?.name;

                return PartialView(WebConst.Attendance.UserDevices, devices);
            }
        }

        /// <summary>
        /// Asks the remote access service to pass the user through software entry entryId. A fresh
        /// login token is generated and saved first, so the token stored in the database matches
        /// the one sent as the service password.
        /// </summary>
        [HttpPost]
        public ActionResult OpenSWEntry(int entryId)
        {
            var userId = Session.UserID().Value;
            using (var dbc = new CsbehereDbContext())
            {
                var person = dbc.persons.Find(userId);

                if (person == null)
                {
                    return JsonResponse.Response("Osoba nebyla nalezena?!", HttpStatusCode.BadRequest);
                }

                person.GenerateLoginToken();
                dbc.SaveChanges();

                var service = new CSBeHereAccessClient();

                // Specify the values for the client credentials.
                service.ClientCredentials.UserName.UserName = Convert.ToBase64String(Encoding.Unicode.GetBytes(Session.UserName()));
                // Both credentials are the Base64 of the UTF-16 little-endian bytes of the text;
                // for example "ab" gives bytes 61 00 62 00 and the Base64 "YQBiAA==".
                var raw = Encoding.Unicode.GetBytes(person.logintoken);
                service.ClientCredentials.UserName.Password = Convert.ToBase64String(raw);

                // On success the channel is closed normally. On any exception it is aborted,
                // because a faulted WCF channel cannot be closed cleanly, and the exception is
                // then rethrown to the caller.
                try
                {
                    service.TryPassSWDevice(entryId, AuthType.GuiButtons);
                    service.Close();
                }
                catch
                {
                    service.Abort();
                    throw;
                }

                // Whatever TryPassSWDevice returns is ignored; reaching this line only means the
                // call did not throw.
                return JsonResponse.Response("Akce proběhla", HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Builds the presence view for today only: the computation window runs from midnight today
        /// up to midnight tomorrow and covers just the signed-in user.
        /// </summary>
        public ActionResult TodayPresence()
        {
            var userId = Session.UserID().Value;
            using (var dbc = new CsbehereDbContext())
            {
                var computer = new PresenceComputer(dbc, DateTime.Today, DateTime.Today.AddDays(1), new[]{userId});
                var allPresence = PresenceUtils.FindPresenceAndPauses(computer);
                var holidaysPresence = PresenceGridUtils.FindHolidayPresence(computer);

                var presenceVisualiserr = new PresenceVisualizer(allPresence[userId], holidaysPresence, null,
                    DateTime.Now, DateTime.Now, DateTime.Today, DateTime.Today.AddDays(1), userId);
                var workedActivities = presenceVisualiserr?.ShowedActivities;
                // Null activities are dropped, and DistinctBy keeps only the first activity for
                // each color, so every color appears once in the legend of shown activities.
                workedActivities.RemoveAll(x => x == null);
                workedActivities = workedActivities.DistinctBy(x => x.color).ToList();

                var allActivities = dbc.activities.OrderBy(a => a.normalordering).ToList();

                // All activities in normalordering order, except those already shown, are listed
                // separately as otherActivities.
                ViewBag.otherActivities = allActivities.Except(workedActivities).ToList();
                ViewBag.showedActivities = workedActivities;

                // The model is the first visualized day, or null if the visualizer produced no
                // days.
                return PartialView(presenceVisualiserr.Days.FirstOrDefault());
            }
        }

        /// <summary>
        /// Resolves the month to show in this order: the explicit parameter; otherwise the
        /// session's SelectedMonth if it parses; otherwise the current date.
        /// </summary>
        public ActionResult MonthView(DateTime? month)
        {
            int userID = Session.UserID().Value;

            if (!month.HasValue && Session["SelectedMonth"] != null)
            {
                // SelectedMonth is stored as a DateTime (see the end of this action) and read back
                // through ToString and TryParse, both of which use the current culture.
                if (DateTime.TryParse(Session["SelectedMonth"].ToString(), out var result))
                    month = result;
                else
                    month = DateTime.Now;
            }
            else if (!month.HasValue)
                month = DateTime.Now;

            List<PersonPresence> presence;
            List<PersonAndPersence> holidaysPresence;
            Dictionary<int, List<string>> balances;
            // Everything the visualizer needs is computed inside this block, because the context
            // is disposed before the visualizer is built.
            using (var dbc = new CsbehereDbContext())
            {
                // The window is half-open: a date anywhere in month M gives the range from the
                // first day of M up to, but not including, the first day of M+1.
                var computer = new PresenceComputer(dbc, month.Value.StartOfMonth(), month.Value.StartOfMonth().AddMonths(1), new[] { userID });
                presence = PresenceUtils.FindPresenceAndPauses(computer)[userID];
                holidaysPresence = PresenceGridUtils.FindHolidayPresence(computer);
                balances = PresenceGridUtils.ComputeBalances(computer);
            }
            
            List<string> balance;
            // TryGetValue leaves balance null when the user has no entry, and null is passed on,
            // just as TodayPresence passes null for the balance.
            balances.TryGetValue(userID, out balance);

            // The displayed range ends at EndOfMonth, while the computed range ends at the start
            // of the next month.
            var presenceVisualiserr = new PresenceVisualizer(presence, holidaysPresence, balance,
                month.Value.StartOfMonth(), month.Value.EndOfMonth(),
                month.Value.StartOfMonth(), month.Value.StartOfMonth().AddMonths(1), userID);

            // Remembering the month lets later calls without a month parameter reopen the same
            // month.
            Session["SelectedMonth"] = month.Value;

            return PartialView(presenceVisualiserr?.Days);
        }

        /// <summary>
        /// Shows one figure for a chosen month: the overall balance when activityId is null, or the
        /// total time taken for that activity. The month is remembered under the session key
        /// "otherMonthsPresence".
        /// </summary>
        public ActionResult OtherMonthsPresence(DateTime? month, int? activityId)
        {
            int userId = Session.UserID().Value;


            ViewBag.ActivityId = activityId;

            month = Session.TryGetMonth("otherMonthsPresence", month);

            ViewBag.OtherMonth2 = month.Value;

            TimeSpan balance;

            var dbc = new CsbehereDbContext();

            if (activityId == null)
            {
                ViewBag.Label = generally.BalanceFor;

                // The balance range runs from the first day to the last day of the month.
                var baseBalance = PresenceUtils.computepersonbalance(dbc,
                    month.Value.StartOfMonth(), month.Value.LastDayOfMonth(), userId);

                balance = baseBalance;
            }
            else
            {
                ViewBag.Label = Sentences.TakenInMonth;

                // The range starts at month.Value itself and ends one day before the same day of
                // the next month, so a first-of-month value covers the whole month. For each day,
                // a null activitysums counts as zero.
                balance = PresenceUtils.computepersonstats(dbc,
                    month.Value, month.Value.AddMonths(1).AddDays(-1), new []{userId}, false)
                    .Sum(d => d.activitysums?[activityId.Value] ?? TimeSpan.Zero);
            }

            // The ?? "" guard means the view gets an empty string if ToHoursAndMinutes returns
            // null.
            ViewBag.OtherMonthSaldo = balance.ToHoursAndMinutes() ?? "";

            return PartialView();
        }

        /// <summary>
        /// base64 identifies one presence of presenceUserId. An empty identifier is rejected before
        /// the database is touched.
        /// </summary>
        [HttpPost]
        public ActionResult DeletePresence(string base64, int presenceUserId, bool messageBoxShowen)
        {
            var userID = Session.UserID();

            if (string.IsNullOrEmpty(base64))
            {
                return PartialView("MessageBox", MessageBox.Warning("Neplatný identifikátor prezence."));
            }

            using (CsbehereDbContext dbc = new CsbehereDbContext())
            {
                // AssignPresence returns null when the identifier no longer matches a stored
                // presence, and the user is then asked to refresh the page.
                PersonPresence presence = PresenceIdentifier.AssignPresence(base64, dbc, presenceUserId);

                if (presence == null)
                {
                    return PartialView("MessageBox", MessageBox.Missing(Sentences.RequestedPresenceNotFoundRefreshPage));
                }

                // Permission is checked before the confirmation step, so a user without rights
                // never sees the delete prompt.
                if (presence.CanByEditedBy(userID))
                {
                    if (messageBoxShowen)
                    {
                        try
                        {
                            // Deletion runs through the database routine, using the authentication
                            // id taken from the base presence and the NormalEdit change type.
                            dbc.deletepresence(userID, presence.Presence.basepresence.GetAuthenticationIdForDeleting(),
                                WorkTimeChangeType.NormalEdit);
                        }
                        catch (Exception e)
                        {
                            // Only the already-authorized case becomes an info MessageBox; every
                            // other exception is rethrown unchanged.
                            if (PresenceAlreadyAuthorizedException.IsExceptionAlreadyAuthorizedException(e))
                            {
                                return PartialView("MessageBox", MessageBox.Info(
                                    "Úprava zamítnuta - Požadovaná úprava by pozměnila už autorizovanou prezenci.", ""));
                            }

                            throw;
                        }

                        return JsonResponse.StringResponse("deleted");
                    }
                    else
                    {
                        return PartialView("MessageBox",
                            MessageBox.Delete(Sentences.DeleteMessage, "confirm-presence-delete", "close-presence-delete"));
                    }
                }
                else
                {
                    return PartialView("MessageBox",
                        MessageBox.Info(Sentences.MissPermEditPresence, "close-presence-delete"));
                }
            }
        }

        /// <summary>
        /// Authorizes either a single presence identified by base64, or the vacation blocks whose
        /// ids are in vacations. base64 takes precedence when both are sent.
        /// </summary>
        [HttpPost]
        public ActionResult AuthorizePresence(string base64, int presenceUserID, int[] vacations)
        {
            var userID = Session.UserID();

            using (CsbehereDbContext dbc = new CsbehereDbContext())
            {
                if ((!string.IsNullOrEmpty(base64)) || ((vacations != null) && (vacations.Length == 1)))
                    if (!dbc.CanPersonChangePassPresenceOfOtherPerson(userID, presenceUserID))
                        return JsonResponse.Response(Sentences.MissPermEditPresence, HttpStatusCode.Forbidden);

                // Any exception raised while resolving or authorizing is shown as a Missing
                // MessageBox carrying ex.Message, so the client gets a partial view instead of an
                // error status.
                try
                {
                    if (!string.IsNullOrEmpty(base64))
                    {
                        var presence = PresenceIdentifier.AssignPresence(base64, dbc, presenceUserID);

                        if (presence == null)
                        {
                            return PartialView("MessageBox", MessageBox.Missing(Sentences.RequestedPresenceNotFoundRefreshPage));
                        }

                        // Sends the presence's work-time change ids together with an empty
                        // vacation list; the vacations branch below does the reverse.
                        dbc.TestAndAuthorizePresences(presence.GetWorkTimeChangeIdsToAuthorize().ToArray(), new int[] { }, userID);
                    }
                    else if ((vacations != null) && (vacations.Length > 0))
                    {
                        dbc.TestAndAuthorizePresences(new int[] { }, vacations, userID);
                    }
                    else
                        return JsonResponse.Response("Neplatné volání funkce pro autorizaci. Chybí paremetry", HttpStatusCode.BadRequest);
                }
                catch (Exception ex)
                {
                    return PartialView("MessageBox", MessageBox.Missing(ex.Message));
                }

                // Success returns a bare 200 with no body.
                return new HttpStatusCodeResult(HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// A single endpoint handles the edit dialog. Without editShowen it returns the empty or
        /// prefilled EditForm; with editShowen true it applies the posted values and saves them if
        /// the model allows it. An existing presence is edited only when base64, presenceUserID and
        /// fillEnd are all present; otherwise a new presence is prepared.
        /// </summary>
        [HttpPost]
        public ActionResult ShowEditDialog(string base64, int? presenceUserID, bool? fillEnd, bool? editShowen, MilaLio.Modules.ValueType? from, string initTime, string fromTime,
            MilaLio.Modules.ValueType? to, string toTime, int? duty, int? area, int? activity, string note)
        {
            int logedPersonId = Session.UserID().Value;

            using (CsbehereDbContext dbc = new CsbehereDbContext())
            {
                EditPresenceDialogModel edp;
                if (!string.IsNullOrEmpty(base64) && (presenceUserID != null) && (fillEnd != null))
                {
                    PersonPresence presence = PresenceIdentifier.AssignPresence(base64, dbc, presenceUserID.Value);

                    if (presence == null)
                    {
                        return JsonResponse.Response(Sentences.RequestedPresenceNotFoundRefreshPage, HttpStatusCode.Forbidden);
                    }

                    edp = new EditPresenceDialogModel(base64, logedPersonId, presence.Presence.basepresence, fillEnd.Value);
                }
                else
                {
                    // In the new-presence case the target defaults to the logged-in user, so
                    // presenceUserID.Value below is non-null on both branches.
                    presenceUserID = presenceUserID.GetValueOrDefault(logedPersonId);
                    edp = new EditPresenceDialogModel(logedPersonId, presenceUserID.Value, initTime);
                }

                if (edp.CanEdit)
                {
                    if (editShowen.GetValueOrDefault(false))
                    {
                        // The posted time strings are converted with ToDateTime before being
                        // handed to the model together with the other values.
                        edp.SetNewValues(logedPersonId, presenceUserID.Value, duty, area, activity, from, fromTime.ToDateTime(), to,
                            toTime.ToDateTime(), note);

                        if (edp.CanConfirm)
                        {
                            try
                            {
                                edp.Save();
                            }
                            catch (PresenceAlreadyAuthorizedException)
                            {
                                // z ajaxu nelze vracet vlastni chybu (callback error), jinak se jevi jako stranka bez prihlaseni
                                Response.StatusCode = 202;
                                return PartialView("Alert", new[]
                                {
                                    "Úprava zamítnuta",
                                    "Požadovaná úprava by pozměnila už autorizovanou prezenci."
                                });
                            }

                            // After a successful save the form is re-rendered from the same model.
                            return PartialView("EditForm", edp);
                        }

                        // A validation failure returns the model's ErrorMessage in an Alert
                        // partial, using the same 202 status as the authorization conflict above.
                        Response.StatusCode = 202;
                        return PartialView("Alert", new[] {edp.ErrorMessage, ""});
                    }

                    return PartialView("EditForm", edp);
                }

                return JsonResponse.Response(Sentences.MissPermEditPresence, HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// Serves the vacation dialog. A null vtype means the initial dialog is wanted; a non-null
        /// vtype means form values were posted, and they are either re-rendered (save false) or
        /// validated and stored (save true). An existing vacation is edited when vacationid is
        /// given; otherwise a new one is added, which requires Session.HaveSchedule().
        /// </summary>
        [HttpPost]
        public ActionResult ShowVacationDialog(int? vacationid, int? personid, VacationType? vtype, int? duty, int? activity,
            DateTime? dateTo, DateTime? dateFrom, DayPart? fraction, string note, bool save)
        {
            // Both local helpers set status 202. OnError renders an info MessageBox and OnOk
            // renders an Alert; the save path reports its validation failures through OnOk.
            PartialViewResult OnError(string message)
            {
                Response.StatusCode = 202;
                return PartialView("MessageBox", MessageBox.Info(message, ""));
            }

            PartialViewResult OnOk(string message)
            {
                Response.StatusCode = 202;
                return PartialView("Alert", new[] { message, "" } );
            }

            int? loggedPersonId = Session.UserID();
            using (CsbehereDbContext dbc = new CsbehereDbContext())
            {
                vacation vacation = null;
                person person = null;

                if (vacationid != null)
                {
                    vacation = dbc.vacations.SingleOrDefault(v => v.vacationid == vacationid);

                    if (vacation == null)
                    {
                        return OnError(Sentences.ThisVacationDoesntExist + $" (ID = {vacationid}).");
                    }

                    // The owning person is taken from the vacation's personduty when a vacation id
                    // was given.
                    person = dbc.persons.Where(a => a.personid == vacation.personduty.personid).SingleOrDefault();
                }

                if (person == null)
                {
                    // With neither a vacation nor a personid, the dialog targets the logged-in
                    // user.
                    var pid = personid.GetValueOrDefault(loggedPersonId.Value);
                    person = dbc.persons.Where(a => a.personid == pid).SingleOrDefault();
                }

                if (vtype != null)
                {
                    // show save changes window or save changes to db
                    var vm = new EditVacationDialogModel(dbc, loggedPersonId, person, vacation,
                            vtype, dateTo, dateFrom, fraction, duty, activity, note);

                    if (save)
                    {
                        if (!vm.CanConfirm)
                            return OnOk(vm.ErrorMessage);

                        // Each save path first runs the same check as opening the dialog
                        // (ShowEditDialog or ShowAddDialog) and only then
                        // SaveChangesAndCheckOverlap; the first failure returns that step's
                        // ErrorMessage.
                        if (vacationid.HasValue)
                        {
                            if (!vm.ShowEditDialog())
                                return OnOk(vm.ErrorMessage);

                            if (!vm.SaveChangesAndCheckOverlap())
                                return OnOk(vm.ErrorMessage);
                        }
                        else if (Session.HaveSchedule())
                        {
                            if (!vm.ShowAddDialog(out _))
                                return OnOk(vm.ErrorMessage);

                            if (!vm.SaveChangesAndCheckOverlap())
                                return OnOk(vm.ErrorMessage);
                        }
                        else
                        {
                            return OnOk(Sentences.DontAccess);
                        }

                        return JsonResponse.Response("saved", HttpStatusCode.OK);
                    }

                    // Without save, the posted values are recomputed with ComputeTime and the form
                    // is shown again.
                    vm.ComputeTime();
                    return PartialView("VacationEditForm", vm);
                }
                else
                {
                    // show dialog

                    EditVacationDialogModel vm;
                    if (vacationid != null)
                    {
                        vm = new EditVacationDialogModel(vacation, loggedPersonId.Value, dbc);

                        if (!vm.ShowEditDialog())
                            return OnError(vm.ErrorMessage);
                    }
                    else if (Session.HaveSchedule())
                    {
                        // A new block defaults to the FullDay type and starts at the current time
                        // when no type or start date was posted.
                        vm = new EditVacationDialogModel(dbc, loggedPersonId, person,
                            vtype.GetValueOrDefault(VacationType.FullDay), dateFrom.GetValueOrDefault(DateTime.Now));
                        if (!vm.ShowAddDialog(out _))
                            return OnError(vm.ErrorMessage);
                    }
                    else
                    {
                        return OnError(Sentences.DontAccess);
                    }
                    
                    // The dialog can succeed yet still leave an ErrorMessage, which is then shown
                    // instead of the form.
                    if (!string.IsNullOrEmpty(vm.ErrorMessage))
                        return OnError(vm.ErrorMessage);

                    vm.ComputeTime();
                    return PartialView("VacationEditForm", vm);
                }
            }
        }

        /// <summary>
        /// Deletes a vacation block in two steps, with a confirmation first and the deletion on the
        /// second call.
        /// </summary>
        [HttpPost]
        public ActionResult DeleteVacation(int vacationID, bool messageBoxShowen)
        {
            var loggedPersonId = Session.UserID();

            using (var dbc = new CsbehereDbContext())
            {
                var vacation = dbc.vacations.SingleOrDefault(v => v.vacationid == vacationID);
                if (vacation == null)
                {
                    return PartialView("MessageBox",
                        MessageBox.Warning(Sentences.ThisVacationDoesntExist + $" (ID = {vacationID})."));
                }

                var person = dbc.persons.SingleOrDefault(a => a.personid == vacation.personduty.personid);
                // The context must have no pending changes at this point, so the SaveChanges below
                // commits only this removal.
                if (dbc.ChangeTracker.HasChanges())
                    throw new InvalidOperationException(Sentences.NotSavedDBChangesNotPosVacEdit);

                // A user without vacation-change rights may delete only their own block, and only
                // while it is unauthorized (presauthid null). Holders of the right pass straight
                // through.
                if (!person.HaveRightForVacationChanges(dbc, loggedPersonId))
                {
                    if (loggedPersonId != person.personid)
                        return PartialView("MessageBox",
                            MessageBox.Info(Sentences.YouDotHavePermEditBlock, "close-vacation-delete"));

                    if (vacation.presauthid != null)
                        return PartialView("MessageBox",
                            MessageBox.Info(Sentences.ThisBlockIsAuthorizedCannotDel, "close-vacation-delete"));
                }

                if (messageBoxShowen)
                {
                    // The block is detached from its personduty collection, removed through
                    // RemoveVacation with the acting user's id, and everything is then committed
                    // in a single SaveChanges.
                    vacation.personduty.vacations.Remove(vacation);
                    dbc.RemoveVacation(vacation, loggedPersonId);
                    dbc.SaveChanges();
                    
                    return JsonResponse.StringResponse("deleted");
                }
                else
                {
                    // The confirmation text is joined with a <br> tag, followed by the activity
                    // name and the block's start date.
                    return PartialView("MessageBox", MessageBox.Delete(
                        Sentences.DoYouWishDeleteBlockPres 
                        + "<br>(" + vacation.activity.name + " " + generally.From.ToLower() + " " + vacation.datefrom.ToShortDateString() + ")",
                        "confirm-vacation-delete", "close-vacation-delete"));
                }
            }
        }

        /// <summary>
        /// Undoes the user's most recent work-time change. The first call asks for confirmation,
        /// and the second performs the cancellation.
        /// </summary>
        [HttpPost]
        [CsAuthorizeCanEditOwnPresence]
        public ActionResult CancelLast(bool messageBoxShowen)
        {
            var userID = Session.UserID();

            using (var dbc = new CsbehereDbContext())
            {
                // nalezeni predchozi zmeny pracovni doby
                var last = dbc.worktimechanges.Where(wt => wt.personid == userID.Value).OrderByDescending(wt => wt.madeat).FirstOrDefault();
                // The most recent change is picked by the latest madeat among this user's
                // worktimechanges.
                if (last == null)
                {
                    return PartialView("MessageBox", MessageBox.Info("Nebyla nalezena žádná změna pracovní doby.", "close-cancel-last"));
                }

                if (messageBoxShowen)
                {
                    // On failure only shortInfo is shown to the user.
                    if (!MyWorkTimeChangesUtils.CancelLast(dbc, last, userID.Value, out string shortInfo, out string longInfo))
                    {
                        return PartialView("MessageBox", MessageBox.Info(shortInfo, "close-cancel-last"));
                    }
                }
                else
                {
                    // The prompt names the time of the change and, null-safely, the person linked
                    // as person1.
                    return PartialView("MessageBox", MessageBox.Delete($"Opravdu NEVRATNĚ smazat změnu prezence provedenou {last.madeat} uživatelem {last.person1?.firstnamelastname}?", "confirm-cancel-last", "close-cancel-last"));
                }
            }

            // Reached only after a confirmed and successful cancellation.
            return JsonResponse.StringResponse("canceled");
        }
    }
}
