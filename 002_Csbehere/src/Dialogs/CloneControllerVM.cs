/*
 * Copies one controller's settings onto a target controller. The target's three fault-reporting
 * flags are overwritten. Its role rights are replaced with copies of the source's. Favourites are
 * added only for people who lack one on the target. The constructor loads the target and the
 * candidate sources, and ProcessClone applies Source in a fresh context with one save.
 */
using System.Collections.Generic;
using System.Linq;
using CSBeHereEFModel;
using Lantavex.Base;

namespace Csbehere.Dialogs
{
    /// <summary>
    /// A controller takes over another's settings: the roles' rights to open its door, the people's favourite doors and
    /// the reporting of its faults.
    /// </summary>
    public class CloneControllerVM : VMBase
    {
        readonly int targetcontrollerid;

        public CloneControllerVM(int targetcontrollerid)
        {
            this.targetcontrollerid = targetcontrollerid;
            // The context is disposed after loading, so Target and Controllers are detached
            // snapshots. Controllers excludes the target so it cannot be cloned from itself.
            using var ctx = new CsbehereDbContext();
            Target = ctx.controllers.Find(targetcontrollerid);
            Controllers = ctx.controllers.Where(c => c.controllerid != targetcontrollerid).OrderBy(c => c.name).ToList();
        }

        public controller Target { get; }

        public List<controller> Controllers { get; }

        controller source;
        public controller Source
        {
            get => source;
            set => SetProperty(ref source, value);
        }

        /// <summary>
        /// Source must be set before this call; it is reloaded by id in a new context.
        /// </summary>
        public void ProcessClone()
        {
            using var ctx = new CsbehereDbContext();
            var target = ctx.controllers.Find(targetcontrollerid);
            var from = ctx.controllers.Find(Source.controllerid);
            target.reportmissingsdemail = from.reportmissingsdemail;
            target.reportnotresponding = from.reportnotresponding;
            target.notifyifoffline = from.notifyifoffline;
            // Existing role rights are dropped first, so the target ends with exactly the source's
            // set.
            ctx.rolecontrollers.RemoveRange(target.rolecontrollers.ToList());
            foreach (var rc in from.rolecontrollers.ToList())
                ctx.rolecontrollers.Add(new rolecontroller { roleid = rc.roleid, controllerid = targetcontrollerid, canOpenDoor = rc.canOpenDoor });
            // People who already have the target as a favourite keep their own time, priority and
            // colour.
            var favourites = target.personcontrollerfavourites.Select(pcf => pcf.personid).ToList();
            foreach (var pcf in from.personcontrollerfavourites.Where(pcf => !favourites.Contains(pcf.personid)).ToList())
                ctx.personcontrollerfavourites.Add(new personcontrollerfavourite { personid = pcf.personid, controllerid = targetcontrollerid, openTime = pcf.openTime, priority = pcf.priority, color = pcf.color });
            // All changes are saved together in one SaveChanges.
            ctx.SaveChanges();
        }
    }
}
