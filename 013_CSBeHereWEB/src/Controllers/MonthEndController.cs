/*
 * Serves the month-end area of the web application. Page actions record the current page in
 * Session and render a view from a filter model. Companion actions return partial views,
 * "ok"/"authorized" JSON strings or PDF and zip files for a chosen month, people and tree variant.
 * Several actions take no filter arguments and build their model from Session and a true flag, so
 * what they act on cannot come from the request itself. Authorizing work-time changes and
 * vacations goes through a database context opened per call.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using CSBeHereWEB.Extensions.CsAuthentication;
using CSBeHereWEB.Models.Shared;
using CSBeHereEFModel;
using Lantavex.Base;
using System.Net.Mime;
using System.IO;
using Lantavex.Base.Dictionary;
using System.Web;
using CSBeHereWEB.Models.MonthEnd;
using System.ComponentModel.DataAnnotations;
using Csbehere.Properties;
using CSBeHereWEB.Extensions;
using System.Data.Entity;
using CSBeHereEFModel.SQL;
using Lantavex.CourseReport;
using MilaLio.dictionary.eform;
using CSBeHereEFPlus;
using Controls;

namespace CSBeHereWEB.Controllers
{
    /// <summary>
    /// Every action carries CsAuthorize with a permission name. Actions that share a name, such as
    /// MonthSaldos for the page, its table and the save and unsave calls, are gated together, so
    /// renaming one permission changes access to the whole group.
    /// </summary>
    public class MonthEndController : Controller
    {
        public MonthEndController()
        {
        }

        [CsAuthorize("BlockPresenceAuthorizing")]
        public ActionResult BlockAuthorization()
        {
            // Most full-page actions record the current page in Session; the partial-view and file
            // actions below never touch this key.
            Session["CurrentPage"] = WebConst.MonthEnd.BlockAuthorization;
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Range);
            // Range filtering plus the unauthorized/with-rights options, which line up with the
            // onlyUnauthorized and onlyWithRights flags that PresenceFilter accepts.
            model.UnauthorizedAndWithRightsOptions = true;
            model.Get(true);
            return View(model);
        }

        [CsAuthorize("MonthOverview")]
        public ActionResult MonthOverview()
        {
            Session["CurrentPage"] = WebConst.MonthEnd.MonthOverview;
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Month);
            // Enables the employed/present options, which correspond to the onlyEmployed and
            // onlyPresnet flags taken by the chart, table and wage-report actions.
            model.EmployedAndPresentOptions = true;
            model.Get();
            return View(model);
        }

        [CsAuthorize("MonthOverview")]
        public ActionResult MonthOverviewChart(string selectDate, int treeVariant, bool onlyEmployed = false, bool onlyPresnet = false, params int[]   persons)
        {
            MonthOverviewChartModel model = new MonthOverviewChartModel(Session, selectDate, onlyEmployed, onlyPresnet, treeVariant, persons);
            model.Generate();
            // The model yields only the query part of the unauthorized-presence link. Prefixing
            // the UnauthorizedPresence action URL here makes it a full link, and a null query
            // stays null.
            if (model.UnauthorizedUrlQuery != null)
            {
                model.UnauthorizedUrlQuery = Url.Action(WebConst.MonthEnd.UnauthorizedPresence, WebConst.MonthEnd.This) + model.UnauthorizedUrlQuery;
            }
            return PartialView("MonthOverviewChart", model);
        }


        [HttpPost]
        [CsAuthorize("MonthOverview")]
        public ActionResult MonthOverviewDetail(int personid)
        {
            // A new Guid per request gives each rendered detail list its own identifier.
            ViewBag.Id = Guid.NewGuid().ToString();
            MonthOverviewChartModel model = new MonthOverviewChartModel(Session, true);
            model.Generate();

            // First throws InvalidOperationException when the person is not among the model's
            // Persons, so a personid outside the current selection fails the request instead of
            // returning an empty list.
            var data = model.Persons.First(x => x.Key.personid == personid).Value;
            var blockPresences = data.Days.SelectMany(x => x.BlockPresences);
            var regularPresences = data.Days.SelectMany(x => x.RegularPresences);

            // The person's block and regular presences over all days are flattened and merged into
            // one list for the shared AuthorizeDetailList view.
            return PartialView("AuthorizeDetailList", PresenceVisualizer.MergeMultipleDaysPresences(blockPresences, regularPresences));
        }


        [CsAuthorize("MonthTable")]
        public ActionResult MonthTable()
        {
            Session["CurrentPage"] = WebConst.MonthEnd.MonthTable;
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Month);
            model.EmployedAndPresentOptions = true;
            model.Get();
            return View(model);
        }

        [CsAuthorize("ShiftEnumerator")]
        public ActionResult ShiftEnumerator(int? person, int? schedule, int? advanced, DateTime? refd)
        {
            Session["CurrentPage"] = WebConst.MonthEnd.ShiftEnumerator;
            // The initial page passes null for selectDate. ShiftEnumeratorData rebuilds the same
            // model with the date chosen later and the same optional filters.
            ShiftEnumeratorModel model = new ShiftEnumeratorModel(Session, null, person, schedule, advanced, refd);
            return View(model);
        }

        [CsAuthorize("ShiftEnumerator")]
        public ActionResult ShiftEnumeratorData(int? person, int? schedule, int? advanced, DateTime? refd, string selectDate)
        {
            ShiftEnumeratorModel model = new ShiftEnumeratorModel(Session, selectDate, person, schedule, advanced, refd);
            return PartialView("ShiftEnumeratorData", model);
        }

        [CsAuthorize("MonthTable")]
        public ActionResult MonthTableTable(string selectDate, int treeVariant, bool onlyEmployed = false, bool onlyPresnet = false, params int[] persons)
        {
            MonthTableTableModel model = new MonthTableTableModel(Session, selectDate, onlyEmployed, onlyPresnet, treeVariant, persons);
            model.Generate();
            return PartialView("MonthTableTable", model);
        }

        [CsAuthorize("MonthSaldos")]
        public ActionResult MonthSaldos()
        {
            Session["CurrentPage"] = WebConst.MonthEnd.MonthSaldos;
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Month);
            model.Get();
            return View(model);
        }

        [CsAuthorize("MonthSaldos")]
        public ActionResult MonthSaldosTable(string selectDate, int treeVariant, params int[] persons)
        {
            MonthSaldosTableModel model = new MonthSaldosTableModel(Session, selectDate, treeVariant, persons);
            model.Generate();
            return PartialView("MonthSaldosTable", model);
        }

        [CsAuthorize("MonthSaldos")]
        public ActionResult TrySaveMonthSums(string[] saldocorrection_minutes, string[] endminutes, string[] note, decimal?[][] correctionValue,  decimal?[][] startValueValue,
            string[][] activityid,  decimal?[][] finalValueValue, int[] personid, bool forceSave = false)
        {
            // The model is regenerated from Session before saving, so the posted arrays are
            // applied against the current table. All of them, plus forceSave, are handed through
            // unchanged.
            MonthSaldosTableModel model = new MonthSaldosTableModel(Session, true);
            model.Generate();
            var result = model.TrySaveMonthSums(saldocorrection_minutes, endminutes, note, correctionValue, startValueValue, activityid, finalValueValue, personid, forceSave);

            // The model returns either the string "ok" or some other object. The 'as string' cast
            // makes any non-string result compare unequal, so everything except "ok" is rendered
            // as a MessageBox.
            if(result as string == "ok")
            {
                return JsonResponse.StringResponse("ok");
            }
            return PartialView("MessageBox", result);
        }

        [CsAuthorize("MonthSaldos")]
        public ActionResult TryUnsaveMonthSums(bool force = false)
        {
            MonthSaldosTableModel model = new MonthSaldosTableModel(Session, true);
            model.Generate();
            // force is passed through to the model untouched, like forceSave in TrySaveMonthSums.
            var result = model.TryUnsaveMonthSums(force);

            if (result as string == "ok")
            {
                return JsonResponse.StringResponse("ok");
            }
            return PartialView("MessageBox", result);
        }

        [CsAuthorize("WorkList")]
        public ActionResult WorkReports()
        {
            Session["CurrentPage"] = WebConst.MonthEnd.WorkReports;
            WorkReportsModel model = new WorkReportsModel(Session);
            return View(model);
        }

        [CsAuthorize("ReportForWages")]
        public ActionResult ReportForWages()
        {
            Session["CurrentPage"] = WebConst.MonthEnd.ReportForWages;
            PersonGroupByTreeModel model = new PersonGroupByTreeModel(Session, FilterDateType.Month);
            model.EmployedAndPresentOptions = true;
            model.Get();
            return View(model);
        }

        [CsAuthorize("ReportForWages")]
        public ActionResult ReportForWagesFrame(string selectDate, int treeVariant, bool onlyEmployed = false, bool onlyPresnet = false, bool selectAll = false, params int[] persons)
        {
            var model = new ReportForWagesModel(Session, selectDate,treeVariant, onlyEmployed, onlyPresnet, persons);
            // CheckReport returns three values. url and unauthorizedUrl are query strings that get
            // the ReportForWagesDoc and UnauthorizedPresence action URLs prefixed when non-null;
            // error passes through as is.
            var (url, error, unauthorizedUrl) = model.CheckReport();
            if(url != null)
            {
                url = Url.Action(WebConst.MonthEnd.ReportForWagesDoc, WebConst.MonthEnd.This) + url;
            }
            if (unauthorizedUrl != null)
            {
                unauthorizedUrl = Url.Action(WebConst.MonthEnd.UnauthorizedPresence, WebConst.MonthEnd.This) + unauthorizedUrl;
            }

            // The view's model is a value tuple in the order url, error, unauthorizedUrl, so any
            // reordering here must be matched in the view's declared model type.
            return PartialView("ReportForWagesFrame", (url, error, unauthorizedUrl));
        }

        [HttpGet]
        [CsAuthorize("ReportForWages")]
        public ActionResult ReportForWagesDoc()
        {
            var model = new ReportForWagesModel(Session, true);
            var array = model.GenerateReport();
            // A null report array yields an empty text response instead of a PDF.
            if(array == null)
            {
                return Content("");
            }
            using (CsbehereDbContext db = new CsbehereDbContext())
            {
                // Inline asks the browser to display the file rather than download it. The file
                // name is a Labels resource string plus .pdf.
                ContentDisposition content = new ContentDisposition()
                {
                    FileName = Csbehere.Properties.Labels.PodkladyKeMzdam + ".pdf",
                    Inline = true
                };

                // GetMimeMapping derives the MIME type from the extension, so .pdf gives
                // application/pdf. The header is appended by hand because File(bytes, mimeType)
                // without a download name adds no Content-Disposition.
                string mimeType = MimeMapping.GetMimeMapping(content.FileName);
                Response.AppendHeader("Content-Disposition", content.ToString());
                return File(array, mimeType);
            }
        }

        [CsAuthorize("BlockPresenceAuthorizing")]
        public ActionResult BlockAuthorizationPresence()
        {
            BlockAuthorizationPresencesModel model = new BlockAuthorizationPresencesModel(Session, true);
            model.GenerateRows();
            return PartialView("BlockAuthorizationPresence", model);
        }

        [CsAuthorize("BlockPresenceAuthorizing")]
        public ActionResult PresenceFilter(string selectDate, int treeVariant, bool onlyUnauthorized = false, bool onlyWithRights = false, params int[] persons)
        {
            BlockAuthorizationPresencesModel model = new BlockAuthorizationPresencesModel(Session, selectDate, treeVariant, onlyUnauthorized, onlyWithRights, persons);
            model.GenerateRows();
            return PartialView("BlockAuthorizationPresence", model);
        }


        [HttpPost]
        [CsAuthorize("BlockPresenceAuthorizing")]
        public ActionResult AuthorizeDetailList(int personid)
        {
            ViewBag.Id = Guid.NewGuid().ToString();
            BlockAuthorizationPresencesModel model = new BlockAuthorizationPresencesModel(Session, true);
            // GenerateRows receives the personid, and only the first resulting row is read. Its
            // block presences across all days are collected.
            model.GenerateRows(personid);
            var result = model.Rows.FirstOrDefault().Value.Days.SelectMany(x => x.BlockPresences).ToList();


            // Unlike MonthOverviewDetail, null is passed for the regular presences, so only block
            // presences are supplied to the merge.
            return PartialView("AuthorizeDetailList", PresenceVisualizer.MergeMultipleDaysPresences(result, null));
        }

        [HttpPost]
        [CsAuthorize("BlockPresenceAuthorizing")]
        public ActionResult AuthorizeAllVacations()
        {
            var userId = Session.UserID();
            BlockAuthorizationPresencesModel model = new BlockAuthorizationPresencesModel(Session, true);
            model.GenerateRows();
            // Takes the vacation id of every block presence, across all rows and days, that the
            // model marks IsAuthorizable and that has a Vacationid. Presences without a vacation
            // id are skipped, and duplicate ids are not removed.
            var vacationIds = model.Rows.SelectMany(x => x.Value.Days).SelectMany(y => y.BlockPresences).Where(z => z.IsAuthorizable && z.Vacationid.HasValue).Select(x => x.Vacationid.Value).ToArray();

            // An empty selection ends in a MessageBox before any database context is opened.
            if (!vacationIds.Any())
            {
                return PartialView("MessageBox", MessageBox.Missing("Žádné blokové prezence k autorizaci"));
            }

            using (CsbehereDbContext db = new CsbehereDbContext())
            {
                try
                {
                    // An empty int array is sent as the first argument and only vacation ids as
                    // the second, in the current user's name. Any exception's message is shown in
                    // a MessageBox instead of propagating.
                    db.TestAndAuthorizePresences(new int[0], vacationIds, userId);
                    // Success returns the string "authorized", distinct from the "ok" string of
                    // the month-sum actions.
                    return JsonResponse.StringResponse("authorized");
                }
                catch (Exception e)
                {
                    return PartialView("MessageBox", MessageBox.Missing(e.Message));
                }
            }
        }

        [CsAuthorize("WorkList")]
        public ActionResult UserSelectBarChange(DateTime? month, int? group, int? team, int? person, int? personduty)
        {
            var model = new UserSelectBarModel(Session);
            model.Set(month, group, team, person, personduty);

            return PartialView("UserSelectBar", model);
        }

        [CsAuthorize("WorkList")]
        public ActionResult WorkReportFrame()
        {
            // Person, month and person duty are read from session keys. The person call also
            // supplies the current user's id, and the month call the start of the current month.
            // The person-duty call supplies no such value, so it may be null.
            var person = Session.TryGetInt("USBP", null, Session.UserID());
            // string.Empty is passed here where the file actions pass
            // SettingsSingleton.Instance.LabelTeam.
            var model = new VykazPraceModel(person, string.Empty);
            var date = Session.TryGetDate("USBDA", null, DateTime.Now.StartOfMonth());
            var persondutyId = Session.TryGetInt("USBDU");

            // false is passed as the last argument here, whereas the file actions pass true. Only
            // the id and unauthorized parts feed the frame model.
            var (file, id, unauthorized) = model.ZobrazReport(date, persondutyId, false);
            // A WorkReport link is built only when both person and person duty are known. For
            // example, person 5 and duty 12 give "?personid=5&persondutyid=12&date=" followed by
            // the month as yyyy-MM; otherwise url1 is null.
            var url1 = person.HasValue && persondutyId.HasValue ? $"{Url.Action(WebConst.MonthEnd.WorkReport, WebConst.MonthEnd.This)}?personid={person}&persondutyid={persondutyId}&date={date.ToString("yyyy-MM")}": null;

            var frameModel = new WorkReportFrameModel(id, url1, unauthorized);

            return PartialView("WorkReportFrame", frameModel);
        }

        [CsAuthorize("WorkList")]
        public ActionResult MultiWorkReportFrame(string type , int treeVariant, bool onlyEmployed = false, bool onlyPresnet = false, params int[] persons)
        {
            // The month is not a parameter here; it comes back from MassWorkReport together with
            // the person-duty ids, frame id and unauthorized data for the selected people.
            var (persondutyId, date, id, unauthorizedMessage, unauthorized) = VykazPraceModel.MassWorkReport(Session, treeVariant, onlyEmployed, onlyPresnet, persons);

            // type is a prefix of the target action name. Print, Pdf and Email name the actions
            // here that accept date and repeated pd values. For example, duties 3 and 7 give
            // "?date=" plus yyyy-MM, then "&pd=3&pd=7". No duties yields a null url.
            var url = persondutyId.Length != 0 ? $"{Url.Action(type + "WorkReport", WebConst.MonthEnd.This)}?date={date.ToString("yyyy-MM")}&" +
                                            string.Join("&", persondutyId.Select(x => $"pd={x}")) : null;

            var frameModel = new WorkReportFrameModel(id, url, unauthorized, type);
            // Same prefixing as in MonthOverviewChart: the model supplies only the query part, and
            // a null message leaves UnauthorizedUrl unset.
            if (unauthorizedMessage != null)
                frameModel.UnauthorizedUrl = Url.Action(WebConst.MonthEnd.UnauthorizedPresence, WebConst.MonthEnd.This) + unauthorizedMessage;

            return PartialView("WorkReportFrame", frameModel);
        }

        [HttpGet]
        [CsAuthorize("WorkList")]
        public ActionResult WorkReport(int? personid, int? persondutyid, DateTime? date)
        {
            // Any missing query value yields an empty response rather than an error.
            if(!personid.HasValue || !persondutyid.HasValue || !date.HasValue)
                return Content("");

            var model = new VykazPraceModel(personid, SettingsSingleton.Instance.LabelTeam);
            // true is passed and only Item1, the report bytes, is kept. The person comes from the
            // query, not the session user.
            var result = model.ZobrazReport(date.Value, persondutyid.Value, true).Item1;
            if (result == null)
            {
                return Content("");
            }
            using (CsbehereDbContext db = new CsbehereDbContext())
            {
                ContentDisposition content = new ContentDisposition()
                {
                    FileName = VykazPraceModel.ReportName(db, persondutyid.Value),
                    Inline = true
                };

                string mimeType = MimeMapping.GetMimeMapping(content.FileName);
                Response.AppendHeader("Content-Disposition", content.ToString());
                return File(result, mimeType);
            }
        }

        [HttpGet]
        [CsAuthorize("WorkList")]
        public ActionResult PrintWorkReport(DateTime date, params int[] pd)
        {
            // The model is built for the session user. The person duties to print arrive as
            // repeated pd query values.
            VykazPraceModel model = new VykazPraceModel(Session.UserID(), SettingsSingleton.Instance.LabelTeam);

            var content = new ContentDisposition()
            {
                FileName = "VykazTisk.pdf",
                Inline = true
            };

            string mimeType = MimeMapping.GetMimeMapping(content.FileName);
            Response.AppendHeader("Content-Disposition", content.ToString());

            using (MemoryStream ms = new MemoryStream())
            {
                // MassPrint writes the document into the stream. ToArray copies the bytes out
                // before the using block disposes the stream.
                model.MassPrint(ms, pd, date);
                return File(ms.ToArray(), mimeType);
            }
        }

        [HttpGet]
        [CsAuthorize("Dashboard")]
        public ActionResult MyWorkReport(DateTime date, int persondutyid)
        {
            var userId = Session.UserID();
            // Serves only the signed-in user's own report; with no user id in the session, the
            // response is empty.
            if (!userId.HasValue)
            {
                return Content("");
            }

            VykazPraceModel model = new VykazPraceModel(userId, SettingsSingleton.Instance.LabelTeam);
            var bytes = model.ZobrazReport(date, persondutyid, true).Item1;
            if (bytes == null)
            {
                return Content("");
            }

            var content = new ContentDisposition()
            {
                FileName = $"Vykaz_{date.ToString("MMM")}.pdf",
                Inline = true
            };

            string mimeType = MimeMapping.GetMimeMapping(content.FileName);
            Response.AppendHeader("Content-Disposition", content.ToString());
            return File(bytes, mimeType);
        }

        

        [HttpGet]
        [CsAuthorize("WorkList")]
        public ActionResult PdfWorkReport(DateTime date, params int[] pd)
        {
            VykazPraceModel model = new VykazPraceModel(Session.UserID(), SettingsSingleton.Instance.LabelTeam);

            var content = new ContentDisposition()
            {
                FileName = "Vykazy.zip",
                Inline = true
            };

            string mimeType = MimeMapping.GetMimeMapping(content.FileName);
            Response.AppendHeader("Content-Disposition", content.ToString());

            using (CsbehereDbContext db = new CsbehereDbContext())
            using (MemoryStream ms = new MemoryStream())
            {
                // MassPDF needs the open context and writes the archive into ms, whose bytes are
                // copied out while both resources are still open.
                model.MassPDF(db,ms, pd, date);
                return File(ms.ToArray(), mimeType);
            }
        }

        [HttpGet]
        [CsAuthorize("WorkList")]
        public ActionResult EmailWorkReport(DateTime date, params int[] pd)
        {
            VykazPraceModel model = new VykazPraceModel(Session.UserID(), SettingsSingleton.Instance.LabelTeam);
            // DisplayDate is set on the model because SendMassEmail takes no date argument, unlike
            // MassPrint and MassPDF.
            model.DisplayDate = date;

            using (CsbehereDbContext db = new CsbehereDbContext())
            {
                // Ids in pd with no matching row are simply absent. ToList loads the duties before
                // the context is disposed.
                var personDuties = db.personduties.Where(x => pd.Contains(x.persondutyid)).ToList();
                model.SendMassEmail(db, personDuties);
            }

            // OK is returned whenever SendMassEmail finishes without throwing.
            return new HttpStatusCodeResult(System.Net.HttpStatusCode.OK);
        }

        [HttpGet]
        [CsAuthorize("WorkList")]
        public ActionResult UnauthorizedPresence(DateTime date, string back, params int[] pid)
        {
            // The view's model is the tuple (date, pid, back), with back handed through untouched.
            return View((date, pid, back));
        }

        [CsAuthorize("WorkList")]
        public ActionResult UnauthorizedPresenceTable(DateTime date, int[] wtcs, int[] vacations, params int[] pid)
        {
            var userId = Session.UserID();
            using (CsbehereDbContext db = new CsbehereDbContext())
            {
                // Each array is optional. A supplied array is authorized in the session user's
                // name before the table is rebuilt, work-time changes before vacations, so the
                // returned table already reflects these authorizations.
                if(wtcs != null)
                {
                    UnauthorizedPresenceModel.authorizeWtc(db, wtcs, userId);
                }
                if(vacations != null)
                {
                    UnauthorizedPresenceModel.authorizeVacations(db, vacations, userId);
                }
            }

            // The table covers date up to one month later. For example, a month-start date spans
            // to the first day of the next month.
            var model = new UnauthorizedPresenceModel(date, date.AddMonths(1), pid);
            return PartialView("UnauthorizedPresenceTable", model);
        }

        [HttpPost]
        [CsAuthorize("WorkList")]
        public ActionResult UnauthorizedPresenceTryAuthorize(int[] wtcs, int[] vacations)
        {
            string msg = null;
            using (CsbehereDbContext db = new CsbehereDbContext())
            {
                // Only builds a confirmation message; nothing is authorized here. The lists are
                // unexecuted queries over the open context and are consumed by the helpers before
                // it is disposed.
                if (wtcs != null && vacations != null)
                {
                    var wtcsList = db.worktimechanges.Where(x => wtcs.Contains(x.worktimechangeid));
                    var vacationsList = db.vacations.Where(x => vacations.Contains(x.vacationid));
                    msg = MilaLio.Modules.UnauthorizedPresenceBase.authorizeAllMsg(wtcsList, vacationsList);
                }
                else if(wtcs != null)
                {
                    var wtcsList = db.worktimechanges.Where(x => wtcs.Contains(x.worktimechangeid));
                    msg = MilaLio.Modules.UnauthorizedPresenceBase.authorizeWtcMsg(wtcsList);
                }
                else if (vacations != null)
                {
                    var vacationsList = db.vacations.Where(x => vacations.Contains(x.vacationid));
                    msg = MilaLio.Modules.UnauthorizedPresenceBase.authorizeVacationsMsg(vacationsList);
                }
            }

            // A message becomes a question MessageBox tied to "authorize". With neither array
            // posted, msg stays null and the client gets status 500 with an error string.
            if(msg != null)
            {
                return PartialView("MessageBox", MessageBox.Question(msg, "authorize"));
            }
            Response.StatusCode = 500;
            return JsonResponse.StringResponse($"Neplatné parametry");
        }
    }
}
