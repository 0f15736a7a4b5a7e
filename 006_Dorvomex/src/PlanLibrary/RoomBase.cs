/*
 * Pairs a room outline with its function label, which the facade checks read. The protected
 * constructor lets subclasses fill the properties later.
 */
using Geometry;
using Newtonsoft.Json;
using ClipperLib;
using Dorvomex.Drawing;
using Dorvomex.Furnishing.Entities.Block;
using Dorvomex.Library;

namespace Dorvomex.PlanLibrary;

/// <summary>
/// LibraryRoom with only minimal functionality
/// </summary>
public class RoomBase
{
    public PFPolygon Boundary { get; set; }
    public string RoomFunction { get; set; }

    public RoomBase(PFPolygon polygon, string roomFunction)
    {
        Boundary = polygon;
        RoomFunction = roomFunction;
    }

    protected RoomBase()
    { }
}
