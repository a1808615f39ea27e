using System.Reflection;
using System.Diagnostics.CodeAnalysis;

[assembly: AssemblyProduct(@"Jalrerel")]
[assembly: AssemblyTitle(@"Jalrerel")]
[assembly: AssemblyVersion(@"8.1.8728.0")]
[assembly: AssemblyFileVersion(@"2.0.8728.0")]
[assembly: AssemblyCopyright(@"Copyright © 2004-2007 Cylerio Software")]
