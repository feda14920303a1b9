/*
 * Saves two people who share roles carrying module access rows, then asks Registry.AccessLevelsFor
 * for their levels. It does this after the context is disposed, so the registry reads the database
 * through its own access. The results show levels gathered from every role a person holds, in
 * ascending order, with rows of level 0 giving no level at all.
 */
using System;
using System.Linq;
using CSBeHereEFModel;
using Xunit;
using Registry = Csbehere.Modules.Modules;

namespace CSBeHere.Tests.Desktop
{
    /// <summary>
    /// The desktop's module registry: which access levels of a module the logged person's roles give him, as the main
    /// window asks before it opens a module and hands the levels to its view model (no WPF type is loaded).
    /// </summary>
    [Collection("Database")]
    public class ModuleRegistryTests
    {
        /// <summary>
        /// Adds 8 hex digits of a new GUID, so module and role names stay unique.
        /// </summary>
        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void ModuleLevelsComeFromAllThePersonsRolesAndLevelZeroGivesNone()
        {
            // Unique module names, so access rows from other runs cannot add levels.
            string module = U("Persons"), other = U("Roles");
            int personid, stranger;
            using (var ctx = new CsbehereDbContext())
            {
                var team = new team { name = U("Tým"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") } };
                var readOnly = new role { name = U("Čtenář"), accesscontroltype = AccessControlLevel.Level2 };
                readOnly.rolemoduleaccesses.Add(new rolemoduleaccess { modulename = module, accesslevel = 2 });
                // A row with level 0, used by the last check.
                readOnly.rolemoduleaccesses.Add(new rolemoduleaccess { modulename = other, accesslevel = 0 });
                var full = new role { name = U("Správce"), accesscontroltype = AccessControlLevel.Level2 };
                // The second role grants level 1 on the same module, which only the first person
                // holds.
                full.rolemoduleaccesses.Add(new rolemoduleaccess { modulename = module, accesslevel = 1 });
                var p = new person { firstname = "Jana", lastname = U("Dvořáková"), nick = U("jd"), team = team };
                p.roles.Add(readOnly);
                p.roles.Add(full);
                var q = new person { firstname = "Petr", lastname = U("Novák"), nick = U("pn"), team = team };
                q.roles.Add(readOnly);
                ctx.persons.Add(p);
                ctx.persons.Add(q);
                ctx.SaveChanges();
                personid = p.personid;
                stranger = q.personid;
            }

            // The person holds both roles, so he gets level 1 from one and level 2 from the other.
            Assert.Equal(new short[] { 1, 2 }, Registry.AccessLevelsFor(module, personid));
            // The second person holds only the read-only role, so he gets level 2 alone.
            Assert.Equal(new short[] { 2 }, Registry.AccessLevelsFor(module, stranger));
            // The only row for the other module has level 0, so the result is empty rather than
            // containing 0.
            Assert.Empty(Registry.AccessLevelsFor(other, personid));
        }
    }
}
