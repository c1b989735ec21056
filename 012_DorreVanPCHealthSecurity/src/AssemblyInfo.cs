using System.Reflection;
using System.Runtime.CompilerServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.

[assembly: AssemblyTitle("PCHealthSecurityPillar")]
[assembly: AssemblyProduct("PCHealthSecurityPillar")]
[assembly: AssemblyVersion("3.4.*")]
[assembly: AssemblyFileVersion("3.4.*")]

//CommonDrive resource
[assembly: System.Resources.NeutralResourcesLanguage("en-US")]
