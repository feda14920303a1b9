using System;
using System.Collections.Generic;
using System.Linq;
using CSBeHereEFModel;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules
{
    public class ModuleDescr
    {
        public string Caption { get; set; }
        public Dictionary<string, string> ModuleSubItems { get; set; }
        public Type view { get; set; }
        public ModuleInfoAttribute Info { get; set; }
    }

    /// <summary>
    /// The modules of the program and of its add-ins, by module name, and the logged person's access to them: a role
    /// grants a module's access level (1 = the first of the module's level names) in rolemoduleaccesses; 0 grants none.
    /// The superuser (no logged person) has every level. A view that is no module has no access control.
    /// </summary>
    public static class Modules
    {
        public static IDictionary<string, ModuleDescr> Items { get; } = new Dictionary<string, ModuleDescr>();

        public static void AddModule(Type view, ModuleInfoAttribute info)
        {
            Items.Add(info.ModuleName, new ModuleDescr { Caption = view.GetModuleCaption(), ModuleSubItems = info.ModuleSubItems, view = view, Info = info });
        }

        static ModuleDescr FindByView(Type view) => Items.Values.SingleOrDefault(m => m.view == view);

        public static bool ModuleAccessible(Type view) => AccessLevelsFor(view).Any();

        public static IEnumerable<short> AccessLevelsFor(Type view)
        {
            var module = FindByView(view);
            if (module == null)
                return new short[] { 1 };
            if (App.LoggedPersonId == null)
                return Enumerable.Range(1, module.Info.LevelNames.Length).Select(l => (short)l).ToArray();
            return AccessLevelsFor(module.Info.ModuleName, App.LoggedPersonId.Value);
        }

        internal static short[] AccessLevelsFor(string modulename, int personid)
        {
            using var ctx = new CsbehereDbContext();
            return ctx.rolemoduleaccesses.Where(rma => rma.modulename == modulename && rma.accesslevel > 0)
                .Join(ctx.person_allroles.Where(par => par.personid == personid), rma => rma.roleid, par => par.roleid, (rma, par) => rma.accesslevel)
                .Distinct().OrderBy(l => l).ToArray();
        }

        /// <summary>
        /// A module with more than one access level must be shown by a view model that takes the levels
        /// (IModuleWithAccessControl).
        /// </summary>
        public static void EnsureNoSpecialAccessControl(Type view)
        {
            var module = FindByView(view);
            if (module != null && module.Info.LevelNames.Length > 1)
                throw new InvalidOperationException($"Modul {module.Info.ModuleName} má více úrovní přístupu, ale jeho view model je nepřebírá.");
        }

        public static Dictionary<short, string> AccessLevelNamesForView(Type view)
        {
            return FindByView(view).Info.LevelNames.Select((name, i) => (level: (short)(i + 1), name)).ToDictionary(l => l.level, l => l.name);
        }

        public static string AccessLevelName(string modulename, short level)
        {
            return Items.TryGetValue(modulename, out var module) && level >= 1 && level <= module.Info.LevelNames.Length
                ? module.Info.LevelNames[level - 1]
                : level.ToString();
        }
    }
}
