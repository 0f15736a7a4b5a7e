/*
 * Turns one candidate door point on a room's door line into a fixed-length float vector for
 * DoorRanker. The constructor flattens the plan's facades into lines and collects each room's
 * door-option lines into new arrays. Features measures the room and the room the option connects
 * to, and the point's distances to the line ends, nearest corners, facades, walls, the plan
 * boundary and other rooms' options. It then appends six ray lengths from Rays and two one-hot
 * blocks of room functions. The order of these values must follow FeatureNames entry by entry.
 */
using ClipperLib;
using Geometry;
using System;
using Utils;
using Dorvomex.Entities;
using Dorvomex.Furnishing.DoorPlacing;
using Dorvomex.Utils;

namespace Dorvomex.DoorPlacing;

/// <summary>
/// Computes the features that <see cref="DoorRanker"/> scores for a candidate door position.
/// </summary>
public class DoorGeometry
{
    private readonly Plan plan;
    private readonly PFLine[] facades;
    private readonly PFLine[][] optionLines;

    /// <summary>
    /// Math.Round rounds halves to even by default, so Mm(2.5) is 2; the rest of the file uses Mm
    /// for limits such as Mm(100000), which caps distances that are unbounded or absent.
    /// </summary>
    internal static int Mm(double millimetres) => (int)Math.Round(millimetres);
    /// <summary>
    /// M and M2 divide by GeometryUnits.PerMetre and PerSquareMetre; every length and area feature
    /// passes through one of them before it is stored.
    /// </summary>
    private static double M(double length) => length / GeometryUnits.PerMetre;
    private static double M2(double area) => area / GeometryUnits.PerSquareMetre;

    public DoorGeometry(Plan plan)
    {
        this.plan = plan;
        facades = plan.Facades.SelectMany(f => f.ExplodeToLines()).ToArray();
        // ToArray gives each room its own array, so door options added to a room after
        // construction are not counted in dOtherOptions.
        optionLines = plan.Rooms.Select(r => r.DoorDesigner.DoorOptions.Select(o => o.Line).ToArray()).ToArray();
    }

    public float[] Features(int roomIndex, int optionIndex, IntPoint p)
    {
        Room room = plan.Rooms[roomIndex];
        DoorLine option = room.DoorDesigner.DoorOptions[optionIndex];
        Room connected = plan.Rooms[option.IndexConnectingRoom];
        PFLine line = option.Line;
        // The bounding boxes supply room_short, room_long and conn_short through MinSize and
        // MaxSize, and the centroids used for d_room_centre and d_conn_centre.
        PFBoundingBox boundingBox = room.Boundary.MakeBoundingBox();
        PFBoundingBox connectedBoundingBox = connected.Boundary.MakeBoundingBox();

        double dStart = Geometry.Geo.Distance(p, line.Start()), dEnd = Geometry.Geo.Distance(p, line.End());
        double lineLength = Geometry.Geo.Distance(line.Start(), line.End());
        // When both end distances are equal, Start is taken as the near end.
        IntPoint nearEnd = dStart <= dEnd ? line.Start() : line.End(), farEnd = dStart <= dEnd ? line.End() : line.Start();

        // Distance to the nearest vertex of the boundary and whether that corner is convex.
        (double, bool) RoomVertex(PFPolygon boundary)
        {
            int best = 0;
            double bestDist = double.MaxValue;
            for (int i = 0; i < boundary.Points.Length; i++)
            {
                double dist = Geometry.Geo.Distance(boundary.Points[i], p);
                // Only a strictly smaller distance replaces best, so a tie keeps the lowest vertex
                // index, and that vertex's convexity is returned.
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = i;
                }
            }

            return (bestDist, boundary.ConvexCorner(best));
        }

        (double dRoomVertex, bool roomVertexConvex) = RoomVertex(room.Boundary);
        (double dConnectedVertex, bool connectedVertexConvex) = RoomVertex(connected.Boundary);

        // Distances are capped at Mm(100000), and the same value is used when the plan has no
        // facade lines or no non-room walls, so the feature stays finite.
        double dFacade = facades.Length > 0 ? Math.Min(facades.Min(f => ((PFMultiPoint)f).Distance(p)), Mm(100000)) : Mm(100000);
        double dPlanNonRoomWall = plan.NonRoomWall.Any()
            ? Math.Min(plan.NonRoomWall.Min(w => ((PFMultiPoint)w).Distance(p)), Mm(100000))
            : Mm(100000);

        double dOtherOptions = Mm(100000);
        for (int i = 0; i < optionLines.Length; i++)
        {
            // The room's own options are skipped, so this measures only how close the point is to
            // door lines of other rooms, capped at Mm(100000).
            if (i != roomIndex)
            {
                foreach (PFLine other in optionLines[i])
                {
                    dOtherOptions = Math.Min(dOtherOptions, other.Distance(p));
                }
            }
        }

        // The order here, followed by the six ray values and the two one-hot blocks, must match
        // FeatureNames exactly. t_along divides the near-end distance by the line length: 250 from
        // the start of a 1000-long line gives 0.25, and lines shorter than Mm(1) give 0.
        var features = new List<double>
        {
            M2(room.Boundary.Area()),
            M(boundingBox.MinSize()), M(boundingBox.MaxSize()),
            room.DoorDesigner.DoorOptions.Count,
            room.DoorDesigner.DoorOptions.Select(x => x.IndexConnectingRoom).Distinct().Count(),
            M(lineLength),
            M2(connected.Boundary.Area()),
            M(connectedBoundingBox.MinSize()),
            option.IndexConnectingRoom == plan.EntranceRoomIndex ? 1.0 : 0.0,
            room.DoorDesigner.DoorOptions.Count(x => x.IndexConnectingRoom == option.IndexConnectingRoom),
            M(Math.Min(dStart, dEnd)), M(Math.Max(dStart, dEnd)),
            lineLength < Mm(1) ? 0.0 : Math.Min(dStart, dEnd) / lineLength,
            M(dRoomVertex), roomVertexConvex ? 1.0 : 0.0,
            M(dConnectedVertex), connectedVertexConvex ? 1.0 : 0.0,
            M(Geometry.Geo.Distance(p, plan.Entrance.Point.ToIntPoint())),
            M(dFacade), M(plan.Boundary.Distance(p)),
            M(Geometry.Geo.Distance(p, boundingBox.Centroid())),
            M(Geometry.Geo.Distance(p, connectedBoundingBox.Centroid())),
            M(dOtherOptions),
            M(plan.Boundary.Distance(nearEnd)),
            M(plan.Boundary.Distance(farEnd)),
            M(dPlanNonRoomWall), (double)plan.Rooms.Length, M2(plan.Boundary.Area()),
        };
        // Rays returns six values in both of its branches, zeros for a degenerate line, so the
        // positions of the later features never shift.
        features.AddRange(Rays(room.Boundary, connected.Boundary, line, p, nearEnd));
        features.AddRange(global::Utils.Common.OneHot(room.RoomFunction, RoomFunctions.Known));
        features.AddRange(global::Utils.Common.OneHot(option.ConnectingRoomFunction, RoomFunctions.Known));
        // Values are narrowed to float because DoorRanker.Score bins float inputs against float
        // thresholds.
        return features.Select(v => (float)v).ToArray();
    }

    /// <summary>Depth of both rooms behind the candidate and the free run along the line on either side of it.</summary>
    private static double[] Rays(PFPolygon room, PFPolygon connected, PFLine line, IntPoint p, IntPoint nearEnd)
    {
        double lineLength = Geometry.Geo.Distance(line.Start(), line.End());
        // A line shorter than Mm(1) returns six zeros, since the unit direction below would divide
        // by a near-zero length.
        if (lineLength < Mm(1))
        {
            return new double[6];
        }

        double ux = (line.End().X - line.Start().X) / lineLength;
        double uy = (line.End().Y - line.Start().Y) / lineLength;
        // The normal is the unit direction turned a quarter turn; a test point Mm(60) along it
        // decides whether it already faces into the room or must be flipped.
        double nx = -uy, ny = ux;
        // Make the normal point into the room.
        if (!room.Contains(new IntPoint((long)Math.Round(p.X + nx * Mm(60)), (long)Math.Round(p.Y + ny * Mm(60)))))
        {
            nx = -nx;
            ny = -ny;
        }

        // Make the line direction point towards the near end.
        if (ux * (nearEnd.X - p.X) + uy * (nearEnd.Y - p.Y) < 0)
        {
            ux = -ux;
            uy = -uy;
        }

        // Anchored 150 mm to either side of the line.
        double mx = p.X + nx * Mm(150), my = p.Y + ny * Mm(150), mxm = p.X - nx * Mm(150), mym = p.Y - ny * Mm(150);
        // The two depth rays start Mm(1) off the line on each side and run away from it. The four
        // side rays start Mm(150) off the line and run parallel to it, towards the near end and
        // the far end, giving room_side_near/far and conn_side_near/far.
        return new[]
        {
            M(Ray(room, p.X + nx * Mm(1), p.Y + ny * Mm(1), nx, ny)),
            M(Ray(connected, p.X - nx * Mm(1), p.Y - ny * Mm(1), -nx, -ny)),
            M(Ray(room, mx, my, ux, uy)), M(Ray(room, mx, my, -ux, -uy)),
            M(Ray(connected, mxm, mym, ux, uy)), M(Ray(connected, mxm, mym, -ux, -uy)),
        };
    }

    /// <summary>Distance along the ray to the nearest edge of the polygon, at most 20 m.</summary>
    private static double Ray(PFPolygon polygon, double ox, double oy, double dx, double dy)
    {
        double best = Mm(20000);
        IntPoint[] points = polygon.Points;
        for (int i = 0; i < points.Length; i++)
        {
            IntPoint a = points[i], b = points[(i + 1) % points.Length];
            double sx = b.X - a.X, sy = b.Y - a.Y;
            // Solves origin + t*d = a + u*(b - a) with cross products, and edges parallel to the
            // ray give det near zero and are skipped. Example: origin (0,0), d (1,0) and edge
            // (500,-100) to (500,100) give det 200, t 500 and u 0.5, a hit at 500.
            double det = dx * sy - dy * sx;
            if (Math.Abs(det) < 1e-9)
            {
                continue;
            }

            double t = ((a.X - ox) * sy - (a.Y - oy) * sx) / det;
            double u = ((a.X - ox) * dy - (a.Y - oy) * dx) / det;
            // t must be positive so a hit at the origin itself is ignored, and u within [0,1] plus
            // a small tolerance accepts hits on the edge including its end points; with no hit,
            // the result stays Mm(20000).
            if (t > 1e-6 && u >= -1e-9 && u <= 1 + 1e-9)
            {
                best = Math.Min(best, t);
            }
        }

        return best;
    }

    // Checked against the model's feature list when DoorRanker loads it.
    public static readonly string[] FeatureNames = new[]
    {
        "room_area", "room_short", "room_long", "room_n_options", "room_n_conns",
        "line_len", "conn_area", "conn_short", "conn_is_entrance_room",
        "n_options_to_conn", "d_near_end", "d_far_end", "t_along",
        "d_room_vertex", "room_vertex_convex", "d_conn_vertex", "conn_vertex_convex",
        "d_plan_entrance", "d_facade", "d_plan_boundary",
        "d_room_centre", "d_conn_centre", "d_other_options", "near_end_d_boundary", "far_end_d_boundary",
        "d_nonroom_wall", "plan_n_rooms", "plan_area", "room_depth", "conn_depth",
        "room_side_near", "room_side_far", "conn_side_near", "conn_side_far",
    }
        .Concat(Enumerable.Range(0, RoomFunctions.Known.Length).Select(i => $"fn{i}"))
        .Concat(Enumerable.Range(0, RoomFunctions.Known.Length).Select(i => $"conn_fn{i}"))
        .ToArray();
}
