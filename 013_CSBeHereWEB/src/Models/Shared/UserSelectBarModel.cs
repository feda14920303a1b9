/*
 * Holds the selection state of a bar for a month, a person group, a team, a person and that
 * person's duty, and turns it into dropdown options. Get restores the values from session keys,
 * and Set applies posted values. The id setters query the database: an unknown team or group id
 * yields null, meaning no restriction. The person and duty setters reject ids that do not fit the
 * current group, team or person, and fall back to the first allowed entry. The order is therefore
 * group, then team, then person, then duty.
 */
using Lantavex.Base;
using CSBeHereEFModel;
using MilaLio.SpecificControls;
using CSBeHereWEB.Extensions.CsAuthentication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CSBeHereWEB.Models.Shared
{
    public class UserSelectBarModel : UserSelectBarBase
    {
        public DateTime Date { get; private set; }

        /// <summary>
        /// Both overrides only store into the base-class backing fields, with no lookup or
        /// validation.
        /// </summary>
        public override team SelectedTeam {
            get
            {
                return _selectedTeam;
            }
            set
            {
                _selectedTeam = value;
            }
        }
        public override persongroup SelectedPersonGroup {
            get
            {
                return _selectedPersonGroup;
            }
            set
            {
                _selectedPersonGroup = value;
            }
        }
        private int? _selectedPersonId;

        public int? SelectedPersonId {
            get => _selectedPersonId;
            set
            {
                using (var dbc = new CSBeHereEFModel.CsbehereDbContext())
                {
                    // The person is accepted only if it exists and matches the selected team and
                    // group, where null means no restriction. For example, if team 5 is selected
                    // and person 12 belongs to team 8, the first entry of Persons is taken, or
                    // null if Persons is empty.
                    if (dbc.persons.Any(x => x.personid == value && (SelectedTeamId == null || x.teamid == SelectedTeamId)
                    && (SelectedPersonGroupId == null || x.persongroupid == SelectedPersonGroupId)))
                    {
                        _selectedPersonId = value;
                    }
                    else
                    {
                        _selectedPersonId = Persons.FirstOrDefault()?.personid;
                    }
                }
            }
        }

        private int? _selectedPrsondutyId;

        public int? SelectedPrsondutyId
        {
            get => _selectedPrsondutyId;
            set
            {
                using (var dbc = new CSBeHereEFModel.CsbehereDbContext())
                {
                    // The duty is accepted only if it belongs to SelectedPersonId. Otherwise the
                    // person's first duty by name is taken, or null if there is none.
                    if (dbc.personduties.Any(x => x.personid == SelectedPersonId && x.persondutyid == value))
                    {
                        _selectedPrsondutyId = value;
                    }
                    else
                    {
                        _selectedPrsondutyId = DutiesOptionsList.FirstOrDefault()?.persondutyid;
                    }
                }
            }
        }
        private HttpSessionStateBase session;

        public int? SelectedTeamId
        {
            get => _selectedTeam?.teamid;
            set
            {
                using (var dbc = new CsbehereDbContext())
                {
                    // An id that is null or not found leaves the team null.
                    _selectedTeam = dbc.teams.FirstOrDefault(x => x.teamid == value);
                }
            }
        }

        public int? SelectedPersonGroupId
        {
            get => _selectedPersonGroup?.persongroupid;
            set
            {
                using (var dbc = new CsbehereDbContext())
                {
                    _selectedPersonGroup = dbc.persongroups.FirstOrDefault(x => x.persongroupid == value);
                }
            }
        }

        public UserSelectBarModel(HttpSessionStateBase session) : base(session.UserID())
        {
            this.session = session;
        }

        /// <summary>
        /// Entries without a group get value "0". When no group is selected, that entry is the one
        /// marked Selected, because null equals null for int?.
        /// </summary>
        public List<SelectListItem> PersonGroupsOptions => PersonGroups.Select(x => new SelectListItem()
        {
            Text = x.pgname,
            Value = (x.persongroup?.persongroupid ?? 0).ToString(),
            Selected = x.persongroup?.persongroupid == SelectedPersonGroupId,
        }).ToList();

        public List<SelectListItem> TeamsOptions => Teams.Select(x => new SelectListItem()
        {
            Text = x.teamname,
            Value = (x.team?.teamid ?? 0).ToString(),
            Selected = x.team?.teamid == SelectedTeamId,
        }).ToList();

        public List<SelectListItem> PersonsOptions => Persons.Select(x => new SelectListItem()
        {
            Text = x.firstname + " " + x.lastname,
            Value = x.personid.ToString(),
            Selected = x.personid == SelectedPersonId,
        }).ToList();

        public List<SelectListItem> DutiesOptions => DutiesOptionsList.Select(x => new SelectListItem()
        {
            Value = x.persondutyid.ToString(),
            Text = x.name,
            Selected = x.persondutyid == SelectedPrsondutyId,
        }).ToList();

        /// <summary>
        /// Queried afresh on every access, so each use of DutiesOptions and each duty validation
        /// hits the database.
        /// </summary>
        private List<personduty> DutiesOptionsList { get {
                using (var dbc = new CSBeHereEFModel.CsbehereDbContext())
                {
                   return dbc.personduties.Where(x => x.personid == SelectedPersonId).OrderBy(x => x.name).ToList();
                }
        } }

        public void Get()
        {
            Date = session.TryGetDate("USBDA", null, DateTimeExtensions.StartOfMonth(DateTime.Now));
            SelectedPersonGroupId = session.TryGetInt("USBG");
            SelectedTeamId = session.TryGetInt("USBT");
            // The person defaults to the logged-in user, and the setter may still replace that id
            // with the first allowed person.
            SelectedPersonId = session.TryGetInt("USBP", null, LoggedPersonId);
            // The fallback duty is computed after SelectedPersonId is set, so it is the first duty
            // of the person that was just chosen.
            SelectedPrsondutyId = session.TryGetInt("USBDU", null, DutiesOptionsList.FirstOrDefault()?.persondutyid);


        }
        public void Set(DateTime? date, int? group, int? team, int? person, int? personduty)
        {
            // Date, group and team go straight through the session helpers. Person and duty are
            // validated by their setters first and then passed with write: true, so any
            // replacement id is what reaches the session.
            Date = session.TryGetDate("USBDA", date, DateTimeExtensions.StartOfMonth(DateTime.Now));
            SelectedPersonGroupId = session.TryGetInt("USBG", group);
            SelectedTeamId = session.TryGetInt("USBT", team);
            SelectedPersonId = person;
            session.TryGetInt("USBP", SelectedPersonId, write: true);
            SelectedPrsondutyId = personduty;
            session.TryGetInt("USBDU", SelectedPrsondutyId, write: true);
        }

    }

}
