/*
 * Converts a computed Plan into a nested anonymous object of plain arrays, and Point and Points
 * turn every coordinate into a pair of metre values. Rooms are emitted in the order given by
 * indices, and each engine room index written out passes through roomIndices. Door furniture items
 * are attached to the rooms that have an entrance and are left out of the general furniture list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Dorvomex.Drawing;
using Dorvomex.DrawingPlan;
using Dorvomex.Entities;
using Dorvomex.Settings;
using Geometry;
using ClipperLib;

namespace Playground.Engine;

public static class DrawingMapper
{
    /// <summary>
    /// indices lists engine room indices in output order; furnishingState is returned unchanged as
    /// r.
    /// </summary>
    public static object Map(Plan plan, int[] indices, JObject? furnishingState = null)
    {
        var drawing = plan.Drawing; var roomIndices = new RoomIndexMap(indices, plan.Rooms.Length);
        // Pairs rooms that have an entrance, in room order, with door items, in drawing order, so
        // both sequences must line up; if there are fewer door items, Zip stops early and the
        // lookup below throws for the unpaired rooms.
        var doorObjects = plan.Rooms.Select((room,index)=>(room,index)).Where(item=>item.room.Entrance is not null).Select(item=>item.index).Zip(drawing.FurniturePoints.Where(item=>Furniture.doors.Contains(item.Name)))
            .ToDictionary(pair=>pair.First,pair=>pair.Second);
        // Each entry reads the engine room at that position: o counts furniture options, e is the
        // preferred one, en is null without an entrance, and n lists candidate door lines with the
        // connecting room.
        var rooms=indices.Select((engineIndex, index)=>new {
            i=index,o=plan.Rooms[engineIndex].FurnitureDesigner.FurnitureOptions.Count,e=plan.Rooms[engineIndex].FurnitureDesigner.PreferredFurnitureOption,
            en=plan.Rooms[engineIndex].Entrance is null?null:new{p=Point(plan.Rooms[engineIndex].Entrance.Point.ToIntPoint()),q=plan.Rooms[engineIndex].Entrance.Inwards,f=plan.Rooms[engineIndex].Entrance.Mirrored,w=GeometryUnits.ToMetres(Furniture.doorWidths[plan.Rooms[engineIndex].Entrance.DoorType]),d=doorObjects[engineIndex].Polylines.Select(line=>Points(line.Points)).ToArray(),s=engineIndex==plan.EntranceRoomIndex,c=new{n=doorObjects[engineIndex].Name.ToString(),p=Point(doorObjects[engineIndex].BasePoint.ToIntPoint()),r=doorObjects[engineIndex].Rotation,m=doorObjects[engineIndex].Mirror}},
            n=plan.Rooms[engineIndex].DoorDesigner.DoorOptions.Select(option=>new{a=Point(option.Line.Start()),b=Point(option.Line.End()),r=roomIndices[option.IndexConnectingRoom]}).ToArray()
        }).ToArray();
        return new{
            source="torbefen-plugin",r=furnishingState,selected=roomIndices[plan.EntranceRoomIndex],rooms,
            walls=drawing.Walls.Select(wall=>Points(wall.Points)).ToArray(),wallsTop=drawing.InteriorWallsAboveDoors.Concat(drawing.ExteriorWallsAboveDoors).Select(wall=>Points(wall.Points)).ToArray(),doors=drawing.Doors.Select(door=>Points(door.Points)).ToArray(),
            frames=drawing.WindowFrames.Select(window=>Points(window.Points)).ToArray(),
            glass=drawing.Glass.Select(window=>Points(window.Points)).ToArray(),
            furniture=drawing.FurniturePoints.Where(item=>!Furniture.doors.Contains(item.Name)).Select(item=>new{n=item.Name.ToString(),i=roomIndices[item.RoomIndex],p=item.Polylines.Select(line=>Points(line.Points)).ToArray(),b=Point(item.BasePoint.ToIntPoint()),r=item.Rotation,m=item.Mirror}).ToArray(),
            p=drawing.FurniturePolygons.Select(item=>new{n=item.Name.ToString(),i=roomIndices[item.RoomIndex],p=Points(item.Polygon.Points),h=GeometryUnits.ToMetres(item.Name==Dorvomex.Furnishing.FurnitureType.Closet?Dorvomex.Settings.Drawing.closetHeight:Dorvomex.Settings.Drawing.kitchenHeight)}).ToArray(),
            k=drawing.KitchenLines.Select(item=>new{a=Point(item.Item1.Start()),b=Point(item.Item1.End()),h=GeometryUnits.ToMetres(item.Item2)}).ToArray(),
            c=drawing.ClosetLines.Select(line=>new{a=Point(line.Start()),b=Point(line.End())}).ToArray(),
            cc=drawing.ClosetsContents.Select(line=>Points(line.Points)).ToArray(),
            cr=drawing.ClosetContentRoomIndices.Select(index=>roomIndices[index]).ToArray()
        };
    }
    private static double[][] Points(IEnumerable<IntPoint> points) => points.Select(Point).ToArray();
    private static double[] Point(IntPoint point) => new[]{GeometryUnits.ToMetres(point.X),GeometryUnits.ToMetres(point.Y)};

}
