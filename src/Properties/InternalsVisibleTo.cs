[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MyStuff.Tests")]
