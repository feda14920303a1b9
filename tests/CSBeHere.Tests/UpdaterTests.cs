using System;
using System.IO;
using Xunit;

namespace CSBeHere.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void UpdatesEveryPartNamedOnTheCommandLine()
        {
            var root = Path.Combine(Path.GetTempPath(), "csbehereupd-" + Guid.NewGuid());
            var archive = Path.Combine(root, "archive");
            var install = Path.Combine(root, "install");
            Directory.CreateDirectory(Path.Combine(archive, "srv", "bin"));
            Directory.CreateDirectory(Path.Combine(archive, "client"));
            File.WriteAllText(Path.Combine(archive, "srv", "bin", "csbeheresrv.exe"), "srv");
            File.WriteAllText(Path.Combine(archive, "client", "Csbehere.exe"), "client");
            Directory.CreateDirectory(Path.Combine(install, "srv"));
            File.WriteAllText(Path.Combine(install, "srv", "old.txt"), "old");
            var cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = archive;
            try
            {
                Assert.Equal(0, csbehereupd.Program.Main(new[] { "service", Path.Combine(install, "srv"), "client", Path.Combine(install, "client") }));
                Assert.Equal("srv", File.ReadAllText(Path.Combine(install, "srv", "bin", "csbeheresrv.exe")));
                Assert.Equal("client", File.ReadAllText(Path.Combine(install, "client", "Csbehere.exe")));
                Assert.True(File.Exists(Path.Combine(install, "srv", "old.txt")));

                var ex = Assert.Throws<InvalidOperationException>(() => csbehereupd.BinariesUpdater.UpdateWebApp(Path.Combine(install, "web"), new StringWriter()));
                Assert.Equal("Web binaries not found", ex.Message);
                Assert.Equal(1, csbehereupd.Program.Main(new[] { "web", Path.Combine(install, "web") }));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(root, true);
            }
        }
    }
}
