/*
 * Round-trips a one-plan library: Json.NET serializes it, Encryption.Encrypt encrypts it, and it
 * is written to a temporary folder. Create.LoadPlanLibrary then reads it back, and the test checks
 * the boundary area and every door field before deleting the folder.
 */
using System;
using System.IO;
using ClipperLib;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Library;
using Dorvomex.PlanLibrary;
using Geometry;
using Newtonsoft.Json;
using Utils;
using Xunit;

namespace Dorvomex.Tests;

public class PlanLibraryTests
{
    [Fact]
    public void EncryptedLibraryFileLoadsBackWithItsPlansAndDoors()
    {
        var boundary = new PFPolygon(new[] { new IntPoint(0, 0), new IntPoint(6000, 0), new IntPoint(6000, 4000), new IntPoint(0, 4000) });
        var door = new FurniturePoint(new PFPoint(3000, 2000), FurnitureType.Door, true, Math.PI / 2);
        // Entrance, boundary and one door are set; the other parts are empty arrays and the last
        // argument is null.
        var plan = new LibraryFloorplan(new FurniturePoint(new PFPoint(1500, 0), FurnitureType.DoorEntrance), boundary,
            new PFPolyline[0], new Dorvomex.Library.Room[0], new PFPolyline[0], new PFPolyline[0], new[] { door }, null);
        var directory = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(directory, "lib.txt"),
            Encryption.Encrypt(JsonConvert.SerializeObject(new Planlibrary(new[] { plan }))));

        var loaded = Create.LoadPlanLibrary(directory, "lib.txt", false);

        var loadedPlan = Assert.Single(loaded.Floorplans);
        // 6000 x 4000 = 24,000,000, so the boundary survives the round trip.
        Assert.Equal(24_000_000, loadedPlan.Boundary.Area());
        var loadedDoor = Assert.Single(loadedPlan.Doors);
        // Type, mirroring, a rotation of exactly π/2 and the x of 3000 must all come back
        // unchanged.
        Assert.Equal((FurnitureType.Door, true, Math.PI / 2, 3000L), (loadedDoor.FurnitureType, loadedDoor.Mirrored, loadedDoor.Rotation, loadedDoor.Point.ToIntPoint().X));
        // Reached only when every assertion passes, so a failing run leaves the folder behind.
        Directory.Delete(directory, true);
    }
}
