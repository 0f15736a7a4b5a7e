using System.Runtime.CompilerServices;

// The host example and the tests do the part of the plug-in's fit step (no component calls Fit yet)
// to get a GHPlan, which is internal.
[assembly: InternalsVisibleTo("GrasshopperHost")]
[assembly: InternalsVisibleTo("Grasshopper.Tests")]
