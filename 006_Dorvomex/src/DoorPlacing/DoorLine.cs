using ClipperLib;
using Geometry;
using Dorvomex.Furnishing.DoorPlacing;

namespace Dorvomex.DoorPlacing;

/// <summary>
/// A stretch of a room's wall on which its door may sit: the line holds the possible door
/// centres, towards the room it connects to; Candidates holds the scored door positions on it.
/// </summary>
public class DoorLine
{
    public PFLine Line { get; set; }
    public string ConnectingRoomFunction { get; set; }
    public int IndexConnectingRoom { get; set; }
    internal List<DoorCandidate> Candidates { get; set; } = new();

    public DoorLine(PFLine line, string connectingRoomFunction, int indexConnectingRoom)
    {
        Line = line;
        ConnectingRoomFunction = connectingRoomFunction;
        IndexConnectingRoom = indexConnectingRoom;
    }

    public void Rotate(IntPoint anchor, double angle)
    {
        Line.Rotate(anchor, angle);
    }

    public void Translate(IntPoint vector)
    {
        Line.Translate(vector);
    }
}
