using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("NorvaVia.Tests")]
[assembly: InternalsVisibleTo("Files.Tests")]
