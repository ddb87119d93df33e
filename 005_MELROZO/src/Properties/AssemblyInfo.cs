using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]
// The product's version: its version tag is 2021.1 (see ValneZa.Product.Base).
[assembly: AssemblyVersion("2021.1.0.0")]
