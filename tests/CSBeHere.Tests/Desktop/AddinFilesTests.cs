using System;
using System.IO;
using System.Linq;
using brironex.Scheduling;
using Mono.Cecil;
using Xunit;

namespace CSBeHere.Tests.Desktop
{
    /// <summary>
    /// The built add-ins as AddinStore and JobActions find them in the desktop's Addins folder, read from the files'
    /// metadata (no add-in or WPF type is loaded).
    /// </summary>
    public class AddinFilesTests
    {
        static ModuleDefinition Addin(string name)
        {
            var testbin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            var root = testbin;
            while (!File.Exists(Path.Combine(root.FullName, "CSBeHere.slnx")))
                root = root.Parent;
            return ModuleDefinition.ReadModule(Path.Combine(root.FullName, "002_Csbehere", "bin", testbin.Parent.Name, "net48", "Addins", name, name + ".dll"));
        }

        static bool Implements(TypeDefinition t, string iface) =>
            t.IsPublic && !t.IsAbstract && t.Interfaces.Any(i => i.InterfaceType.FullName == iface)
            && t.Methods.Any(m => m.IsConstructor && m.IsPublic && !m.IsStatic && !m.HasParameters);

        /// <summary>
        /// The metadata names the add-in's folder, a public module owner (or plug-in resource) can be made, and the
        /// module types each carry one ModuleInfoAttribute and open through a public parameterless constructor.
        /// </summary>
        [Theory]
        [InlineData("BakalariAddin", "BakalariAddin.BakalariSettingsListV")]
        [InlineData("SolAddin", "SolAddin.SOLListV")]
        [InlineData("Skola", "Skola.StravneImport.Stravne5ImportV", "Skola.StravneImport.Stravne5WSSettingsListV", "Skola.StravneImport.StravneImportV")]
        [InlineData("EvvaTra", "EvvaTra.LorreroV")]
        public void AddinStoreFindsTheMetadataModuleOwnerAndModules(string name, params string[] modules)
        {
            var module = Addin(name);
            var metadata = module.Assembly.CustomAttributes.Single(a => a.AttributeType.FullName == "Csbehere.AddInInterfaces.AddinMetadataAttribute");
            Assert.Equal(name, metadata.ConstructorArguments[0].Value);

            Assert.Single(module.Types, t => Implements(t, "Csbehere.AddInInterfaces.IModuleOwner"));
            Assert.Equal(name == "Skola", module.Types.Any(t => Implements(t, "Csbehere.AddInInterfaces.IPluginResource")));

            var found = module.GetTypes()
                .Where(t => t.CustomAttributes.Any(a => (a.AttributeType as TypeDefinition)?.BaseType?.FullName == "Lantavex.UI.Desktop.ModuleInfoAttribute"))
                .ToList();
            Assert.Equal(modules, found.Select(t => t.FullName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.All(found, t =>
            {
                Assert.True(t.IsPublic);
                Assert.Single(t.CustomAttributes, a => (a.AttributeType as TypeDefinition)?.BaseType?.FullName == "Lantavex.UI.Desktop.ModuleInfoAttribute");
                Assert.Contains(t.Methods, m => m.IsConstructor && m.IsPublic && !m.HasParameters);
            });
        }

        /// <summary>
        /// Each job view names a job that the server runs, and its view model keeps the parameters under the names
        /// of the server job's DoJob parameters, which the job reads from the job data.
        /// </summary>
        [Theory]
        [InlineData("BakalariAddin", 2)]
        [InlineData("SolAddin", 2)]
        [InlineData("Skola", 2)]
        public void JobViewsKeepTheParametersUnderTheNamesTheServersJobsRead(string name, int views)
        {
            var module = Addin(name);
            var jobviews = module.GetTypes()
                .Select(t => (view: t, metadata: t.CustomAttributes.SingleOrDefault(a => a.AttributeType.FullName == "MilaLio.Scheduling.JobMetadataAttribute")))
                .Where(v => v.metadata != null)
                .ToList();
            Assert.Equal(views, jobviews.Count);
            var servertypes = typeof(JobFactory).Assembly.GetTypes();
            foreach (var (view, metadata) in jobviews)
            {
                var jobtype = (TypeReference)metadata.Properties.Single(p => p.Name == "JobType").Argument.Value;
                var implementation = servertypes.Single(t => !t.IsAbstract && t.BaseType?.FullName == jobtype.FullName);
                var vm = module.GetType(view.FullName + "M");
                var parameters = vm?.Properties
                    .SelectMany(p => p.CustomAttributes.Where(a => a.AttributeType.FullName == "MilaLio.Scheduling.JobParamAttribute"))
                    .Select(a => (string)a.Properties.Single(p => p.Name == "ParameterName").Argument.Value) ?? Enumerable.Empty<string>();
                Assert.Equal(implementation.GetMethod("DoJob").GetParameters().Select(p => p.Name).OrderBy(n => n), parameters.OrderBy(n => n));
            }
        }
    }
}
