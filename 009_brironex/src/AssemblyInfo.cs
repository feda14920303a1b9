using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("CSBeHere.Tests")]
[assembly: InternalsVisibleTo("Installer")]
[assembly: InternalsVisibleTo("LicensingServer")]
