/*
 * Builds the drawable geometry of a floor plan from a Plan: wall, window, door and furniture
 * shapes are computed once in the constructor and kept in public lists, which Rotate and Translate
 * then move together. The constructor draws walls, windows, doors and furniture in that order, and
 * later steps read earlier results: furniture base polygons are clipped by Walls, and fridges snap
 * to KitchenLines gathered from furniture lines. Door openings are cut out of wall center lines,
 * and the removed pieces are kept as walls above doors. Facade lines become either windows or
 * solid wall pieces. Furniture lines are trimmed at their ends by wall half-widths and sorted into
 * kitchen, closet and generic line furniture, with closet rails and hangers added only for the
 * NoDrawers closet style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using Utils;
using Dorvomex.DoorPlacing;
using Dorvomex.Drawing;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities;
using Dorvomex.Settings;

namespace Dorvomex.DrawingPlan
{
    public class Drawing
    {
        /// <summary>
        /// Source plan, set once in the constructor and read by every Draw step; some steps also
        /// write back to its rooms (preferred furniture option, living representation).
        /// </summary>
        readonly Plan plan;

        /// <summary>
        /// Rotates each drawn element in place about anchor through its own Rotate. Kitchen lines
        /// rotate only Item1, because Item2 is a width. ClosetContentRoomIndices holds indices, not
        /// geometry, so it stays unchanged. A list added to the class needs a loop here and in
        /// Translate, or it will fall out of line with the rest of the drawing.
        /// </summary>
        public void Rotate(IntPoint anchor, double angle)
        {
            for (int i = 0; i < Walls.Count; i++)
                Walls[i].Rotate(anchor, angle);
            for (int i = 0; i < InteriorWalls.Count; i++)
                InteriorWalls[i].Rotate(anchor, angle);
            for (int i = 0; i < InteriorWallsAboveDoors.Count; i++)
                InteriorWallsAboveDoors[i].Rotate(anchor, angle);
            for (int i = 0; i < ExteriorWalls.Count; i++)
                ExteriorWalls[i].Rotate(anchor, angle);
            for (int i = 0; i < ExteriorWallsAboveDoors.Count; i++)
                ExteriorWallsAboveDoors[i].Rotate(anchor, angle);
            for (int i = 0; i < Glass.Count; i++)
                Glass[i].Rotate(anchor, angle);
            for (int i = 0; i < WindowFrames.Count; i++)
                WindowFrames[i].Rotate(anchor, angle);
            for (int i = 0; i < Doors.Count; i++)
                Doors[i].Rotate(anchor, angle);
            for (var i = 0; i < FurniturePoints.Count; i++)
                FurniturePoints[i].Rotate(anchor, angle);
            for (var i = 0; i < FurniturePolygons.Count; i++)
                FurniturePolygons[i].Rotate(anchor, angle);
            for (var i = 0; i < ClosetsContents.Count; i++)
                ClosetsContents[i].Rotate(anchor, angle);
            for (var i = 0; i < ClosetLines.Count; i++)
                ClosetLines[i].Rotate(anchor, angle);
            for (var i = 0; i < KitchenLines.Count; i++)
                KitchenLines[i].Item1.Rotate(anchor, angle);
            for (var i = 0; i < FurnitureLines.Count; i++)
                FurnitureLines[i].Rotate(anchor, angle);
        }

        /// <summary>
        /// Shifts the same lists Rotate covers, each element in place by vector; the two methods
        /// must cover the same lists so that a moved drawing stays aligned.
        /// </summary>
        public void Translate(IntPoint vector)
        {
            for (var i = 0; i < Walls.Count; i++) Walls[i].Translate(vector);
            for (var i = 0; i < InteriorWalls.Count; i++) InteriorWalls[i].Translate(vector);
            for (var i = 0; i < InteriorWallsAboveDoors.Count; i++) InteriorWallsAboveDoors[i].Translate(vector);
            for (var i = 0; i < ExteriorWalls.Count; i++) ExteriorWalls[i].Translate(vector);
            for (var i = 0; i < ExteriorWallsAboveDoors.Count; i++) ExteriorWallsAboveDoors[i].Translate(vector);
            for (var i = 0; i < Glass.Count; i++) Glass[i].Translate(vector);
            for (var i = 0; i < WindowFrames.Count; i++) WindowFrames[i].Translate(vector);
            for (var i = 0; i < Doors.Count; i++) Doors[i].Translate(vector);
            for (var i = 0; i < FurniturePoints.Count; i++) FurniturePoints[i].Translate(vector);
            for (var i = 0; i < FurniturePolygons.Count; i++) FurniturePolygons[i].Translate(vector);
            for (var i = 0; i < ClosetsContents.Count; i++) ClosetsContents[i].Translate(vector);
            for (var i = 0; i < ClosetLines.Count; i++) ClosetLines[i].Translate(vector);
            for (var i = 0; i < KitchenLines.Count; i++) KitchenLines[i].Item1.Translate(vector);
            for (var i = 0; i < FurnitureLines.Count; i++) FurnitureLines[i].Translate(vector);
        }

        /// <summary>
        /// Filled as a side effect of CutLinesByDoors: each door opening cut from a wall line is
        /// thickened to that wall's width and stored here, so the wall can still be drawn above the
        /// door.
        /// </summary>
        public List<PFPolygon> InteriorWallsAboveDoors { get; set; } = new List<PFPolygon>();
        public List<PFPolygon> ExteriorWallsAboveDoors { get; set; } = new List<PFPolygon>();

        public List<PFPolygon> Glass {get;set;} = new List<PFPolygon>();
        public List<PFPolygon> WindowFrames {get;set;} = new List<PFPolygon>();

        /// <summary>
        /// Copies, made by DeepCopy, of the door furniture polylines; the door furniture objects
        /// themselves also go into FurniturePoints.
        /// </summary>
        public List<PFPolyline> Doors {get;set;} = new List<PFPolyline>();
        
        /// <summary>
        /// Both door objects from DrawDoors and furniture objects from DrawFurniturePoint, each
        /// tagged with the index of its room in plan.Rooms.
        /// </summary>
        public List<FurnitureObject> FurniturePoints {get;set;} = new List<FurnitureObject>();
        public List<FurniturePolygon> FurniturePolygons {get;set;} = new List<FurniturePolygon>();
        public List<PFLine> ClosetsContents {get;set;} = new List<PFLine>();
        /// <summary>Index in plan.Rooms of the room of each line in ClosetsContents, in the same order.</summary>
        public List<int> ClosetContentRoomIndices {get;set;} = new List<int>();
        public List<PFLine> ClosetLines {get;set;} = new List<PFLine>();
        /// <summary>
        /// Item1 is the upper-bound kitchen line and Item2 the kitchen depth setting for its type
        /// (widthKitchen or widthKitchenThicc).
        /// </summary>
        public List<Tuple<PFLine, int>> KitchenLines {get;set;} = new List<Tuple<PFLine, int>>();
        /// <summary>
        /// Lower-bound furniture lines with their vertical translation range;
        /// DrawFurnitureLineDerivates turns them into FurniturePolygons.
        /// </summary>
        public List<LineFurnitureDrawing> FurnitureLines {get;set;} = new List<LineFurnitureDrawing>();


        /// <summary>
        /// These stay null until DrawWalls assigns them. Walls is the union of all wall pieces.
        /// ExteriorWalls is the union of the exterior pieces. InteriorWalls is the interior union
        /// with ExteriorWalls clipped away, so those two never overlap.
        /// </summary>
        public IList<PFPolygon> Walls { get; set; }
        public IList<PFPolygon> InteriorWalls { get; set; }
        public IList<PFPolygon> ExteriorWalls { get; set; }
        
        /// <summary>
        /// The call order matters: Walls must exist before DrawFurniture clips furniture polygons
        /// by it, and within DrawFurniture the kitchen lines are collected before fridges look for
        /// them.
        /// </summary>
        public Drawing(Plan plan)
        {
            this.plan = plan;
            DrawWalls();
            DrawWindows();
            DrawDoors();
            DrawFurniture();
        }

        private void DrawWindows()
        {
            // Takes the facade line holding the entrance out of the window candidates; the
            // receiving list is discarded, so that line gets no window here and DrawWalls draws it
            // as a wall with a door opening instead.
            var facadeLines = FetchFacadeLines(plan);
            var entranceLine = new List<PFLine>();
            ReplaceEntranceFacadeLine(ref facadeLines, ref entranceLine);
            
            // Uses a strict greater-than, while GetFacadeEnds returns segments of length at most
            // minFacadeLengthForWindow whole as walls, so each facade segment becomes either a
            // window or a solid wall, never both.
            foreach (var line in facadeLines)
                if(line.Length() > Settings.Drawing.minFacadeLengthForWindow) 
                    DrawWindow(line);
        }

        private void DrawWindow(PFLine line)
        {
            // Extend works in place on line, pulling the window in by facadeExtension at both
            // ends; the wall stubs from GetFacadeEnds fill that gap.
            line.Extend(-Settings.Drawing.facadeExtension, -Settings.Drawing.facadeExtension);
            Glass.Add(line.Thicken(Settings.Drawing.glassWidth));
            WindowFrames.Add(line.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior));
        }
        
        
        /// <summary>
        /// Not threadsafe
        /// </summary>
        private void DrawWalls()
        {
            // Interior wall lines get corner pieces only at points off the plan boundary, so
            // corners on the outer wall use the exterior width from the back wall and facade
            // corners instead.
            var interiorWalls = plan.GetAllInteriorWalls();
            var interiorCorners = CreateCorners(interiorWalls,
                CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior(),
                point => !plan.Boundary.Touches(point));
            // Door openings are removed first, then pieces of length 1 or less are dropped before
            // thickening.
            var allInteriorLines = CutLinesByDoors(interiorWalls, true).KeepLongLines(1);
            var allInteriorWalls = allInteriorLines.ThickenMultiPoints(CustomSettingsPresenter.CustomSettings.SelectedWallWidthInterior);
            
            var backWallLines = Geo.PolylinesToLines(plan.BackWall);
            var backWallCorners = CreateCorners(backWallLines,
                CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior());

            // The entrance facade line moves into backWallLines here, after backWallCorners was
            // computed and before facadeCorners is, so its endpoints get no corner pieces of their
            // own; it is then cut by the entrance door in CutLinesByDoors.
            var facadeLines = FetchFacadeLines(plan);
            ReplaceEntranceFacadeLine(ref facadeLines, ref backWallLines);
            var facadeCorners = CreateCorners(facadeLines,
                CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior());
            // Long facade segments add only the short stubs at their ends, and short segments add
            // themselves whole; the middle of a long segment stays open for the window.
            backWallLines.AddRange(GetFacadeEnds(facadeLines));
            var allExteriorLines = CutLinesByDoors(backWallLines,false).KeepLongLines(1);
            var allExteriorWalls = allExteriorLines.ThickenMultiPoints(CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior);
            var allWalls = new List<PFPolygon>();
            allWalls.AddRange(allInteriorWalls);
            allWalls.AddRange(allExteriorWalls);
            allWalls.AddRange(backWallCorners);
            allWalls.AddRange(interiorCorners);
            allWalls.AddRange(facadeCorners);
            // The union merges overlapping corner pieces and thickened lines into single outlines.
            Walls = allWalls.Union().ToList();

            var exteriorWalls = new List<PFPolygon>();
            exteriorWalls.AddRange(allExteriorWalls);
            exteriorWalls.AddRange(backWallCorners);
            exteriorWalls.AddRange(facadeCorners);
            ExteriorWalls = exteriorWalls.Union().ToList();
            var noUnitedInteriorWalls = new List<PFPolygon>();
            noUnitedInteriorWalls.AddRange(allInteriorWalls);
            noUnitedInteriorWalls.AddRange(interiorCorners);
            var mergedInteriorWalls = noUnitedInteriorWalls.Union();
            // Interior walls are united first, then any part lying inside an exterior wall is
            // clipped off.
            InteriorWalls = mergedInteriorWalls.SelectMany(w => w.ClipDifference(ExteriorWalls)).ToList();
        }

        /// <summary>
        /// Moves the first facade line that touches the entrance point into exterior wall lines and
        /// stops there; if no line touches the point, both lists stay as they are.
        /// </summary>
        private void ReplaceEntranceFacadeLine(ref List<PFLine> facadeLines, ref List<PFLine> exteriorWallLines)
        {
            for (int i = 0; i < facadeLines.Count; i++)
            {
                if (facadeLines[i].Touches(plan.Entrance.Point.ToIntPoint()))
                {
                    exteriorWallLines.Add(facadeLines[i]);
                    facadeLines.RemoveAt(i);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Explodes each room's facade polylines into lines and splits every line where it meets
        /// the room's NonRoomWall lines; lines are returned in room order.
        /// </summary>
        private List<PFLine> FetchFacadeLines(Plan plan)
        {
            var facadeLines = new List<PFLine>();
            foreach (var room in plan.Rooms)
            {
                foreach (var facade in room.Facade)
                {
                    foreach (var line in facade.ExplodeToLines())
                    {
                        facadeLines.AddRange(line.SplitWithLines(room.NonRoomWall));
                    }
                }
            }
            return facadeLines;
        }

        /// <summary>
        /// Yields one corner piece per endpoint of each line that passes includePoint (all
        /// endpoints when it is null): Geo.RectangleFromCenter around the point with halfWidth,
        /// turned to the line's angle. Endpoints shared by several lines give overlapping pieces,
        /// which the later Union merges. Results are produced lazily, when the caller enumerates
        /// them.
        /// </summary>
        private static IEnumerable<PFPolygon> CreateCorners(IEnumerable<PFLine> lines, int halfWidth, Func<IntPoint, bool> includePoint = null)
        {
            foreach (var line in lines)
            {
                foreach (var point in line.Points)
                {
                    if (includePoint == null || includePoint(point))
                    {
                        var cornerSquare = Geo.RectangleFromCenter(point, halfWidth);
                        cornerSquare.Rotate(point, line.Angle());
                        yield return cornerSquare;
                    }
                        
                }
            }
        }
        
        /// <summary>
        /// Not threadsafe
        /// </summary>
        private List<PFLine> CutLinesByDoors(List<PFLine> lines, bool interiorWalls)
        {
            // Each door is a point with a width; interior walls use the plan's interior doors, and
            // exterior walls use only the entrance with entranceDoorWidth.
            var doorPoints = new List<Tuple<IntPoint, int>>();
            if(interiorWalls)
                doorPoints.AddRange(plan.GetInteriorDoors());
            else
                doorPoints.Add(Tuple.Create(plan.Entrance.Point.ToIntPoint(), Settings.Furniture.entranceDoorWidth));
            
            var cutLines = new List<PFLine>();
            foreach (var line in lines)
            {
                // For each door on the line, a closing line centered on the door point, spanning
                // half the width each way along the line. The width is halved in integers first,
                // so 901 gives 450 on each side. Example: line (0,0)-(3000,0) with a 900 door at
                // (1000,0) gives a closing line from (1450,0) to (550,0), which
                // CollinearDifference then takes out of the wall line.
                var closingLines = doorPoints.Where(d => line.Touches(d.Item1)).Select(d => new PFLine(
                    d.Item1.Move(line.ToVector().ScaleVectorToAbsoluteLength((double)(d.Item2 / 2))),
                    d.Item1.Move(line.ToVector().ScaleVectorToAbsoluteLength((double)(-d.Item2 / 2)))
                )).ToList();
                // Records the openings as above-door walls; calling this method twice on the same
                // lines would add them twice.
                DoorLinesToCeilingWalls(closingLines, interiorWalls);
                cutLines.AddRange(line.CollinearDifference(closingLines));
            }

            return cutLines;
        }
        
        /// <summary>
        /// Thickens each door opening line to the interior or exterior selected wall width and
        /// appends it to the matching above-door list.
        /// </summary>
        private void DoorLinesToCeilingWalls(IEnumerable<PFLine> doorLines, bool interiorWalls)
        {
            if (interiorWalls)
                InteriorWallsAboveDoors.AddRange(doorLines.Select(d => d.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthInterior)));
            else 
                ExteriorWallsAboveDoors.AddRange(doorLines.Select(d => d.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior)));
                    
        }
        
        
        /// <summary>
        /// For a segment longer than minFacadeLengthForWindow, yields two stubs starting at its
        /// ends and pointing inward, each facadeExtension minus half the exterior wall width long.
        /// Example: facadeExtension 400 and half width 100 give stubs of 300, and the corner piece
        /// at each end covers the last 100 up to the window that DrawWindow starts 400 in. Shorter
        /// segments are yielded whole.
        /// </summary>
        private IEnumerable<PFLine> GetFacadeEnds(List<PFLine> facades)
        {
            foreach (var segment in facades)
            {
                if (segment.Length() <= Settings.Drawing.minFacadeLengthForWindow)
                    yield return segment;
                else
                {
                    var vector = segment.ToVector();
                    var scaledVector = vector.ScaleVectorToAbsoluteLength(
                        Settings.Drawing.facadeExtension - CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior());
                    yield return new PFLine(segment.Start(), segment.Start().TranslatePoint(scaledVector));
                    yield return new PFLine(segment.End(), segment.End().TranslatePoint(scaledVector.NegateVector()));
                }
            }
        }
		
        /// <summary>
        /// Not threadsafe
        /// </summary>
		private void DrawDoors()
		{
			// Rooms without an entrance are skipped. The door faces perpendicular to the room
			// boundary at the door point, turned by a half turn when it does not open inwards.
			for (var i = 0; i < plan.Rooms.Length; i++)
			{
				var room = plan.Rooms[i];
				var doorPoint = room.Entrance;
				if (doorPoint == null)
					continue;
				var furnitureObjectDoor = FurnitureLibrary.GetFurniture(doorPoint.DoorType);
				var doorRotation = room.Boundary.FindRotationPerpVector(doorPoint.Point.ToIntPoint());
				if (!doorPoint.Inwards)
					doorRotation += Math.PI;
				// Transform applies the mirroring, rotation and position to the library object,
				// which is then kept both as a furniture point and through copies of its polylines
				// in Doors.
				furnitureObjectDoor.Transform(doorPoint.Mirrored, doorRotation, doorPoint.Point.ToIntPoint());
				furnitureObjectDoor.RoomIndex = i;
				foreach (var doorPolyline in furnitureObjectDoor.Polylines)
					Doors.Add(doorPolyline.DeepCopy());
				FurniturePoints.Add(furnitureObjectDoor);
			}
		}

        private void DrawFurniture()
        {
            // Each room draws its line furniture before its point furniture, and the closet and
            // line derivatives run only once, after all rooms.
            for (var i = 0; i < plan.Rooms.Length; i++)
            {
                var room = plan.Rooms[i];
                var furnitureOptions = room.FurnitureDesigner.FurnitureOptions;
                if (!furnitureOptions.Any())
                    continue;
                // An out-of-range preferred option is reset to the first one, e.g. preferred index
                // 5 with 3 options becomes 0; rooms with no options were already skipped.
                if (room.FurnitureDesigner.PreferredFurnitureOption > furnitureOptions.Count - 1)
                    room.FurnitureDesigner.PreferredFurnitureOption = 0;
                var bestOption = room.FurnitureDesigner.Current();

                DrawFurnitureBasePolys(room, bestOption.Polys, plan.Boundary);
                DrawPointBasedFurniture(room, bestOption, i);
            }
            
            DrawFurnitureLinesDerivatives();
        }

        void DrawPointBasedFurniture(Room room, FurnitureSet bestOption, int i)
        {
            // Furniture points run before corners: for living rooms DrawFurniturePoints creates
            // the LivingRepresentation that wall snapping for corner furniture reads.
            DrawFurniturePoints(room, bestOption, true, i);
            DrawFurnitureCorners(room, bestOption.Corners);
        }
        
        void DrawFurnitureCorners(Room room, List<FurnitureCorner> corners)
        {
            foreach (var corner in corners)
                DrawFurnitureCorner(room, corner);
        }

        private void DrawFurnitureCorner(Room room, FurnitureCorner furnitureCorner)
        {
            var furniturePoint = FurnitureCornerToFurniturePoint(room, furnitureCorner);
            DrawFurniturePoint(room, true, furniturePoint);
        }

        /// <summary>
        /// Converts a corner furniture line into a point placed along the line from whichever
        /// endpoint is a room boundary vertex, checking Start first and otherwise End. The guide
        /// vector runs from that vertex toward the other endpoint.
        /// </summary>
        public static FurniturePoint FurnitureCornerToFurniturePoint(Room room, FurnitureCorner furnitureCorner)
        {
            bool LineDirectionInvariant = Geo.PointInCollection(room.Boundary.Points, furnitureCorner.Line.Start());
            var lineInvariantStart = LineDirectionInvariant ? furnitureCorner.Line.Start() : furnitureCorner.Line.End();
            var lineInvariantEnd = LineDirectionInvariant ? furnitureCorner.Line.End() : furnitureCorner.Line.Start();
            var guideVector = Geo.VectorTwoPoint(lineInvariantStart, lineInvariantEnd);
            int startLinePointIndex = room.Boundary.Points.ToList().IndexOf(lineInvariantStart);
            // If the chosen endpoint is not a boundary vertex, returns a Chair at (0,0) with zero
            // rotation, not mirrored, and the final flag false instead of true.
            if (startLinePointIndex == -1)
            {
                return new FurniturePoint(new PFPoint(0, 0), FurnitureType.Chair, false, 0, false);
            }
            // TouchesExternal holds two flags per boundary vertex: [0] is read when the line runs
            // forward from Start, [1] when it was reversed. A true flag means the wall there is
            // exterior, so the exterior half-width is used.
            var touchingExternal = room.CornerSnapper.TouchesExternal[startLinePointIndex];
            int offset = (LineDirectionInvariant ? touchingExternal[0] : touchingExternal[1])
                ? CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior()
                : CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
            long furnitureWidth = FurnitureLibrary.GetFurnitureWidth(furnitureCorner.FurnitureType);
            // The point sits the wall half-width plus half the furniture width from the corner,
            // e.g. 150 + 600 / 2 = 450 along the guide vector.
            IntPoint vectorEdge =
                guideVector.ScaleVectorToAbsoluteLength((double)(offset + furnitureWidth / 2));
            IntPoint furnitureCornerPointLong = lineInvariantStart.TranslatePoint(vectorEdge);
            var furnitureVector = furnitureCorner.Line.ToVector();
            // The angle is measured from the line's own direction, not the guide vector, then
            // passed through Rotate90Wrap.
            var angle = Geo.AngleBetweenPositive(Geo.unitY, furnitureVector);
            angle = Geo.Rotate90Wrap(angle);
            return new FurniturePoint(furnitureCornerPointLong.ToPFPoint(), furnitureCorner.FurnitureType, furnitureCorner.Mirrored,
                angle, true);
        }
        
        private void DrawFurnitureLinesDerivatives()
        {
            DrawFurnitureLineDerivates();
            // Closet rails and hangers are drawn only for the NoDrawers closet style; base
            // polygons are drawn for every style.
            if (CustomSettingsPresenter.CustomSettings.ClosetStyle == PlanLibraryClosetStyles.NoDrawers)
                DrawClosetContents();
        }

        private void DrawFurnitureLineDerivates()
        {
            var unionizedPolygons = new List<PFPolygon>();
            var sortedUnionizedPolygons = new DefaultDictionary<(int RoomIndex, FurnitureType Type), List<PFPolygon>>(); 
            foreach (var line in FurnitureLines)
            {
                // Each furniture base polygon is clipped by the walls, then the pieces are unioned
                // per room and furniture type. This merges touching runs of the same type without
                // mixing types or rooms.
                var cutPolygons = line.GetBasePolygon().ClipDifference(Walls);
                unionizedPolygons.AddRange(cutPolygons);
                sortedUnionizedPolygons[(line.RoomIndex, line.FurnitureType)].SafeAdd(cutPolygons);
            }
            // Each (room, type) group is united on its own, and every resulting outline becomes a
            // FurniturePolygon carrying that type and room index.
            foreach (var sortedPolygon in sortedUnionizedPolygons)
            {
                var mergedPolys = sortedPolygon.Value.Union();
                FurniturePolygons.AddRange(mergedPolys.Select(p => new FurniturePolygon(p,sortedPolygon.Key.Type) { RoomIndex = sortedPolygon.Key.RoomIndex }));
            }
        }
        
        private void DrawClosetContents()
        {
            // Each closet polyline from RandomlyJoinLines is handled on its own; its sections
            // share corners, where rails would otherwise overlap.
            foreach (var closetLine in ClosetLines.RandomlyJoinLines())
            {
                var closetLineSections = closetLine.ExplodeToLines();
                // The shortest section is found by length, and the first one equal to it within
                // EqualDoubles is chosen.
                double minLength = closetLineSections.Min(c => c.Length());
                var indexMinLength = Common.FindIndex(closetLineSections, c => Common.EqualDoubles(c.Length(),minLength));
                for (int i = 0; i < closetLineSections.Length; i++)
                {
                    var closetLineSection = closetLineSections[i];
                    // Only when the polyline has several sections is the shortest one trimmed by
                    // 600 at each end that meets another section: the first only at its end, the
                    // last only at its start, a middle one at both. Example: sections 2000 then
                    // 1200 trim the 1200 one at its start, leaving 600.
                    if (i == indexMinLength && closetLineSections.Length > 1)
                    {
                        if (i == 0) closetLineSection.Extend(0, -600);
                        else if (i == closetLineSections.Length-1) closetLineSection.Extend(-600, 0);
                        else closetLineSection.Extend(-600, -600);
                    }
                    // The rail is the section offset by 300.
                    var centerLineCloset = closetLineSection.Offset(300);
                    // ClosetsContents grows by the rail plus its hangers, and the AddRange below
                    // repeats one room index for exactly that many new entries, keeping the two
                    // lists index-aligned; Array.FindIndex gives -1 when no room contains the
                    // rail's centroid.
                    ClosetsContents.Add(centerLineCloset);
                    ClosetsContents.AddRange(MakeHangers(centerLineCloset));
                    // The rail and its hangers belong to the room holding the rail's midpoint.
                    ClosetContentRoomIndices.AddRange(Enumerable.Repeat(Array.FindIndex(plan.Rooms, room => room.Boundary.Contains(centerLineCloset.Centroid())), ClosetsContents.Count - ClosetContentRoomIndices.Count));
                }
            }
        }
		
        /// <summary>
        /// Not threadsafe
        /// </summary>
        private void DrawFurnitureBasePolys(Room room, List<FurnitureLine> bestOption, PFPolygon planBoundary)
		{ 
            // The room boundary is combined with its non-room walls, so furniture ends can be
            // matched against those walls' vertices as well.
            var roomBoundary = Geo.IntegrateNonRoomWalls(room.NonRoomWall, room.Boundary);
            foreach (var furnitureLine in bestOption)
                DrawFurnitureBasePoly(room, planBoundary, furnitureLine, roomBoundary);
        }

        /// <summary>
        /// For each segment of a furniture polyline, decides per endpoint how far to extend or cut
        /// it (translations) and how far to move it across (verticalTranslations), from whether the
        /// endpoint sits on a plan or room boundary vertex and whether that corner is convex. It
        /// then stores the upper and lower bound copies.
        /// </summary>
        private void DrawFurnitureBasePoly(Room room, PFPolygon planBoundary, FurnitureLine furnitureLine, PFPolygon roomBoundary)
        {
            var lines = furnitureLine.Polyline.ExplodeToLines();
            foreach (var line in lines)
            {
                // Indexed by endpoint: [0] for the start and [1] for the end of the segment. An
                // endpoint that matches no case keeps 0.
                int[] verticalTranslations = new int[2]; 
                int[] translations = new int[2];
                for (int i = 0; i < line.Points.Length; i++)
                {
                    // An endpoint counts as touching only when it coincides with the nearest
                    // vertex of the boundary, not merely lies on an edge.
                    var closestPlanPointIndex = line.Points[i].ClosestPointIndex(planBoundary.Points);
                    var touchesExternal = line.Points[i].ToPFPoint().Same(planBoundary.Points[closestPlanPointIndex].ToPFPoint());
                    var closestRoomPointIndex = line.Points[i].ClosestPointIndex(roomBoundary.Points);
                    var touchesInternal = line.Points[i].ToPFPoint().Same(roomBoundary.Points[closestRoomPointIndex].ToPFPoint());

                    // When the endpoint matches two room vertices, the one whose adjacent edge is
                    // closest in direction to the segment wins. For the start this is the edge
                    // leaving that vertex, for the end the edge arriving at it (Prev).
                    var roomPointTouchingIndexesInclCollinear = line.Points[i].MatchingPointIndexes(roomBoundary.Points).ToList();
                    if (roomPointTouchingIndexesInclCollinear.Count == 2)
                    {
                        double minAngle = double.MaxValue;
                        foreach (var roomPointTouchingInclCollinear in roomPointTouchingIndexesInclCollinear)
                        {
                            IntPoint referenceVector = i == 0 ? roomBoundary.ExplodeToLines()[roomPointTouchingInclCollinear].ToVector() : roomBoundary.ExplodeToLines().Prev(roomPointTouchingInclCollinear).ToVector();
                            var angle = Math.Abs(Geo.AngleBetween(line.ToVector(), referenceVector));
                            if (angle < minAngle)
                            {
                                minAngle = angle;
                                closestRoomPointIndex = roomPointTouchingInclCollinear;
                            }
                        }
                        touchesInternal = line.Points[i].ToPFPoint().Same(roomBoundary.Points[closestRoomPointIndex].ToPFPoint());
                    }
                    // The test point is 10 units from the endpoint toward the other endpoint (Next
                    // wraps, so the end looks back at the start); it tells which wall the segment
                    // runs along just inside that end.
                    IntPoint scaledVector = Geo.ScaleVectorToAbsoluteLength(
                        line.Points[i].VectorTwoPoint(line.Points.Next(i)), 10);
                    IntPoint testPoint = line.Points[i].TranslatePoint(scaledVector);

                    // translations[i] is the amount handed to Extend for this end: negative values
                    // match the cuts in the comments below, positive values the cases where the
                    // end is left uncut.
                    if (touchesExternal && touchesInternal)
                    {
                        bool convexPlan = planBoundary.ConvexCorner(closestPlanPointIndex);
                        bool convexRoom = roomBoundary.ConvexCorner(closestRoomPointIndex);
                        // both convex -> Cross -> both cut
                        if (convexPlan)
                        {
                            translations[i] = -CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior();
                        }
                        else if (convexRoom)
                        {
                            if (!planBoundary.Touches(testPoint))
                                translations[i] = -CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior();
                            else 
                                translations[i] = -CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
                        }
                        else
                        {
                            // both concave -> Yes shape -> none cut
                            translations[i] = +CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior();
                        }
                    }
                    else if (touchesInternal)
                    {
                        // An endpoint on a room vertex but not a plan vertex: a convex room corner
                        // is cut by the exterior half-width only where the endpoint lies on the
                        // plan boundary while the segment leaves it, and otherwise by the interior
                        // half-width.
                        if (roomBoundary.ConvexCorner(closestRoomPointIndex))
                        {
                            if (planBoundary.Touches(line.Points[i]) && !planBoundary.Touches(testPoint))
                            {
                                // plan concave ; room convex -> extend, like L shape -> translate the line outwards
                                translations[i] = -CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior();
                            }
                            else
                            {
                                // both convex -> X cross -> full cut = needed for conceptual spaces 
                                translations[i] = -CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
                            }
                        }
                        else
                        {
                            // Y shape -> none cut = needed for hallways
                            translations[i] = +CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
                        }

                    }
                    // The vertical offset for this end depends on the wall under the test point,
                    // not on the endpoint's corner.
                    SetVerticalTranslationFurniturePolyPoint(room, planBoundary, testPoint, verticalTranslations, i);
                }
                // Extend works on a copy, so the furniture line from the option stays as it was.
                var resultLine = line.DeepCopy();
                resultLine.Extend(translations[0],translations[1]);
                
                // The bounds are the extended line moved along the room's snapping vector by the
                // largest and smallest vertical offset. Example: offsets 150 and 50 move the upper
                // copy 150 and the lower copy 50, and the domain is (50, 150).
                var roomSnappingVector = room.FindSnappingVector(line);
                var resultLineUpperBound = resultLine.DeepCopy();
                var upperScaledVector =
                    roomSnappingVector.ScaleVectorToAbsoluteLength(verticalTranslations.Max());
                resultLineUpperBound.Translate(upperScaledVector);
                var resultLineLowerBound = resultLine.DeepCopy();
                var lowerScaledVector =
                    roomSnappingVector.ScaleVectorToAbsoluteLength(verticalTranslations.Min());
                resultLineLowerBound.Translate(lowerScaledVector);
                
                // Segments cut down to zero length are dropped.
                if (resultLine.Length() > 0)
                {
                    // Kitchen types go to KitchenLines with their depth, and every other type goes
                    // to ClosetLines; every kept segment also goes to FurnitureLines.
                    if (furnitureLine.FurnitureType == FurnitureType.Kitchen)
                    {
                        KitchenLines.Add(Tuple.Create(resultLineUpperBound, Settings.Furniture.widthKitchen));
                    }
                    else if (furnitureLine.FurnitureType == FurnitureType.KitchenThicc)
                    {
                        KitchenLines.Add(Tuple.Create(resultLineUpperBound, Settings.Furniture.widthKitchenThicc));
                    }
                    else
                    {
                        ClosetLines.Add(resultLineUpperBound);
                    }
                    FurnitureLines.Add(new LineFurnitureDrawing(furnitureLine.FurnitureType, resultLineLowerBound,
                        new Domain(verticalTranslations.Min(), verticalTranslations.Max())) { RoomIndex = Array.IndexOf(plan.Rooms, room) });
                }

            }
        }

        /// <summary>
        /// Checks are ordered, so the plan boundary wins over the room boundary, which wins over
        /// non-room walls; if none touches the test point, the entry keeps its earlier value (0 in
        /// a new array).
        /// </summary>
        private void SetVerticalTranslationFurniturePolyPoint(Room room, PFPolygon planBoundary, IntPoint testPoint, int[] verticalTranslations, int i)
        {
            if (planBoundary.Touches(testPoint))
                // standard furniture always needs to be cut by external walls (even in concepts with doors)
                verticalTranslations[i] = CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior();
            else if (room.Boundary.Touches(testPoint))
                // interior walls don't matter
                verticalTranslations[i] = CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
            else if (room.NonRoomWall.Any(r => r.Touches(testPoint)))
                // facade lines don't matter
                verticalTranslations[i] = CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
        }
        
        public void DrawFurniturePoints(Room room, FurnitureSet bestOption, bool translateFromWall, int roomIndex)
        {
            // The living room's representation is built once and reused on later calls; the wall
            // snapping of its furniture reads it.
            if (room.RoomFunction == "Living")
            {
                var livingRoom = room as LivingRoom;
                if (livingRoom.LivingRepresentation == null)
                    livingRoom.LivingRepresentation = new FurniturePlacing.FurnitureLivingPlacing.LivingRepresentation(plan, roomIndex);
            }
            foreach (var furniturePoint in bestOption.Points)
            {
                DrawFurniturePoint(room, translateFromWall, furniturePoint, bestOption);
            }
        }

        /// <summary>
        /// Places one library object: rotation is the point's rotation plus its addition, then a
        /// fridge is moved onto the nearest kitchen line, or other wall-snapping furniture is
        /// pushed to a wall.
        /// </summary>
        private void DrawFurniturePoint(Room room, bool translateFromWall, FurniturePoint furniturePoint, FurnitureSet bestOption = null)
        {
            var furnitureObject =
                FurnitureLibrary.GetFurniture(furniturePoint.FurnitureType, furniturePoint.Identifier);
            var totalRotation = furniturePoint.Rotation + furniturePoint.RotationAddition;
            furnitureObject.Transform(furniturePoint.Mirrored, totalRotation, furniturePoint.Point.ToIntPoint());
            
            // The fridge is placed against the end of the closest kitchen line. The line is chosen
            // by the object's base point, the end by the furniture point. Example: line
            // (0,0)-(3000,0), 600 wide fridge near (0,0), base point moved to (300,0).
            if (furniturePoint.FurnitureType == FurnitureType.KitchenFridge)
            {
                var closestKitchenLine = Geo.ClosestLine(furnitureObject.BasePoint.ToIntPoint(),
                                                     KitchenLines.Select(k => k.Item1)
                                                     .ToList());
                var closestPointIndex = furniturePoint.Point.ToIntPoint().ClosestPointIndex(closestKitchenLine.Points);
                var vector = Geo.VectorTwoPoint(closestKitchenLine.Points[closestPointIndex],
                    closestKitchenLine.Points.Next(closestPointIndex));
                var scaledVector = vector.ScaleVectorToAbsoluteLength(FurnitureLibrary.GetFurnitureWidth(FurnitureType.KitchenFridge)/2);
                var translationPoint = closestKitchenLine.Points[closestPointIndex].TranslatePoint(scaledVector);
                var fridgeTranslation = Geo.VectorTwoPoint(furnitureObject.BasePoint.ToIntPoint(), translationPoint);
                furnitureObject.Translate(fridgeTranslation);
            }
            else if (furniturePoint.SnapToWall && translateFromWall)
            {
                // A living room snaps to its representation boundary: the one without the hallway
                // when the plan is not from the library, the one with it otherwise. Fridges never
                // take this branch.
                if (room.RoomFunction == "Living")
                {
                    var livingroom = room as LivingRoom;
                    if (!plan.Meta.FromLibrary)
                        furnitureObject.SnapToWall(livingroom, livingroom.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls, totalRotation);
                    else
                        furnitureObject.SnapToWall(livingroom, livingroom.LivingRepresentation.BoundaryWithNonRoomWalls, totalRotation);
                }
                else
                {
                    furnitureObject.SnapToWall(room, room.Boundary, totalRotation);
                }
            }
            furnitureObject.RoomIndex = Array.IndexOf(plan.Rooms, room);
            FurniturePoints.Add(furnitureObject);
        }

        /// <summary>
        /// Lazily yields hanger lines along a closet rail: each is a copy of a short line across
        /// the rail, stepped every 100 along it from 100 to the length minus 100.
        /// </summary>
        private IEnumerable<PFLine> MakeHangers(PFLine centerLineCloset)
        {
            // Rotate(1, Math.PI / 2) turns the copy a quarter turn; it is then moved back by half
            // of its own direction vector, with each coordinate halved in integers.
            var firstHanger = centerLineCloset.DeepCopy();
            firstHanger.Rotate(1, Math.PI / 2);
            var centerLineTranslation = firstHanger.ToVector();
            centerLineTranslation.X /= -2;
            centerLineTranslation.Y /= -2;
            firstHanger.Translate(centerLineTranslation);
            var lengthCenterLine = (long)centerLineCloset.Length();
            // The crossing copy has the rail's length, so trimming length / 2 - 200 from each end
            // leaves 400; e.g. a 2000 rail gives cutBoth 800.
            var cutBoth = lengthCenterLine / 2 - 200;
            firstHanger.Extend(-cutBoth, -cutBoth);
            var vectorCenterLine = centerLineCloset.ToVector();
            const int cap = 100;
            // Example: a 2000 rail gives positions 100 to 1900, which is 19 hangers with
            // hangerIndex 0 to 18.
            for (double i = cap, hangerIndex = 0; i <= lengthCenterLine - cap; i += 100, hangerIndex++)
            {
                var hanger = firstHanger.DeepCopy();
                hanger.Translate(vectorCenterLine.ScaleVectorToAbsoluteLength(i));
                // Indices 1, 5, 9, 13 and 17 tilt one way; indices with remainder 1 mod 7 tilt the
                // other, but 1 is already taken above, so in the example only 8 and 15 do.
                if (hangerIndex % 4 == 1) // 6 degree angle
                    hanger.Rotate(hanger.Centroid(), Math.PI / 30);
                else if (hangerIndex % 7 == 1) // 6 degree angle
                    hanger.Rotate(hanger.Centroid(), -Math.PI / 30);
                yield return hanger;
            }
        }
    }
}
