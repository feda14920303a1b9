using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("CSBeHere.Tests")]
