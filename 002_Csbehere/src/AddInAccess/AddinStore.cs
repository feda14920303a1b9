/*
 * Loads the add-ins the server lists from per-add-in folders under the application's Addins
 * directory, and records how each one went. LoadAddins fetches the name list, hooks
 * ResolveAssembly into the app domain, then calls LoadAddin for each name in order. Each LoadAddin
 * call adds that add-in's folder to the shared probing list, so its dependencies are looked for
 * there and in the folders of add-ins tried before it. Every name ends up in the shared list as an
 * AddinInfo, with an error text if it failed, and Addins exposes that list to the UI.
 */
using Lantavex.UI.Desktop;
using Csbehere.AddInInterfaces;
using Csbehere.Modules;
using MilaLio.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

#nullable enable

namespace Csbehere.AddInAccess
{
    /// <summary>
    /// Result of loading one add-in. The one-argument constructor marks success, and the
    /// two-argument one records why loading failed.
    /// </summary>
    public class AddinInfo
    {
        public string Name { get; }
        public string? LoadingError { get; }
        /// <summary>
        /// Derived rather than stored: an add-in counts as loaded exactly when no error text was
        /// given.
        /// </summary>
        public bool Loaded { get => LoadingError == null; }

        public AddinInfo(string aName)
        {
            Name = aName;
            LoadingError = null;
        }

        public AddinInfo(string aName, string aLoadingError)
        {
            Name = aName;
            LoadingError = aLoadingError;
        }
    }

    internal static class AddinStore
    {
        private static readonly List<string> probingAssemblyPaths = new List<string>();
        /// <summary>
        /// Negative cache of (name, culture) pairs that no probe folder could satisfy, so repeated
        /// requests for them return null without touching the disk. It is cleared whenever
        /// LoadAddin adds a new folder.
        /// </summary>
        private static readonly HashSet<(string, CultureInfo)> unknownAssemblies = new HashSet<(string, CultureInfo)>();
        private static readonly List<AddinInfo> loadedAddins = new List<AddinInfo>();

        public static bool IsLoaded { get; private set; }

        /// <summary>
        /// Exposes the same list instance as loadedAddins, so readers also see entries added after
        /// they took the reference.
        /// </summary>
        public static IEnumerable<AddinInfo> Addins { get; } = loadedAddins;

        /// <summary>
        /// Resolve order: for a request with a culture, each probe folder in list order is tried
        /// first in its full culture subfolder and then in its two-letter language subfolder, e.g.
        /// cs-CZ\Name.dll before cs\Name.dll. After that, Name.dll is tried directly in each
        /// folder. The first file that exists is loaded; if none exists, the pair is cached as
        /// unknown.
        /// </summary>
        private static Assembly? ResolveAssembly(object sender, ResolveEventArgs a)
        {
            var an = new AssemblyName(a.Name);
            if (unknownAssemblies.Contains((an.Name, an.CultureInfo)))
                return null;
            if (an.CultureInfo != null)
            {
                foreach (var probePath in probingAssemblyPaths)
                {
                    foreach (var lang in new[] { an.CultureInfo.Name, an.CultureInfo.TwoLetterISOLanguageName })
                    {
                        var filename = Path.Combine(probePath, lang, an.Name + ".dll");
                        if (File.Exists(filename))
                            return Assembly.LoadFrom(filename);
                    }
                }
            }
            foreach (var probePath in probingAssemblyPaths)
            {
                var filename = Path.Combine(probePath, an.Name + ".dll");
                if (File.Exists(filename))
                    return Assembly.LoadFrom(filename);
            }
            unknownAssemblies.Add((an.Name, an.CultureInfo));
            return null;
        }

        /// <summary>
        /// Načte addin a zaregistruje jeho moduly
        /// </summary>
        /// <param name="addinName">jméno addinu</param>
        /// <returns>null pokud vše OK, jinak chybové hlášení</returns>
        private static string? LoadAddin(string addinName)
        {
            // The folder is added to the probing list before any check, so it stays there even
            // when this add-in fails. Clearing the cache lets names that failed earlier be
            // searched again in the new folder.
            var addinfolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Addins", addinName);
            probingAssemblyPaths.Add(addinfolder);
            unknownAssemblies.Clear();
            try
            {
                var addinassemblyname = Path.Combine(addinfolder, addinName + ".dll");
                if (!File.Exists(addinassemblyname))
                {
                    return $"Soubor {addinassemblyname} nenalezen.";
                }
                var addinassembly = Assembly.LoadFile(addinassemblyname);

                // The assembly must carry AddinMetadataAttribute with a name equal to the folder
                // and file name; otherwise none of its code is run.
                var metadata = (AddinMetadataAttribute?)addinassembly.GetCustomAttribute(typeof(AddinMetadataAttribute));
                if (metadata == null || metadata.AddinName != addinName)
                {
                    return $"Metadata {addinassemblyname} neodpovídají addinu CsBeHere.";
                }

                // Set by any of the three kinds of contribution below. An assembly that offers
                // none of them is reported as an error.
                bool initialized = false;

                // GetTypes includes non-public types, and the attribute may be inherited from a
                // base class.
                var startupcodes = addinassembly.GetTypes().Where(t => t.GetCustomAttribute<AddinStartupCodeAttribute>(true) != null);
                foreach (var sc in startupcodes)
                {
                    RuntimeHelpers.RunClassConstructor(sc.TypeHandle); //Simply calling the static constructor does not work: it does not propagate the error
                    initialized = true;
                }

                // All owners are constructed before any module is registered, so a constructor
                // that throws stops every module of this add-in from registering. Startup code
                // that already ran is not undone.
                var moduleowners = addinassembly.GetExportedTypes()
                    .Where(t => typeof(IModuleOwner).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                    .Select(mo => (IModuleOwner)Activator.CreateInstance(mo)!)
                    .ToArray();
                foreach (var mo in moduleowners)
                {
                    foreach (var module in mo.Modules)
                    {
                        // Single throws unless the module carries exactly one ModuleInfoAttribute;
                        // the catch below turns that exception into this add-in's error text.
                        Modules.Modules.AddModule(module, module.GetCustomAttributes<ModuleInfoAttribute>().Single());
                        initialized = true;
                    }
                }

                var pluginresources = addinassembly.GetExportedTypes()
                    .Where(t => typeof(IPluginResource).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                    .Select(pr => (IPluginResource)Activator.CreateInstance(pr)!)
                    .ToArray();
                foreach (var pr in pluginresources)
                {
                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(pr.Resources);
                    initialized = true;
                }

                if (!initialized)
                    return $"{addinassemblyname} neposkytl žádné z rozhraní addinů CsBeHere.";

                return null;
            }
            catch (Exception e)
            {
                ExceptionLogging.LogHandledException(e, true);
                return $"Neočekávaná chyba při načítání addinu {addinName}:\n{e.Message}";
            }
        }

        /// <summary>
        /// Načte seznam addinů ze serveru, načte je ze složky addins a zapojí do prostředí
        /// </summary>
        /// <returns>seznam chybových hlášení, pokud vše v pořádku, je prázdné</returns>
        public static IEnumerable<string> LoadAddins()
        {
            // Loading runs once; a second call after a completed load throws.
            if (IsLoaded)
                throw new InvalidOperationException("addins already loaded!");
            IEnumerable<string> addins;
            try
            {
                addins = CSBeHereSrvAccess.CSBehereSrvConnection.Instance.GetAddins();
            }
            catch (Exception e)
            {
                // A server failure returns before anything is recorded, so Addins stays empty.
                return new[] { $"Nelze načíst seznam addinů ze serveru: {e.Message}" };
            }

            if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Addins")))
            {
                // Without the Addins folder, every listed add-in is recorded as failed, but only
                // one message is returned.
                foreach (var a in addins)
                    loadedAddins.Add(new AddinInfo(a, "Složka \"Addins\" nenalezena."));
                return new[] { $"Složka \"Addins\" nenalezena." };
            }

            // The resolver is hooked only once the folder is known to exist, and it stays hooked
            // after loading.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

            var result = new List<string>();

            // Each add-in is recorded in server order. Only failures go into the returned list, so
            // an empty result means all of them loaded.
            foreach (var a in addins)
            {
                var loadingmessage = LoadAddin(a);

                if (loadingmessage == null)
                    loadedAddins.Add(new AddinInfo(a));
                else
                {
                    loadedAddins.Add(new AddinInfo(a, loadingmessage));
                    result.Add(loadingmessage);
                }
            }
            IsLoaded = true;
            return result;
        }
    }
}
