using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RenleVan.Tests")]
