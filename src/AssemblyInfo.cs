using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("MyStuff.Android")]
[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]
[assembly: AssemblyProduct("Flightly")]
[assembly: AssemblyDescription("Easily track and store information from your flights paid with miles or Qantas Points.")]

[assembly: AssemblyTrademark("")]

// Setting ComVisible to false makes the types in this assembly not visible
// to COM components.  If you need to access a type in this assembly from
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]
