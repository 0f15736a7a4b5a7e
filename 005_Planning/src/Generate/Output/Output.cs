using System.Collections.Generic;
using Geometry;

namespace Planning.Generate.Output
{
    /// <summary>
    /// The answer of the generation service: ok with the generated Rooms (polygons per room
    /// function) and Entrance, or not ok with feedback and an errorCode.
    /// </summary>
    public class Output
    {
        public bool ok { get; set; }
        public string feedback { get; set; }
        public string errorCode { get; set; }
        public Dictionary<string, PFPolygon[]> Rooms { get; set; }
        public PFPoint Entrance { get; set; }

        /// <summary>
        /// One room function per polygon, in matching order.
        /// </summary>
        public (List<string>, List<PFPolygon>) GetFlatRooms()
        {
            var roomFunctions = new List<string>();
            var roomPolygons = new List<PFPolygon>();
            foreach (var room in Rooms)
            {
                foreach (var polygon in room.Value)
                {
                    roomFunctions.Add(room.Key);
                    roomPolygons.Add(polygon);
                }
            }
            return (roomFunctions, roomPolygons);
        }
    }
}
