/*
 * Checks the context's rules against the one shared test database, with each test building its own
 * rows under randomly suffixed names. The rules cover the people a role relation shows and the
 * pass and vacation rights it gives, role-based device and door access, the vacation overlap check
 * on save, a key's handover history, and pass deletion through work time changes. The tests share
 * the "Database" collection, so xUnit runs them one after another on the one fixture. Any row
 * another test left behind stays in the database, so each query is narrowed to the ids made in the
 * test itself.
 */
using System;
using System.Data.Entity;
using System.Linq;
using CSBeHereEFModel;
using MilaLio.Modules;
using Xunit;

namespace CSBeHere.Tests.Database
{
    /// <summary>
    /// The context's rules that the desktop's person, role and pass modules rest on, on data each
    /// test makes.
    /// </summary>
    [Collection("Database")]
    public class ContextRulesTests
    {
        /// <summary>
        /// Appends a space and the first 8 hex digits of a new GUID, so "Tým" becomes "Tým "
        /// followed by 8 random hex digits. Names then differ between tests and between runs on the
        /// same database.
        /// </summary>
        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Each team gets its own new rounding row and no roles, so a person on such a team
        /// inherits nothing from it.
        /// </summary>
        static team NewTeam() => new team { name = U("Tým"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") } };

        /// <summary>
        /// Only adds the person to ctx without saving, so personid stays unset until the caller's
        /// SaveChanges. Without a team the person gets a fresh, roleless one, and any roles passed
        /// in are attached directly to the person.
        /// </summary>
        static person NewPerson(CsbehereDbContext ctx, team team = null, params role[] roles)
        {
            var p = new person { firstname = "Jana", lastname = U("Nová"), nick = U("jn"), team = team ?? NewTeam() };
            foreach (var r in roles)
                p.roles.Add(r);
            ctx.persons.Add(p);
            return p;
        }

        [Fact]
        public void EachRelationTypeShowsThePeopleAndOnlyItsOwnGivesPassOrVacationRights()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var staff = new role { name = U("Zaměstnanci"), accesscontroltype = AccessControlLevel.ReadOnly };
                var staffteam = NewTeam();
                // The team, not the person, holds staff, so teamworker reaches staff only through
                // his team. The ignoreteamroles check at the end of the test relies on this.
                staffteam.roles.Add(staff);
                var worker = NewPerson(ctx, null, staff);
                var teamworker = NewPerson(ctx, staffteam);
                var outsider = NewPerson(ctx);
                // One boss per relation type, each with his own master role related to staff by
                // that one type, so each boss can be checked for exactly what his type grants.
                var bosses = new[] { RelationType.roleroleCommand, RelationType.roleroleWrite, RelationType.roleroleAuthenticationsEditing, RelationType.roleroleVacationEditing }
                    .ToDictionary(rt => rt, rt =>
                    {
                        var master = new role { name = U("Vedoucí"), accesscontroltype = AccessControlLevel.ReadOnly };
                        master.roleroles.Add(new rolerole { relatedrole = staff, relationtype = rt });
                        return NewPerson(ctx, null, master);
                    });
                ctx.SaveChanges();
                // Read after SaveChanges, because the ids exist only once the rows are written.
                var staffids = new[] { worker.personid, teamworker.personid };

                foreach (var b in bosses)
                {
                    var bossid = b.Value.personid;
                    // Every relation type must show both staff members, one by role and one by
                    // team, plus the boss himself, and must not show the outsider.
                    Assert.Equal(staffids.Concat(new[] { bossid }).OrderBy(id => id).ToArray(), ctx.GetVisiblePersons(bossid).Select(p => p.personid).OrderBy(id => id).ToArray());
                    var passes = ctx.GetPersonsWithChangablePassPresence(bossid).Select(vp => vp.relatedpersonid).ToList();
                    var vacations = ctx.GetPersonIdsWithChangableBlockPresence(bossid);
                    // For the matching type, both staff members must be in the list. For the other
                    // three types, at least one must be missing, since Equal compares against
                    // false.
                    Assert.Equal(b.Key == RelationType.roleroleAuthenticationsEditing, staffids.All(passes.Contains));
                    Assert.Equal(b.Key == RelationType.roleroleVacationEditing, staffids.All(vacations.Contains));
                    Assert.Equal(b.Key == RelationType.roleroleAuthenticationsEditing, CsbehereDbContext.CanPersonChangePassPresenceOfOtherPersons_Static(bossid, staffids));
                }
                var clerkid = bosses[RelationType.roleroleAuthenticationsEditing].personid;
                // False because the outsider is outside the clerk's relations: the static check
                // needs rights over every id given, not just some of them.
                Assert.False(CsbehereDbContext.CanPersonChangePassPresenceOfOtherPersons_Static(clerkid, new[] { worker.personid, outsider.personid }));
                // The worker has only the staff role, which relates to no one, so he may not
                // change even his own passes.
                Assert.False(ctx.CanPersonChangePassPresenceOfOtherPerson(worker.personid, worker.personid));
                // A null logged person stands for no restriction and may change anyone's passes.
                Assert.True(ctx.CanPersonChangePassPresenceOfOtherPerson(null, outsider.personid));
                Assert.Equal(new[] { outsider.personid }, ctx.GetVisiblePersons(outsider.personid).Select(p => p.personid).ToArray());
                // With null, the visible list is not narrowed to relations, so it includes the
                // outsider.
                Assert.Contains(outsider.personid, ctx.GetVisiblePersons(null).Select(p => p.personid).ToList());

                // a person who ignores his team's roles drops out of its relations
                teamworker.ignoreteamroles = true;
                // Saved first, so the query runs against the flag as stored in the database.
                ctx.SaveChanges();
                Assert.DoesNotContain(teamworker.personid, ctx.GetVisiblePersons(clerkid).Select(p => p.personid).ToList());
            }
        }

        /// <summary>
        /// What the person's roles give him (PersonVM's devices and doors) and its save, which keeps
        /// overlapping vacations out.
        /// </summary>
        [Fact]
        public void RolesGiveDevicesByAreaOrDeviceAndDoorsAndOverlappingVacationsAreNotSaved()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var hall = new area { name = U("Hala") };
                var store = new area { name = U("Sklad") };
                // Adds the device to the context without saving. A null area gives a device that
                // leads into no area.
                authentdevice Device(area to) => ctx.authentdevices.Add(new authentdevice { name = U("Čtečka"), toarea = to, devicetechid = DeviceTechId.Lantavex });
                var (intohall, intostore, outside, gate) = (Device(hall), Device(store), Device(null), Device(null));
                // Byareas grants the hall on a week schedule, denies the store, and grants devices
                // without an area through rolenoarea.
                var byareas = new role { name = U("Haly"), accesscontroltype = AccessControlLevel.Level2, rolenoarea = new rolenoarea { accesstype = NoAreaAccessType.NoAreaWeekSchedule } };
                byareas.roleareas.Add(new rolearea { area = hall, accesstype = AreaAccessType.AreaWeekSchedule });
                byareas.roleareas.Add(new rolearea { area = store, accesstype = AreaAccessType.AreaNoAccess });
                // Bydevices grants the gate and denies the hall device directly.
                var bydevices = new role { name = U("Brána"), accesscontroltype = AccessControlLevel.Level3 };
                bydevices.roledevices.Add(new roledevice { authentdevice = gate, accesstype = DeviceAccessType.DeviceAdvSchedule });
                bydevices.roledevices.Add(new roledevice { authentdevice = intohall, accesstype = DeviceAccessType.DeviceNoAccess });
                var door = new controller { name = U("Vrata"), serialnr = new byte[] { 9, 9, 9, 1 } };
                var other = new controller { name = U("Okno"), serialnr = new byte[] { 9, 9, 9, 2 } };
                byareas.rolecontrollers.Add(new rolecontroller { controller = door, canOpenDoor = true });
                // Both roles allow door, so its single result must list both roles. Other is tied
                // to a role with canOpenDoor false and should not appear at all.
                bydevices.rolecontrollers.Add(new rolecontroller { controller = door, canOpenDoor = true });
                bydevices.rolecontrollers.Add(new rolecontroller { controller = other, canOpenDoor = false });
                ctx.roles.Add(byareas);
                ctx.roles.Add(bydevices);
                ctx.SaveChanges();

                var roleids = new[] { byareas.roleid, bydevices.roleid };
                var mine = new[] { intohall, intostore, outside, gate };
                // Filtered to this test's four devices, because other tests leave devices in the
                // same database. Each key is a device, and its value lists the roles that grant
                // it.
                var devices = ctx.GetAccessibleDevices(roleids).Where(g => mine.Contains(g.Key)).ToDictionary(g => g.Key, g => g.Select(r => r.roleid).ToArray());
                // Intostore is missing because of AreaNoAccess. Intohall stays despite bydevices'
                // DeviceNoAccess, so one role's device-level denial does not remove another role's
                // area grant.
                Assert.Equal(new[] { intohall, outside, gate }.OrderBy(d => d.authentdeviceid).ToArray(), devices.Keys.OrderBy(d => d.authentdeviceid).ToArray());
                Assert.Equal(new[] { byareas.roleid }, devices[intohall]);
                Assert.Equal(new[] { byareas.roleid }, devices[outside]);
                // The gate is granted by both roles: by byareas' no-area rule and by bydevices'
                // own device entry.
                Assert.Equal(roleids.OrderBy(id => id).ToArray(), devices[gate].OrderBy(id => id).ToArray());
                var doors = ctx.AllowedControllersForRoles(roleids).Where(c => c.controller.controllerid == door.controllerid || c.controller.controllerid == other.controllerid).ToList();
                Assert.Equal(door.controllerid, doors.Single().controller.controllerid);
                Assert.Equal(roleids.OrderBy(id => id).ToArray(), doors.Single().roles.Select(r => r.roleid).OrderBy(id => id).ToArray());

                var work = new activity { name = U("Dovolená"), activitycategory = new activitycategory { name = U("Nepřítomnost") }, presencemode = PresenceMode.Vacation };
                var duty = new personduty { person = NewPerson(ctx), name = "Úvazek", fromdate = new DateTime(2024, 1, 1), weekhours = 40, dayhours = 8, reportingtype = ReportingType.ReportingWithCountInDays };
                ctx.personduties.Add(duty);
                // Adds a vacation in July 2025, from time 0 on fromday to time 1 on today, to the
                // shared duty.
                vacation Vacation(int fromday, int today) => ctx.vacations.Add(new vacation { personduty = duty, activity = work, datefrom = new DateTime(2025, 7, fromday), timefrom = 0, dateto = new DateTime(2025, 7, today), timeto = 1, createdat = DateTime.Now });
                Vacation(1, 5);
                Assert.True(ctx.SaveChangesWithoutValidationAndWithVacationOverlapCheck());
                // Days 5 to 9 share day 5 with days 1 to 5, so the save must refuse.
                var overlapping = Vacation(5, 9);
                Assert.False(ctx.SaveChangesWithoutValidationAndWithVacationOverlapCheck());
                // The refused vacation is neither written nor detached; it stays Added, so it can
                // be corrected and saved in the same context.
                Assert.Equal(System.Data.Entity.EntityState.Added, ctx.Entry(overlapping).State);
                // Starting on day 6 leaves no shared day, so the next save succeeds.
                overlapping.datefrom = new DateTime(2025, 7, 6);
                Assert.True(ctx.SaveChangesWithoutValidationAndWithVacationOverlapCheck());
                // Two rows, not three, shows that the refused save wrote nothing.
                Assert.Equal(2, ctx.vacations.Count(v => v.persondutyid == duty.persondutyid));
            }
        }

        /// <summary>
        /// The handover history the database keeps of a key, which the key and person modules show.
        /// </summary>
        [Fact]
        public void AKeyHandedOverGoesIntoItsHistory()
        {
            // Ids are kept so the second context reads the history from the database, not from
            // objects it already tracks.
            int keyid, firstid, secondid;
            using (var ctx = new CsbehereDbContext())
            {
                var first = NewPerson(ctx);
                var second = NewPerson(ctx);
                var key = new personkey { person = first, personkeycat = new personkeycat { name = U("Čip") } };
                // The key data are 5 random bytes taken from a GUID.
                key.SetData(KeyTechId.descriptor, Guid.NewGuid().ToByteArray().Take(5).ToArray());
                ctx.personkeys.Add(key);
                ctx.SaveChanges();
                // Removing the key from the first person's collection leaves it with no person,
                // and the database records that as a history entry with a null personid.
                first.personkeys.Remove(key);
                ctx.SaveChanges();
                // The rename in the same save shows that only the person change adds a history
                // entry.
                key.person = second;
                key.name = U("Klíč");
                ctx.SaveChanges();
                (keyid, firstid, secondid) = (key.personkeyid, first.personid, second.personid);
            }
            using (var ctx = new CsbehereDbContext())
            {
                var key = ctx.personkeys.Include(k => k.personkeyassignmenthistories).Single(k => k.personkeyid == keyid);
                // Ordered by history id, the three entries are first person, unassigned, then
                // second person.
                Assert.Equal(new int?[] { firstid, null, secondid }, key.personkeyassignmenthistories.OrderBy(h => h.pkahid).Select(h => h.personid).ToArray());
                // AssignedOn is the date of the current owner's entry.
                Assert.Equal(key.personkeyassignmenthistories.Single(h => h.personid == secondid).assignmentdate, key.AssignedOn);
                // Once the key has no person, AssignedOn is null again.
                key.personid = null;
                ctx.SaveChanges();
                Assert.Null(key.AssignedOn);
            }
        }

        /// <summary>
        /// AuthenticationDeleter's deletion: the passes are marked by a work time change, authorized at
        /// once only for one who may change the person's passes; the person can undo a pending one.
        /// </summary>
        [Fact]
        public void DeletedPassStaysMarkedByAWorkTimeChangeThatTheRightsAuthorize()
        {
            // Ids are kept because every step below works in its own context.
            int workerid, clerkid, pendingpass, authorizedpass;
            using (var ctx = new CsbehereDbContext())
            {
                var staff = new role { name = U("Zaměstnanci"), accesscontroltype = AccessControlLevel.ReadOnly };
                var clerks = new role { name = U("Mzdová"), accesscontroltype = AccessControlLevel.ReadOnly };
                // Clerks may edit staff's passes, while the worker's staff role relates to no one.
                clerks.roleroles.Add(new rolerole { relatedrole = staff, relationtype = RelationType.roleroleAuthenticationsEditing });
                var worker = NewPerson(ctx, null, staff);
                var clerk = NewPerson(ctx, null, clerks);
                var day = new DateTime(2025, 3, 3);
                // The worker gets two passes, at hours 6 and 7 of the same day, written to the
                // database on that day.
                var passes = Enumerable.Range(0, 2).Select(i => ctx.authentications.Add(new authentication { person = worker, requesttime = day.AddHours(6 + i), authtype = AuthType.Chip, dbwritetime = day })).ToList();
                ctx.SaveChanges();
                (workerid, clerkid, pendingpass, authorizedpass) = (worker.personid, clerk.personid, passes[0].authenticationid, passes[1].authenticationid);
            }

            // Marks the pass deleted by a new work time change for the pass's person. The change
            // is authorized at once only when the logged person may change that person's passes,
            // and otherwise stays pending with no authorization.
            void Delete(int passid, int loggedid)
            {
                using (var ctx = new CsbehereDbContext())
                {
                    var pass = ctx.authentications.Single(a => a.authenticationid == passid);
                    var wtc = new worktimechange { madeat = DateTime.Now, madeby = loggedid, changetype = WorkTimeChangeType.change, personid = pass.personid };
                    if (ctx.GetPersonsWithChangablePassPresence(loggedid).Any(vp => vp.relatedpersonid == pass.personid))
                        wtc.presauth = new presenceauthorization { authorizedat = DateTime.Now, authorizedby = loggedid };
                    ctx.worktimechanges.Add(wtc);
                    pass.deletedwtc = wtc;
                    ctx.SaveChanges();
                }
            }

            // The order matters: the worker's pending deletion must be his last change for the
            // undo below to reach it.
            Delete(authorizedpass, clerkid);
            Delete(pendingpass, workerid);
            using (var ctx = new CsbehereDbContext())
            {
                // Both passes leave the effective list, the authorized deletion and the pending
                // one alike.
                Assert.Empty(ctx.effauthentications.Where(a => a.personid == workerid));
                Assert.Equal(2, ctx.authentications.Count(a => a.personid == workerid && a.deletedwtc.changetype == WorkTimeChangeType.change));
                Assert.Equal(clerkid, ctx.authentications.Where(a => a.authenticationid == authorizedpass).Select(a => a.deletedwtc.presauth.authorizedby).Single());
                // The worker's own deletion has no authorization, so it is still pending.
                Assert.Null(ctx.authentications.Where(a => a.authenticationid == pendingpass).Select(a => a.deletedwtc.presauthid).Single());

                // the pending deletion is the person's last change: he takes it back, the pass returns
                ctx.deletelastworktimechange(workerid);
                Assert.Equal(new[] { pendingpass }, ctx.effauthentications.Where(a => a.personid == workerid).Select(a => a.authenticationid).ToArray());
                // Now the last change is the clerk's authorized deletion, which cannot be taken
                // back.
                var ex = Assert.ThrowsAny<Exception>(() => ctx.deletelastworktimechange(workerid));
                Assert.True(PresenceAlreadyAuthorizedException.IsExceptionAlreadyAuthorizedException(ex));
            }
        }
    }
}
