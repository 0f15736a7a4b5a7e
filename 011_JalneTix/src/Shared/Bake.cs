/*
 * Turns a computed floor plan into Revit elements. Run does its work in up to three transactions.
 * The first transaction deletes the user's chosen elements and creates walls, doors and furniture.
 * In a Variation run it skips wall creation and uses walls already inside the moved boundary
 * instead. A later transaction creates rooms from the plan circuits, and a last one groups every
 * collected element id. Most bake methods are lazy iterators, so nothing is created until their
 * results are enumerated, which the AddRange calls do inside the open transaction.
 */
#region Namespaces

using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using ClipperLib;
using Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvomex.DoorPlacing.PlacePoint;
using Dorvomex.Entities;
using Dorvomex.Settings;
using Line = Autodesk.Revit.DB.Line;
using Transform = Autodesk.Revit.DB.Transform;
using XYZ = Autodesk.Revit.DB.XYZ;
using Utils;



#endregion

namespace JalneTix.Shared
{
    public class Bake
    {
        /// <summary>
        /// Supplies the document, current level, loaded wall and door families and level lookups
        /// used by every bake step.
        /// </summary>
        private readonly DocUtils docUtils;
        private readonly InputUser inputUser;
        /// <summary>
        /// Family suffixes and instance parameter names. Family keys are built as "PF_" plus one of
        /// the suffixes. The parameter names must match the families' instance parameters, since
        /// the corner, U and G bakers call Set on LookupParameter's result without a null check.
        /// </summary>
        private const string kitchen = "Kitchen";
        private const string closet = "Closet";
        private const string kitchenCorner = "KitchenCorner";
        private const string kitchenCornerDepthParameter = "PerpLength";
        private const string kitchenU = "KitchenU";
        private const string kitchenUDepthLeft = "LeftLength";
        private const string kitchenUDepthRight = "RightLength";
        private const string kitchenG = "KitchenG";
        private const string kitchenGDepthLeft = "LeftLength";
        private const string kitchenGDepthRight = "RightLength";
        private const string kitchenGDepthOpposite = "OppositeLength";
        private const string kitchenDepth = "Depth";

        public Bake(DocUtils docUtils, InputUser inputUser)
        {
            this.docUtils = docUtils;
            this.inputUser = inputUser;
        }

        /// <summary>
        /// The element ids are collected across all phases so the final group can contain walls,
        /// room separation lines, doors, furniture and rooms together.
        /// </summary>
        internal void Run(InputUser inputUser, Dorvomex.Entities.Plan plan, CommandType commandType)
        {
            var tranA = new Transaction(docUtils.Doc);
            tranA.Start("TorbeFenTransactionA");
            // Deletion happens inside transaction A, before anything new is placed.
            docUtils.Doc.Delete(inputUser.ElementsToDelete);
            var furnitureLibrary = docUtils.LoadFurnitureFamilies();
            var currentLevelID = inputUser.DocUtils.CurrentLevel.Id;
            var nextLevel = inputUser.DocUtils.GetLevelAbove();
            var bakedElementIds = new List<ElementId>();
            List<Tuple<Curve, Wall>> revitWallsBaked;
            // Outside Variation runs, new walls are baked and their curves kept as door hosts.
            if (commandType != CommandType.Variation)
            {
                revitWallsBaked = BakeAllWalls(plan, docUtils.WallFamilies.Select(w => w.WallType).ToList(),
                    currentLevelID, nextLevel, bakedElementIds);
            } else
            {
                // In a Variation run no walls are created: the boundary is moved by the user's
                // vector and the walls already inside it become the candidate hosts.
                inputUser.Boundary.Translate(inputUser.Vector);
                revitWallsBaked = inputUser.GetWallsInBoundary()
                    .ToList();
            }
            // BakeDoors is lazy, so the doors are only placed when AddRange enumerates them here,
            // before tranA commits.
            var doorIds = BakeDoors(inputUser, plan, revitWallsBaked);
            bakedElementIds.AddRange(doorIds);
            if (CustomSettingsPresenter.CustomSettings.BakeFurniture)
            {
                var furnitureIds = BakeAllFurniture(plan, furnitureLibrary);
                bakedElementIds.AddRange(furnitureIds);
            }
            
            tranA.Commit();

            // Rooms are built only after transaction A has committed, so the plan circuits read in
            // BakeRooms can include the walls just created.
            if (CustomSettingsPresenter.CustomSettings.BakeRooms && CustomSettingsPresenter.CustomSettings.RoomBoundingWallsRevit)
            {
                var tranB = new Transaction(docUtils.Doc, "TorbeFenTransactionB");
                tranB.Start();
                var bakedRoomIds = BakeRooms(plan);
                bakedElementIds.AddRange(bakedRoomIds);
                tranB.Commit();
            }

            if (CustomSettingsPresenter.CustomSettings.BakeRevitAssetAsGroup)
            {
                var tranC = new Transaction(docUtils.Doc, "TorbeFenTransactionC");
                tranC.Start();
                // Groups all ids gathered above; room ids are included only when the room phase
                // ran.
                docUtils.Doc.Create.NewGroup(bakedElementIds);
                tranC.Commit();
            }
        }

        /// <summary>
        /// Yields ids in three passes: point furniture, closets, then kitchens. Because it is an
        /// iterator, the Revit instances are created while the caller enumerates it.
        /// </summary>
        private IEnumerable<ElementId> BakeAllFurniture(Dorvomex.Entities.Plan plan, Dictionary<string, FamilySymbol> furnitureLibrary)
        {
            #region PointBasedFurnitureExceptDoors
            foreach (var furniturePoint in plan.Drawing.FurniturePoints)
            {
                // Items whose name is in the door list are skipped here, since doors are placed by
                // BakeDoors.
                if (!Dorvomex.Settings.Furniture.doors.Contains(furniturePoint.Name))
                {
                    // A null result means no matching "_3D" family was loaded, so nothing is
                    // yielded for that item.
                    var furnitureFamily = BakePointBasedFurnitureFamily(furniturePoint, furnitureLibrary);
                    if (furnitureFamily != null)
                    {
                        yield return furnitureFamily;
                    }
                }
            }
            #endregion
            #region ClosetKitchen

            foreach (PFLine line in plan.Drawing.ClosetLines)
            {
                var closetFamily = BakeLineBasedFurnitureFamily(line, furnitureLibrary, closet);
                yield return closetFamily.Id;
            }

            var kitchenIds = BakeKitchens(plan.Drawing.KitchenLines, furnitureLibrary);
            foreach (var kitchenId in kitchenIds)
            {
                yield return kitchenId;
            }
            #endregion
        }

        /// <summary>
        /// Joins the kitchen segments into polylines and picks a family by point count: 2 points
        /// gives a straight run, 3 a corner, 4 a U and 5 a G. Polylines with any other count
        /// produce nothing.
        /// </summary>
        private IEnumerable<ElementId> BakeKitchens(List<Tuple<PFLine, int>> kitchenLines, Dictionary<string, FamilySymbol> furnitureLibrary)
        {
            var polylines = Geo.RandomlyJoinLines(kitchenLines.Select(k => k.Item1).ToList());
            foreach (var polyline in polylines)
            {
                // Each polyline takes the depth stored with the input segment nearest to it, so
                // one depth applies to the whole joined run.
                var depth = kitchenLines.OrderBy(k => k.Item1.MinDistancePoly(polyline)).First().Item2;
                if (polyline.Points.Length == 2)
                {
                    PFLine line = new PFLine(polyline.Start(), polyline.End());
                    yield return BakeLineBasedFurnitureFamily(line, furnitureLibrary, Bake.kitchen, depth).Id;
                }
                else if (polyline.Points.Length == 3)
                {
                    yield return BakeCornerKitchen(polyline, furnitureLibrary, Bake.kitchenCorner, depth).Id;
                }
                else if (polyline.Points.Length == 4)
                {
                    yield return BakeUKitchen(polyline, furnitureLibrary, Bake.kitchenU, depth).Id;
                }
                else if (polyline.Points.Length == 5)
                {
                    yield return BakeGKitchen(polyline, furnitureLibrary, Bake.kitchenG, depth).Id;
                }
            }
        }

        private ElementId BakePointBasedFurnitureFamily(Dorvomex.DrawingPlan.FurnitureObject pt, Dictionary<string, FamilySymbol> furnitureLibrary)
        {
            // The family key is the item's Revit name plus "_3D". A missing key returns null
            // instead of throwing.
            XYZ revitPoint = Utils.ToXYZ(pt.BasePoint);
            var name = Utils.RevitName(pt) + "_3D";
            if (!furnitureLibrary.ContainsKey(name))
            {
                return null;
            }
            
            FamilyInstance instance = docUtils.Doc.Create.NewFamilyInstance(revitPoint, furnitureLibrary[name],
                docUtils.CurrentLevel, StructuralType.NonStructural);
            // Rotation uses a vertical axis through the insertion point; the axis only needs a
            // direction, and its 100-foot length has no effect on the result.
            var rotationLine = Line.CreateBound(revitPoint, new XYZ(revitPoint.X, revitPoint.Y, revitPoint.Z + 100));
            ElementTransformUtils.RotateElement(docUtils.Doc, instance.Id, rotationLine, pt.Rotation);
            // Mirroring copies the instance across a vertical plane through the point. The plane's
            // normal is the X axis turned by the item's rotation. The unmirrored original is then
            // deleted and the copy's id is returned instead. For example, with a rotation of zero
            // the normal is (1,0,0), so the copy is flipped left to right.
            if (pt.Mirror)
            {
                var vec = new XYZ(1, 0, 0);
                var mirrorPlane = Plane.CreateByNormalAndOrigin(Transform.CreateRotation(XYZ.BasisZ, pt.Rotation).OfPoint(vec), revitPoint);
                var ids = ElementTransformUtils.MirrorElements(docUtils.Doc,
                    new List<ElementId> { instance.Id }, mirrorPlane, true);
                docUtils.Doc.Delete(instance.Id);
                return ids[0];
            }
            return instance.Id;

        }

        /// <summary>
        /// Only doors of non-entrance rooms are yielded. The entrance door is placed on the wall
        /// found at the entrance point, but its id is not returned. Rooms whose Entrance is null
        /// get no door.
        /// </summary>
        private IEnumerable<ElementId> BakeDoors(InputUser inputUser, Dorvomex.Entities.Plan plan, List<Tuple<Curve, Wall>> revitWallsBaked)
        {
            #region Doors
            #region LoadDoorSymbols
            docUtils.SetDoorFamilies();
            var doorFamilies = docUtils.DoorFamilies;
            FamilySymbol interiorDoorSymbol = docUtils.SelectedDoorFamilySymbol(CustomSettingsPresenter.CustomSettings.SelectedInteriorDoorIndex);
            Utils.EnsureActive(interiorDoorSymbol);
            #endregion
            for (int i = 0; i < plan.Rooms.Length; i++)
            {
                if (i == plan.EntranceRoomIndex)
                {
                    // When the user chose to use an existing door as the entrance, no exterior
                    // door is created.
                    if (!inputUser.EntranceByExistingDoor)
                    {
                        FamilySymbol exteriorDoorSymbol = docUtils.SelectedDoorFamilySymbol(CustomSettingsPresenter.CustomSettings.SelectedExteriorDoorIndex);
                        Utils.EnsureActive(exteriorDoorSymbol);
                        var entranceWall = docUtils.FindHostingWall(plan.Entrance.Point.ToIntPoint());
                        PlaceDoorInPlan(plan.Entrance.Point, plan.Rooms[plan.EntranceRoomIndex],
                            new DoorPoint(plan.Entrance.Point, true, plan.Entrance.Mirrored, Dorvomex.Furnishing.FurnitureType.DoorEntrance),
                            exteriorDoorSymbol, entranceWall);

                    }
                }
                else
                {
                    var knownRoom = plan.Rooms[i];
                    if (knownRoom.Entrance != null)
                    {
                        // Doors of type Door use the selected interior symbol. Every other
                        // type needs a loaded family named "PF_" plus the type, otherwise First
                        // throws.
                        if (knownRoom.Entrance.DoorType == Dorvomex.Furnishing.FurnitureType.Door)
                        {
                            var doorId = PlaceDoorInPlan(knownRoom.Entrance.Point, knownRoom, knownRoom.Entrance,
                                interiorDoorSymbol, revitWallsBaked);
                            yield return doorId;
                        }
                        else
                        {
                            var doorSymbol = doorFamilies
                                .First(fam =>
                                    fam.FamilySymbol.FamilyName ==
                                    "PF_" + knownRoom.Entrance.DoorType).FamilySymbol;
                            Utils.EnsureActive(doorSymbol);
                            var doorId = PlaceDoorInPlan(knownRoom.Entrance.Point, knownRoom, knownRoom.Entrance,
                          doorSymbol, revitWallsBaked);
                            yield return doorId;
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// For every split room, each plan circuit whose interior point lies inside that room's
        /// boundary receives a new room named after the room function. The same circuit set is
        /// scanned again for every room.
        /// </summary>
        private IEnumerable<ElementId> BakeRooms(Dorvomex.Entities.Plan plan)
        {
            PlanCircuitSet planCircuits = docUtils.GetPlanCircuitSet();
            var splittedRooms = plan.GetSplittedRooms();
            foreach (var knownRoom in splittedRooms)
            {
                var boundary = knownRoom.Boundary;
                foreach (PlanCircuit pc in planCircuits)
                {
                    ElementId roomId = null;
                    // The yield sits outside the try because C# does not allow yield return inside
                    // a try block that has a catch clause. Any failure leaves roomId null, and
                    // that circuit is simply skipped.
                    try
                    {
                        var uv = pc.GetPointInside();
                        // The circuit's UV point is taken at zero height and converted to the
                        // plan's integer coordinates before the containment test.
                        var point = Utils.XYZToIntPoint(new XYZ(uv.U, uv.V, 0));
                        if (boundary.Contains(point))
                        {
                            var room = docUtils.Doc.Create.NewRoom(null, pc);
                            room.Name = knownRoom.RoomFunction.ToString();
                            roomId = room.Id;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    if(roomId != null)
                    {
                        yield return roomId;
                    }
                }
            }
        }

        /// <summary>
        /// Places a line-based family along the segment. A depth of -1 means no depth is set. A
        /// depth in millimetres is converted to feet, Revit's internal unit, and written only if
        /// the family has a "Depth" parameter. A missing "PF_" key makes the dictionary indexer
        /// throw.
        /// </summary>
        private FamilyInstance BakeLineBasedFurnitureFamily(PFLine line,
            Dictionary<string, FamilySymbol> furnitureLibrary, string name, int depth = -1)
        {
            Line l = Utils.ToRevitLine(line);
            string familyName = $"PF_{name}";
            FamilySymbol familySymbol = furnitureLibrary[familyName];
            FamilyInstance instance = docUtils.Doc.Create.NewFamilyInstance(l, familySymbol,
                docUtils.CurrentLevel, StructuralType.NonStructural);
            if (depth != -1)
            {
                var depthParam = instance.LookupParameter(kitchenDepth);
                if (depthParam != null)
                {
                    depthParam.Set(Utils.MMToFeet(depth.ToDouble()));
                }
            }

            return instance;
        }

        /// <summary>
        /// The first segment is the base line and the second segment's length becomes the
        /// perpendicular leg. For example, points (0,0), (3000,0), (3000,1800) give a 3000 mm base
        /// and a leg of 1800 mm.
        /// </summary>
        private FamilyInstance BakeCornerKitchen(PFPolyline polyline,
            Dictionary<string, FamilySymbol> furnitureLibrary, string kitchenCorner, int depth)
        {
            var center = new PFLine(polyline.Points.First(), polyline.Points[1]);
            FamilyInstance instance = BakeLineBasedFurnitureFamily(center, furnitureLibrary, kitchenCorner, depth);
            instance.LookupParameter(kitchenCornerDepthParameter)
                .Set(Utils.MMToFeet(Geo.Distance(polyline.Points[1], polyline.Points[2])));
            return instance;
        }

        /// <summary>
        /// The middle segment is the base; the first and last segment lengths set the left and
        /// right legs. For example, for (0,1800), (0,0), (2400,0), (2400,1800) both legs are 1800
        /// mm and the base is 2400 mm long.
        /// </summary>
        private FamilyInstance BakeUKitchen(PFPolyline polyline, Dictionary<string, FamilySymbol> furnitureLibrary,
            string kitchenU, int depth)
        {
            var center = new PFLine(polyline.Points[1], polyline.Points[2]);
            FamilyInstance instance = BakeLineBasedFurnitureFamily(center, furnitureLibrary, kitchenU, depth);
            instance.LookupParameter(kitchenUDepthLeft)
                .Set(Utils.MMToFeet(Geo.Distance(polyline.Points.First(), polyline.Points[1])));
            instance.LookupParameter(kitchenUDepthRight)
                .Set(Utils.MMToFeet(Geo.Distance(polyline.Points[2], polyline.Points[3])));
            return instance;
        }

        /// <summary>
        /// Like the U shape, plus a fourth segment whose length sets the opposite leg that turns
        /// back from the right leg.
        /// </summary>
        private FamilyInstance BakeGKitchen(PFPolyline polyline, Dictionary<string, FamilySymbol> furnitureLibrary,
            string kitchenG, int depth)
        {
            var center = new PFLine(polyline.Points[1], polyline.Points[2]);
            FamilyInstance instance = BakeLineBasedFurnitureFamily(center, furnitureLibrary, kitchenG, depth);
            instance.LookupParameter(kitchenGDepthLeft)
                .Set(Utils.MMToFeet(Geo.Distance(polyline.Points.First(), polyline.Points[1])));
            instance.LookupParameter(kitchenGDepthRight)
                .Set(Utils.MMToFeet(Geo.Distance(polyline.Points[2], polyline.Points[3])));
            instance.LookupParameter(kitchenGDepthOpposite)
                .Set(Utils.MMToFeet(Geo.Distance(polyline.Points[3], polyline.Points[4])));
            return instance;
        }
        
        /// <summary>
        /// The host is the baked wall whose curve is nearest to the door point. The door is placed
        /// at the current level's elevation and then oriented from that wall's curve.
        /// </summary>
        private ElementId PlaceDoorInPlan(PFPoint point, Dorvomex.Entities.Room room, DoorPoint entrance, FamilySymbol firstDoorSymbol,
            List<Tuple<Curve, Wall>> revitWalls)
        {
            XYZ revitDoorPoint = Utils.ToXYZ(point);
            int wallIndex = FindClosestWallIndex(revitWalls, revitDoorPoint);
            Wall hostWall = revitWalls[wallIndex].Item2;
            XYZ revitPoint = new XYZ(revitDoorPoint.X, revitDoorPoint.Y, docUtils.CurrentLevel.Elevation);
            FamilyInstance door = docUtils.Doc.Create.NewFamilyInstance(revitPoint, firstDoorSymbol,
                hostWall, docUtils.CurrentLevel, StructuralType.NonStructural);
            SetDoorMirroring(room, entrance, revitWalls[wallIndex].Item1, door);
            return door.Id;
        }

        /// <summary>
        /// Used for the entrance, where the host wall is already known; its location curve is used
        /// for the orientation.
        /// </summary>
        private ElementId PlaceDoorInPlan(PFPoint point, Dorvomex.Entities.Room room, DoorPoint entrance, FamilySymbol firstDoorSymbol, Wall hostWall)
        {
            XYZ revitDoorPoint = Utils.ToXYZ(point);
            XYZ revitPoint = new XYZ(revitDoorPoint.X, revitDoorPoint.Y, docUtils.CurrentLevel.Elevation);
            FamilyInstance door = docUtils.Doc.Create.NewFamilyInstance(revitPoint, firstDoorSymbol,
                hostWall, docUtils.CurrentLevel, StructuralType.NonStructural);
            SetDoorMirroring(room, entrance, hostWall.ToCurve(), door);
            return door.Id;
        }

        /// <summary>
        /// Facing is flipped once without condition and flipped back when the condition holds.
        /// facingFlipped records whether it stays flipped.
        /// </summary>
        private static void SetDoorMirroring(Dorvomex.Entities.Room room, DoorPoint entrance, Curve wallCurve, FamilyInstance door)
        {
            // Both values are orthogonal rotation indices, one for the wall's normal and one for
            // the room's inward perpendicular at the door point.
            int perpRotationWall = PerpRotationWall(Utils.ToVector(wallCurve));
            int rotationRoomVector = Geo.VectorToOrthogonalRotationInt(room.Boundary.FindPerpVector(entrance.Point.ToIntPoint()));
            var facingFlipped = true;
            door.flipFacing();
            // This compares a bool with a bool: it is (perpRotationWall == rotationRoomVector) ==
            // entrance.Inwards. For example, with both indices equal to 1 and Inwards true, the
            // condition holds, facing is restored and facingFlipped becomes false; if Mirrored is
            // then true, the hand is flipped.
            if (perpRotationWall == rotationRoomVector == entrance.Inwards)
            {
                door.flipFacing();
                facingFlipped = false;
            }
            if (facingFlipped != entrance.Mirrored)
            {
                door.flipHand();
            }
        }
        /// <summary>
        /// Steps the wall direction's orthogonal rotation index to the next of the four directions
        /// with NextIndexWrap(4), giving the index of the wall's perpendicular.
        /// </summary>
        private static int PerpRotationWall(XYZ vector)
        {
            return Utils.ToOrthogonalRotationInt(vector).NextIndexWrap(4);
        }

        /// <summary>
        /// A linear scan with a strict comparison, so ties keep the earlier wall. For example,
        /// distances of 5, 2 and 2 give index 1. An empty list returns 0.
        /// </summary>
        private static int FindClosestWallIndex(List<Tuple<Curve, Wall>> revitWalls, XYZ doorPoint)
        {
            var minDist = Double.MaxValue;
            int index = 0;
            for (var i = 0; i < revitWalls.Count; i++)
            {
                var dist = revitWalls[i].Item1.Distance(doorPoint);
                if (dist < minDist)
                {
                    minDist = dist;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Only interior walls are created here. Each baked curve and wall pair is collected for
        /// door hosting. AddRange forces the lazy BakeWalls and BakeRoomDividers to run before the
        /// list is returned.
        /// </summary>
        private List<Tuple<Curve, Wall>> BakeAllWalls(Dorvomex.Entities.Plan plan, List<WallType> revitWallTypes,
            ElementId currentLevelID, Tuple<bool, Level> nextLevel, List<ElementId> bakedElementIds)
        {
            var revitWallsBaked = new List<Tuple<Curve, Wall>>();

            var interiorWallType = revitWallTypes[CustomSettingsPresenter.CustomSettings.SelectedWallInteriorIndex];
            var wallTypeIdInterior = interiorWallType.Id;
            var interiorWalls = plan.GetAllInteriorWalls();
            // The wall lines are extended in place before baking, so the Revit walls use the
            // lengthened lines.
            CreateExtendedInteriorWalls(plan.Boundary, interiorWalls);
            var wallIds = BakeWalls(interiorWalls, wallTypeIdInterior, currentLevelID, nextLevel, revitWallsBaked,
                false, CustomSettingsPresenter.CustomSettings, plan.Boundary);
            bakedElementIds.AddRange(wallIds);
            var dividerIds = BakeRoomDividers(plan);
            bakedElementIds.AddRange(dividerIds);
            return revitWallsBaked;
        }

        /// <summary>
        /// Each end of each interior wall that is at least 10 units from both the plan boundary and
        /// every other interior wall is lengthened by half the interior wall width. For example, an
        /// end 25 from the boundary and 40 from the nearest wall is extended. Because lines change
        /// in place, walls checked later see the ends already extended.
        /// </summary>
        private void CreateExtendedInteriorWalls(PFPolygon planBoundary, List<PFLine> interiorWalls)
        {
            for (var i=0; i < interiorWalls.Count; i++)
            {
                for (var j = 0; j < 2; j++)
                {
                    var point = interiorWalls[i].Points[j];
                    var distanceToClosest = planBoundary.Distance(point);
                    for (var k = 0; k < interiorWalls.Count; k++)
                    {
                        if (i != k)
                        {
                            distanceToClosest = Math.Min(distanceToClosest, interiorWalls[k].Distance(point));
                        }
                    }
                    if (distanceToClosest >= 10)
                    {
                        interiorWalls[i].ExtendOneSide((long)CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior(), j);
                    }
                }
            }
        }

        /// <summary>
        /// Each line becomes a wall on the given level. The wall's join behaviour, top level, type
        /// and room bounding flag are set before its pair is added to revitWallsBaked. Since this
        /// is an iterator, the list is filled only while the result is enumerated.
        /// </summary>
        private IEnumerable<ElementId> BakeWalls(IEnumerable<PFLine> lines, ElementId wallTypeId, ElementId levelId, Tuple<bool, Level> nextLevel, List<Tuple<Curve, Wall>> revitWallsBaked, bool structural, CustomSettings customSettings, PFPolygon planBoundary = null)
        {
            foreach (PFLine line in lines)
            {
                Curve revitLine = Utils.ToRevitCurve(line);
                Wall wall = Wall.Create(docUtils.Doc, revitLine, levelId, structural);
                if(!structural)
                    SetSnappingInteriorWall(line, wall, customSettings.JoinInteriorWallsToExterior, planBoundary);
                SetWallHeightToNextLevel(wall, nextLevel);
                wall.ChangeTypeId(wallTypeId);
                SetRoomBoundingPropertyWall(wall);
                revitWallsBaked.Add(Tuple.Create(revitLine, wall));
                yield return wall.Id;
            }
        }
        /// <summary>
        /// Room bounding is turned on when rooms are to be baked or Revit room bounding is chosen,
        /// and off otherwise. Walls without a valued parameter are left unchanged.
        /// </summary>
        private static void SetRoomBoundingPropertyWall(Wall wall)
        {
            Parameter p = wall.get_Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING);
            if (p != null && p.HasValue)
            {
                if (CustomSettingsPresenter.CustomSettings.RoomBoundingWallsRevit || CustomSettingsPresenter.CustomSettings.BakeRooms)
                {
                    p.Set(1);
                }
                else
                {
                    p.Set(0);
                }

            }
        }

        /// <summary>
        /// Living rooms' virtual entrances, minus the parts that overlap drawn walls, become room
        /// separation lines in the active view's sketch plane. These lines can split areas that
        /// have no wall between them.
        /// </summary>
        private IEnumerable<ElementId> BakeRoomDividers(Dorvomex.Entities.Plan plan)
        {
            var roomLines = plan.Rooms.Where(r => r.RoomFunction == "Living")
                .Select(r => r as LivingRoom)
                .SelectMany(l => l.LivingRepresentation.VirtualEntrances)
                .SelectMany(w => w.Difference(plan.Drawing.Walls));
            // The early exit avoids calling NewRoomBoundaryLines with an empty curve array.
            if (roomLines.None())
            {
                yield break;
            }
            var baseCurveArray = new CurveArray();
            foreach (var line in roomLines)
            {
                baseCurveArray.Append(line.ToRevitLine());
            }
            var lineIds = docUtils.Doc.Create.NewRoomBoundaryLines(docUtils.Doc.ActiveView.SketchPlane, baseCurveArray,
                docUtils.Doc.ActiveView);

            foreach (ModelCurve modelCurve in lineIds)
            {
                yield return modelCurve.Id;
            }
        }

        /// <summary>
        /// When snap is true, the wall keeps its default joins. Otherwise each end lying on the
        /// plan boundary has joining disallowed, using the end's index: 0 for the start and 1 for
        /// the end.
        /// </summary>
        private void SetSnappingInteriorWall(PFLine dorvomexLine, Wall revitWall, bool snap, PFPolygon planBoundary)
        {
            if (snap)
            {
                return;
            }
            for (var i = 0; i < dorvomexLine.Points.Length; i++)
            {
                var point = dorvomexLine.Points[i];
                if (planBoundary.Touches(point))
                {
                    WallUtils.DisallowWallJoinAtEnd(revitWall, i);
                }
            }
        }

        /// <summary>
        /// Item1 tells whether a level above exists. Only then is that level set as the wall's
        /// height parameter; otherwise the wall keeps its default height.
        /// </summary>
        private static void SetWallHeightToNextLevel(Wall wall, Tuple<bool, Level> nextLevel)
        {
            Parameter p = wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);
            if (p != null && nextLevel.Item1)
            {
                p.Set(nextLevel.Item2.Id);
            }
        }
    }
}
