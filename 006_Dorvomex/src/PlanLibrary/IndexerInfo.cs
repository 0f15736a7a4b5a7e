/*
 * Computes the index keys of a single plan: area and bounding-box size rounded with the Indexer's
 * snapping steps, bed and bath counts, country, and facade patterns for eight orientations.
 * Planlibrary.CreateIndexer reads these keys to fill the lookup tables. The second constructor
 * builds the same keys from loose values and leaves External false.
 */
using Geometry;
using System;
using System.Linq;
using Utils;

namespace Dorvomex.PlanLibrary;

public class IndexerInfo
{
    public uint Area { get; set; }
    public uint XDim { get; set; }
    public uint YDim { get; set; }
    public byte Beds { get; set; }
    public byte Baths { get; set; }
    public byte Country { get; set; }
    public ushort[] FacadePatterns { get; set; }
    public bool External { get; set; }

    public IndexerInfo(Library.LibraryFloorplan plan)
    {
        SetBasicSpatialProperties(plan.Boundary);
        // Only functions exactly equal to "Bed" or "Bath" are counted, and the match is
        // case-sensitive.
        Beds = (byte)plan.Rooms.Count(room => room.RoomFunction == "Bed");
        Baths = (byte)plan.Rooms.Count(room => room.RoomFunction == "Bath");
        Country = (byte)plan.Meta.Country;
        FacadePatterns = SetFacadePatterns(plan.Boundary, plan.Facades);
        External = plan.Meta.External;
    }

    public IndexerInfo(PFPolygon boundary, int beds, int baths, Meta.Country country, PFPolyline[] facades)
    {
        SetBasicSpatialProperties(boundary);
        Beds = (byte)beds;
        Baths = (byte)baths;
        Country = (byte)(int)country;
        FacadePatterns = SetFacadePatterns(boundary, facades);
    }

    private void SetBasicSpatialProperties(PFPolygon polygon)
    {
        SetAreaByPolygon(polygon);
        SetDimensions(polygon);
    }

    private static ushort[] SetFacadePatterns(PFPolygon boundary, PFPoly[] facades)
    {
        // Slot rotI*2+mirrored holds the pattern for that orientation; for example, slot 5 is two
        // quarter turns, mirrored.
        var result = new ushort[8];
        for (byte rotI = 0; rotI < 4; rotI++)
        {
            for (byte mirrored = 0; mirrored < 2; mirrored++)
            {
                // deep copy both boundary and facades
                var copiedBoundary = boundary.DeepCopy();
                var copiedFacades = facades.Select(f => f.DeepCopyPFPoly()).ToArray();
                var mirror = mirrored == 1;

                // The mirror is applied before the rotation, and the boundary and the facades get
                // the same transforms so that they stay aligned.
                if (mirror)
                    copiedBoundary.MirrorYZ();
                copiedBoundary.Rotate(Geo.origin, Geo.OrthogonalIntRotationToRotation(rotI));
                for (int i = 0; i < copiedFacades.Length; i++)
                {
                    if (mirror)
                        copiedFacades[i].MirrorYZ();
                    copiedFacades[i].Rotate(Geo.origin, Geo.OrthogonalIntRotationToRotation(rotI));
                }

                var facadeOrientation = new FacadeOrientation(copiedBoundary, copiedFacades);
                result[rotI * 2 + mirrored] = facadeOrientation.FacadePattern;
            }
        }
        return result;
    }

    private void SetDimensions(PFPolygon boundary)
    {
        var boundingBox = boundary.MakeBoundingBox();
        XDim = (uint)Common.NearestValue(boundingBox.DiffX(), Indexer.snappingDistanceDim);
        YDim = (uint)Common.NearestValue(boundingBox.DiffY(), Indexer.snappingDistanceDim);
    }

    private void SetAreaByPolygon(PFPolygon boundary)
    {
        // The area is rounded to a whole number before it is snapped using the Indexer's area
        // step.
        Area = (uint)Common.NearestValue((long)Math.Round(boundary.Area()), Indexer.snappingDistanceArea);
    }
}
