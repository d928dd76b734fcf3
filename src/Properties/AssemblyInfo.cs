using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("ST10Programmer")]
[assembly: AssemblyDescription("In-system flash programmer for ST10-based boards")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.1")]
