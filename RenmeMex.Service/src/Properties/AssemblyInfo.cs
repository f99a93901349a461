using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("RenmeMex.Service")]
[assembly: AssemblyProduct("RenmeMex.Service")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Backend.Tests")]
