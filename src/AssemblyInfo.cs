using System.Resources;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Allgemeine Informationen über eine Assembly werden über die folgenden 
// Attribute gesteuert. Ändern Sie diese Attributwerte um die Informationen zu ändern,
// die einer Assembly zugeordnet sind.

[assembly: AssemblyTitle ("GpsFenriRia(Android)")]
[assembly: AssemblyDescription ("")]
[assembly: AssemblyConfiguration ("")]
[assembly: AssemblyCompany ("Mobile Software Solutions Syvaro GbR")]
[assembly: AssemblyProduct ("")]
[assembly: AssemblyCopyright ("Mobile Software Solutions Syvaro GbR")]
[assembly: AssemblyTrademark ("")]
[assembly: AssemblyCulture ("")]

[assembly: Guid("0696df47-67dd-4e85-8eae-b1166f4045fa")]

[assembly:global::Android.Runtime.ResourceDesignerAttribute("GpsFenriRia.Resource", IsApplication=true)]

[assembly: AssemblyVersion ("1.4.0.0")]
