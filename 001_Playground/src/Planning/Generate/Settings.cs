using ML.NeuralNetwork;
using System.Collections.Concurrent;
using Utils;
using Dorvomex.DrawingMachines;
using Dorvomex.PlanLibrary;
using Dorvomex.Settings;

namespace Planning.Generate;

public static class Settings
{
    // This is the metric limit of the canvas, whether pixel (width_height_inside) or part of a location's measurement.
    public const int maxDimension = 19000000;
    // This is how many pixels the width and height of the canvas are on their own, not counting pixels inside
    public const int dim = 40;
    // Multiply the nth pixel by this size to get it's able-to-be-measured width
    public const int gridSize = 500 * 1000;

    /// <summary>
    /// Mutable static value, shared by every caller in the process.
    /// </summary>
    public static int maxTries = 8;
}
