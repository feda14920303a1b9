/*
 * Lists all roles alphabetically, each with two Czech summary strings built from its loaded
 * relations. One string says who the role applies to. The other says what access it grants.
 * GetAllRoles loads every role together with all the collections the converters count, then passes
 * the roles and both summary lists, in matching order, to the view.
 */
using CSBeHereEFModel;
using CSBeHereWEB.Extensions.CsAuthentication;
using CSBeHereWEB.Models;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Globalization;

namespace CSBeHereWEB.Controllers
{
    [CsAuthorize("Roles")]
    public class RoleController : Controller
    {
        public ActionResult GetAllRoles()
        {

            using (var dbContext = new CsbehereDbContext())
            {
                // The Includes load every relation the two converters read, so the counting
                // happens on data already fetched in this query.
                List<role> rls = dbContext.roles.Include(r => r.persons).Include(r => r.teams).Include(r => r.activities).Include(r => r.roleareas)
                    .Include(r => r.roleroles).Include(r => r.rolemoduleaccesses).Include(r => r.roledevices).Include(r => r.rolenoarea).Include(r => r.rolecontrollers)
                    .OrderBy(r => r.name).ToList();
                var accessInfo = new List<object>();
                var memberShipInfo = new List<object>();
                foreach (var role in rls)
                {
                    accessInfo.Add(RoleToAccessInfoConverter(role));
                    memberShipInfo.Add(ConvertMemberShipCount(role));
                }
                var visitsModel = new RolesModel()
                {
                    roles = rls,
                    AccessInfo = accessInfo,
                    MemberShipInfo = memberShipInfo
                };

                return View(visitsModel);
            }
        }

        /// <summary>
        /// The argument must be a role, or the cast throws. Example: everybody true with 3 persons
        /// gives "každý, lidé (3)". A role with neither gives an empty string.
        /// </summary>
        public object ConvertMemberShipCount(object value)
        {
            var cultureInfo = new CultureInfo("cs-CZ", false);
            var role = (role)value;
            List<string> infoSegments = new List<string>();
            if (role.everybody)
            {
                infoSegments.Add("každý");
            }
            if (role.persons.Any())
            {
                infoSegments.Add(string.Format("lidé ({0})", role.persons.Count));
            }

            return string.Join(", ", infoSegments);
        }

        /// <summary>
        /// Segments always appear in this fixed order, and empty relations add nothing.
        /// </summary>
        public object RoleToAccessInfoConverter(object value)
        {
            var cultureInfo = new CultureInfo("cs-CZ", false);
            var role = (role)value;
            List<string> notEmptyInfoSegments = new List<string>();
            if (role.activities.Any())
            {
                notEmptyInfoSegments.Add(string.Format("aktivity ({0})", role.activities.Count));
            }
            // Areas only count under Level2. A no-area rule whose access type is anything other
            // than NoAccess adds "+ mimo". For example, 2 areas plus such a rule gives "oblasti (2
            // + mimo)". With NoAccess and no areas, no segment is added.
            if (role.accesscontroltype == AccessControlLevel.Level2)
            {
                if (role.rolenoarea != null && role.rolenoarea.accesstype != NoAreaAccessType.NoAccess)
                    notEmptyInfoSegments.Add(string.Format("oblasti ({0} + mimo)", role.roleareas.Count));
                else if (role.roleareas.Any())
                    notEmptyInfoSegments.Add(string.Format("oblasti ({0})", role.roleareas.Count));
            }
            // Devices are listed only for Level3 roles, so a Level2 role with devices shows none.
            if (role.accesscontroltype == AccessControlLevel.Level3)
            {
                if (role.roledevices.Any())
                    notEmptyInfoSegments.Add(string.Format("zařízení ({0})", role.roledevices.Count));
            }
            if (role.rolemoduleaccesses.Any())
            {
                notEmptyInfoSegments.Add(string.Format("moduly ({0})", role.rolemoduleaccesses.Count));
            }
            if (role.roleroles.Any())
            {
                notEmptyInfoSegments.Add(string.Format("provázané role ({0})", role.roleroles.Count));
            }
            if (role.rolecontrollers.Any())
            {
                notEmptyInfoSegments.Add(string.Format("vzdálené otevírání dveří ({0})", role.rolecontrollers.Count));
            }
            if (role.terminaladministration)
            {
                notEmptyInfoSegments.Add("správa terminálů");
            }
            // Enabled channels are grouped under one segment. Desktop and www, for example, give
            // "SW přístup: nástěnka, web".
            if (role.swaccess_desktop || role.swaccess_mobile || role.swaccess_www)
            {
                List<string> whereAccessInfo = new List<string>();
                if (role.swaccess_desktop) whereAccessInfo.Add("nástěnka");
                if (role.swaccess_mobile) whereAccessInfo.Add("mobilní aplikace");
                if (role.swaccess_www) whereAccessInfo.Add("web");
                notEmptyInfoSegments.Add("SW přístup: " + string.Join(", ", whereAccessInfo));
            }


            return string.Join(", ", notEmptyInfoSegments);
        }
    }
}
