using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("NorvaVia.Tests")]
