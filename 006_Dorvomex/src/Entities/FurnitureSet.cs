/*
 * Groups the point, line and corner furniture of one layout and applies each geometric operation
 * (mirror, rotate, translate, scale) to all three lists. Distance scores how far one set is from
 * another. Scale also pulls fridges onto nearby kitchen counter vertices after the geometry is
 * scaled. Every operation except DeepCopy changes the objects in place, so a caller that needs the
 * original must copy it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Dorvomex.DrawingPlan;
using Dorvomex.Furnishing.Entities;

namespace Dorvomex.Entities
{
    public class FurnitureSet
    {
        public List<FurniturePoint> Points { get; set; }
        public List<FurnitureLine> Polys { get; set; }
        public List<FurnitureCorner> Corners { get; set; }

        public FurnitureSet(List<FurniturePoint> furniturePoints, List<FurnitureLine> furniturePolys, List<FurnitureCorner> furnitureCorners)
        {
            Points = furniturePoints;
            Polys = furniturePolys;
            Corners = furnitureCorners;
        }

        /// <summary>
        /// Each point adds its distance to the nearest point in other, capped at 100; for example,
        /// matches 30 and 250 away add 30 + 100 = 130. Each line adds the smallest, over other's
        /// lines, of its vertices' summed distances to that line, or 100 if none is smaller. Min
        /// throws when this set has points but other has none.
        /// </summary>
        public double Distance(FurnitureSet other)
        {
            double dist = Points.Sum(point =>
            {
                return Math.Min(100, other.Points.Min(p => p.Point.Distance(point.Point)));
            });

            foreach (var line in Polys)
            {
                double lineDist = 100;
                foreach (var otherLine in other.Polys)
                    lineDist = Math.Min(lineDist, line.Polyline.Points.Sum(p => otherLine.Polyline.Distance(p)));

                dist += lineDist;
            }

            return dist;
        }

        public void MirrorYZ()
        {
            Points.ForEach(f => f.MirrorYZ());
            Polys.ForEach(f => f.MirrorYZ());
            Corners.ForEach(f => f.MirrorYZ());
        }

        public void Rotate(ClipperLib.IntPoint anchor, double rotation)
        {
            for(int i = 0; i < Points.Count; i++)
                Points[i].Rotate(anchor, rotation);
            
            for(int i = 0; i < Polys.Count; i++)
                Polys[i].Rotate(anchor, rotation);

            for(int i = 0; i < Corners.Count; i++)
                Corners[i].Rotate(anchor, rotation);
        }

        public void Translate(ClipperLib.IntPoint vector)
        {
            // Moves the underlying geometry directly; line and corner furniture have no Translate
            // of their own here.
            Points.ForEach(f => f.Point.Translate(vector));
            Polys.ForEach(f => f.Polyline.Translate(vector));
            Corners.ForEach(f => f.Line.Translate(vector));
        }

        public FurnitureSet DeepCopy()
        {
            return new FurnitureSet(
                Points.Select(f => f.DeepCopy()).ToList(), 
                Polys.Select(f => f.DeepCopy()).ToList(),
                Corners.Select(f => f.DeepCopy()).ToList()
                );
        }

        /// <summary>
        /// Scales all geometry about anchor, using Item1 and Item2 as the two axis factors and
        /// passing snappingDistance through, then adjusts each fridge.
        /// </summary>
        public void Scale(ClipperLib.IntPoint anchor, Tuple<double, double> scaler, long snappingDistance)
        {
            Points.ForEach(f => f.Point.Scale(anchor, scaler, snappingDistance));
            Polys.ForEach(f => f.Polyline.Scale(anchor, scaler.Item1, scaler.Item2, snappingDistance));
            Corners.ForEach(f => f.Line.Scale(anchor, scaler.Item1, scaler.Item2, snappingDistance));

            foreach(var fridge in Points)
            {
                if (fridge.FurnitureType != Furnishing.FurnitureType.KitchenFridge)
                    continue;
 
                foreach (var poly in Polys.Where(f => f.FurnitureType == Furnishing.FurnitureType.Kitchen).Select(f => f.Polyline))
                {
                    foreach (var point in poly.Points)
                    {
                        double currentFridgeDist = fridge.Point.Distance(point);

                        // Only kitchen vertices whose distance from the fridge is half the fridge
                        // width plus or minus 50 are used, and the tiny epsilon keeps the exact
                        // limits. If the width were 600, the window would be 250 to 350.
                        if (currentFridgeDist > FurnitureLibrary.GetFurnitureWidth(Furnishing.FurnitureType.KitchenFridge) / 2 + 50 + 0.00001 || currentFridgeDist < FurnitureLibrary.GetFurnitureWidth(Furnishing.FurnitureType.KitchenFridge) / 2 - 50 - 0.00001)
                            continue;

                        var vector = Geo.VectorTwoPoint(fridge.Point.ToIntPoint(), point);
                        // Moves the fridge along the line toward the vertex until it is exactly
                        // half its width away; for example, with width 600 a vertex 320 away
                        // leaves it 300 away. A later matching vertex can move it again, because
                        // Point is updated inside the loop.
                        var translatedPoint = Geo.TranslatePoint(fridge.Point.ToIntPoint(), vector, Geo.VectorLength(vector) - FurnitureLibrary.GetFurnitureWidth(Furnishing.FurnitureType.KitchenFridge) / 2);
                        fridge.Point = new PFPoint(translatedPoint);
                    }
                }
            }
        }
    }
}
