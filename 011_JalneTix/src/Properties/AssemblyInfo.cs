using System.Runtime.CompilerServices;

// The tests run the steps behind the licence check, which are internal.
[assembly: InternalsVisibleTo("Revit.Tests")]
