/*
 * Holds settable data shapes for points, rooms, segments, furniture runs and spatial overrides,
 * plus a suggested room program that can be copied onto plan options.
 */
using System.Collections.Generic;
using Dorvomex;
using Dorvomex.PlanFiltering;

namespace TorbeFen.Archicad.Engine;

public sealed class PointDto
{
    /// <summary>
    /// The parameterless constructor leaves X and Y at zero, so a point can be created first and
    /// filled in property by property.
    /// </summary>
    public PointDto()
    {
    }

    public PointDto(double x, double y) => (X, Y) = (x, y);

    public double X { get; set; }
    public double Y { get; set; }
}

public sealed class RoomDto
{
    public string Function { get; set; } = string.Empty;
    public List<PointDto> Boundary { get; set; } = new();
    /// <summary>
    /// The label position starts as a point at the origin rather than null.
    /// </summary>
    public PointDto LabelPosition { get; set; } = new();
}

public sealed class SegmentDto
{
    public PointDto Start { get; set; } = new();
    public PointDto End { get; set; } = new();
}

public sealed class RunFurnitureDto
{
    public string Type { get; set; } = string.Empty;
    public List<PointDto> Boundary { get; set; } = new();
    public double Height { get; set; }
}

public sealed class SpatialOverrideDto
{
    public string RoomFunction { get; set; } = string.Empty;
    /// <summary>
    /// Unlike the other point properties, Location is nullable and has no origin default.
    /// </summary>
    public PointDto? Location { get; set; }
}

public sealed class ProgramSuggestionDto
{
    public int Beds { get; set; }
    public int Baths { get; set; }
    public bool Wc { get; set; }
    public bool Storage { get; set; }
    public bool Kitchen { get; set; }
    public bool WalkInCloset { get; set; }
    public bool FuseBox { get; set; }

    /// <summary>
    /// Overwrites all seven program fields on the options, so false flags clear earlier true
    /// values, and leaves every other option field as it was.
    /// </summary>
    public void ApplyTo(PlanOptionsDto options)
    {
        options.Beds = Beds;
        options.Baths = Baths;
        options.Wc = Wc;
        options.Storage = Storage;
        options.Kitchen = Kitchen;
        options.WalkInCloset = WalkInCloset;
        options.FuseBox = FuseBox;
    }
}
