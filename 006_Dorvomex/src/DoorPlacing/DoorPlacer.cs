/*
 * Places one door per room of a plan and records it as the room's Entrance and
 * PreferredDoorOptionIndex. Door options are built for every room except the entrance room. Each
 * room's candidates are then scored by a ranker when one loads, or else by a neural network that
 * reads raster patches. SetBestDoor picks the winning option and candidate from those scores. Two
 * passes then rework bath doors: one spreads baths that share a bed, and the other gives at least
 * one bath a door to a public room when there are more beds than baths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ClipperLib;
using Geometry;
using ML.NeuralNetwork;
using Utils;
using Dorvomex.DoorPlacing.PlacePoint;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.DoorPlacing;
using Dorvomex.Settings;
using Dorvomex.Utils;
using Room = Dorvomex.Entities.Room;


namespace Dorvomex.DoorPlacing
{
    public static class DoorPlacer
    {
        /// <summary>
        /// Cached network, loaded on first use by Model().
        /// </summary>
        static NeuralNetwork _model;
        static DoorRanker _ranker;
        /// <summary>
        /// Records that a ranker load was tried, so a null ranker is also cached and the file is
        /// not read again.
        /// </summary>
        static bool _rankerLoaded;

        /// <summary>
        /// Deserializes the predictor from the model directory on the first call and reuses it
        /// afterwards; if deserialization gives null, the next call tries again.
        /// </summary>
        static NeuralNetwork Model()
        {
            string doorPredictorModel = "door_predictor.json";
            if (_model == null)
            {
                _model = IO.DeserializedObjectFromFilePath<NeuralNetwork>(Settings.HP.modelDirectory + doorPredictorModel, true);
            }

            return _model;
        }

        /// <summary>
        /// Loads the ranker once. A null result makes both Compute overloads fall back to the
        /// raster and network path.
        /// </summary>
        static DoorRanker Ranker()
        {
            if (!_rankerLoaded)
            {
                _ranker = DoorRanker.Load(HP.modelDirectory + "door_ranker.json");
                _rankerLoaded = true;
            }

            return _ranker;
        }

        /// <summary>
        /// Runs both bath passes after every room has a door. Their order matters:
        /// MakeAtLeastOneBathPublic reads preferred options that
        /// CheckIfMultipleBathsConnectToSameBed may just have changed.
        /// </summary>
        public static void Compute(Plan plan)
        {
            ComputeDoorOptions(plan);

            if (Ranker() != null)
            {
                var geometry = new DoorGeometry(plan);
                for (var planRoomIndex = 0; planRoomIndex < plan.Rooms.Length; planRoomIndex++)
                {
                    PlaceDoorRoomRanked(plan, planRoomIndex, geometry);
                }
            }
            else
            {
                // The raster must be filled for grid size 1 before PlaceDoorRoom reads patches
                // from it.
                plan.Raster.FillRasterForDoorPlacing(plan, 1, false);

                PlaceDoorsPatch(plan);
            }

            CheckIfMultipleBathsConnectToSameBed(plan);
            MakeAtLeastOneBathPublic(plan);
        }

        /// <summary>
        /// Uses grid size index 1 and a patch radius of 6, the same values as the single-room
        /// Compute.
        /// </summary>
        static void PlaceDoorsPatch(Plan plan)
        {
            int gridSizeIndex = 1;
            int radius = 6;
            for (var planRoomIndex = 0; planRoomIndex < plan.Rooms.Length; planRoomIndex++)
            {
                PlaceDoorRoom(plan, planRoomIndex, gridSizeIndex, radius);
            }
        }

        /// <summary>
        /// Rooms without door options return early, so their Entrance is left as it was.
        /// </summary>
        static void PlaceDoorRoomRanked(Plan plan, int roomIndex, DoorGeometry geometry)
        {
            var room = plan.Rooms[roomIndex];
            if (roomIndex == plan.EntranceRoomIndex)
            {
                SetPlanEntranceToRoomEntrance(plan, room);
                return;
            }

            if (!room.DoorDesigner.DoorOptions.Any())
                return;

            // The ranker fills each option's Candidates, which SetBestDoor then reads.
            Ranker().AddCandidates(plan, roomIndex, geometry);

            SetBestDoor(plan, room);
        }

        /// <summary>
        /// Scores raster cells near each door option line with the network. The candidates are
        /// stored on the option whose line is nearest, and then the best door is chosen.
        /// </summary>
        static void PlaceDoorRoom(Plan plan, int roomIndex, int gridSizeIndex, int radius)
        {
            var room = plan.Rooms[roomIndex];
            if (roomIndex == plan.EntranceRoomIndex)
            {
                SetPlanEntranceToRoomEntrance(plan, room);
                return;
            }

            var doorOptionLines = room.DoorDesigner.DoorOptions.Select(o => o.Line).ToList();
            if (!doorOptionLines.Any())
                return;

            var isInwardFacingDoor = CustomSettingsPresenter.CustomSettings.InwardFacingDoor(room.RoomFunction);

            // With a single option on a line of length 400 or less, scoring is skipped. The door
            // goes at the line's centroid with probability 1, and that candidate is added so the
            // later bath passes still find one.
            if (doorOptionLines.Count == 1)
            {
                room.DoorDesigner.PreferredDoorOptionIndex = 0;

                if (doorOptionLines[0].Length() <= 400)
                {
                    int r = room.DoorDesigner.DoorOptions[0].IndexConnectingRoom;
                    var poly = isInwardFacingDoor ? room.Boundary : plan.Rooms[r].Boundary;
                    room.Entrance = new DoorPoint(doorOptionLines[0].Centroid(), poly, isInwardFacingDoor, DoorType(room));
                    room.DoorDesigner.PreferredDoorOption().Candidates.Add(new DoorCandidate(room.Entrance.Point, 1));
                    return;
                }
            }

            var raster = plan.Raster;
            var planRaster = raster.GetPlanRaster(gridSizeIndex);
            // Marks the room's own cells in the plan raster so the patches show the room. The call
            // at the end repeats this with 0 in place of 1.
            Raster.Fill2D(planRaster, raster.gridSizes[gridSizeIndex], PlanRaster.padding, room.Boundary, 5, 1);

            // Extended lines keep the order of doorOptionLines, and AddCandidate relies on that to
            // use one index for the extended lines, the original lines and DoorOptions.
            var doorLinesExtended = raster.EnsureDoorLineLength(doorOptionLines, gridSizeIndex);

            // Each extended line is thickened by one grid cell, and the grid cells inside these
            // shapes become the candidates.
            var tolerances = doorLinesExtended.Select(l => l.Thicken(raster.gridSizes[gridSizeIndex]));

            var candidates = Raster.GetCoordinatesInPolygon(raster.gridSizes[gridSizeIndex],
                PlanRaster.padding, tolerances).ToList();

            for (int i = 0; i < candidates.Count; i++)
            {
                AddCandidate(raster, gridSizeIndex, radius, candidates, i, doorLinesExtended, room, doorOptionLines);
            }

            if (!candidates.Any())
                return;

            SetBestDoor(plan, room);

            Raster.Fill2D(planRaster, raster.gridSizes[gridSizeIndex], PlanRaster.padding, room.Boundary, 5, 0);
        }

        /// <summary>
        /// If the room is Living and some option into the entrance room has candidates, only those
        /// options compete. Otherwise all options compete. An option's score is its highest
        /// candidate probability, and OrderBy(...).Last() gives ties to the option that comes later
        /// in the list.
        /// </summary>
        static void SetBestDoor(Plan plan, Room room)
        {
            var doorOptions = room.DoorDesigner.DoorOptions;

            

            // Check if room is living AND if there is a door option that connects to entrance room.
            // If both are true, then the door option should be the MAX Probability of the candidates of the doorOptions connecting to the entrance room
            bool roomIsLiving = room.RoomFunction == RoomFunctions.Living;
            // A living room prefers a door into the entrance room whenever one with candidates
            // exists, even if another option scores higher.
            var optionsConnectingEntranceRoom = doorOptions
                .Where(option => option.IndexConnectingRoom == plan.EntranceRoomIndex && option.Candidates.Any()).ToList();
            if (roomIsLiving && optionsConnectingEntranceRoom.Any())
            {
                // For each option the highest candidate probability is taken, and the option with
                // the largest value wins. Options without candidates are not considered.
                room.DoorDesigner.PreferredDoorOptionIndex = doorOptions.IndexOf(optionsConnectingEntranceRoom
                    .OrderBy(d => d.Candidates.MaxIfAny(c => c.Probability)).Last());
            }
            else
            {
                room.DoorDesigner.PreferredDoorOptionIndex = doorOptions
                    .IndexOf(doorOptions.OrderBy(d => d.Candidates.MaxIfAny(c => c.Probability)).Last());
            }



            // Inward-facing rooms use their own boundary for the door. Otherwise the boundary of
            // the room the door leads into is used.
            bool isInwardFacingDoor = CustomSettingsPresenter.CustomSettings.InwardFacingDoor(room.RoomFunction);
            var poly = isInwardFacingDoor
                ? room.Boundary
                : plan.Rooms[room.DoorDesigner.PreferredDoorOption().IndexConnectingRoom].Boundary;
            // The door sits at the highest-probability candidate of the chosen option.
            var c = room.DoorDesigner.PreferredDoorOption().Candidates.OrderBy(c => c.Probability).Last();
            room.Entrance = new DoorPoint(c.Point, poly, isInwardFacingDoor, DoorType(room));
        }

        /// <summary>
        /// Fuse box rooms get a MiniDoor and every other function gets a normal Door.
        /// </summary>
        static FurnitureType DoorType(Room room)
        {
            return room.RoomFunction == RoomFunctions.FuseBox
                ? FurnitureType.MiniDoor
                : FurnitureType.Door;
        }

        /// <summary>
        /// Converts the grid cell to plan coordinates and assigns it to the nearest extended line;
        /// on equal distances the earlier line wins. The scored point is then mapped onto the
        /// original line with CPPoint. Lines of length 400 or less snap to their centroid, so all
        /// their candidates share one point but keep their own probabilities.
        /// </summary>
        static void AddCandidate(PlanRaster raster, int gridSizeIndex, int radius,
            List<Tuple<int, int>> candidates, int i, List<PFLine> doorLinesExtended, Room room, List<PFLine> doorLines)
        {
            var candidate = candidates[i];
            var candidatePoint = Raster.FromGridCoordinates(candidate.Item1, candidate.Item2, PlanRaster.padding, raster.gridSizes[gridSizeIndex]);
            int indexDoorLine = doorLinesExtended.IndexOf(doorLinesExtended.OrderBy(o => o.Distance(candidatePoint)).First());
            var p = GetProbability(raster, gridSizeIndex, radius, room, candidate, indexDoorLine);
            var cp = doorLines[indexDoorLine].CPPoint(candidatePoint);
            if (doorLines[indexDoorLine].Length() <= 400)
            {
                cp = doorLines[indexDoorLine].Centroid();
            }

            room.DoorDesigner.DoorOptions[indexDoorLine].Candidates.Add(new DoorCandidate(cp.ToPFPoint(), p));
        }

        /// <summary>
        /// The network gets an "image" patch centred on the cell, sliced with radius and the fixed
        /// arguments 0 and 9. It also gets a "meta" vector from the room's function and the
        /// connecting room's function. The first value of the first output is used as the
        /// probability.
        /// </summary>
        static double GetProbability(PlanRaster raster, int gridSizeIndex, int radius, Room room,
            Tuple<int, int> candidate, int indexDoorLine)
        {
            var image = raster.GetPlanRaster(gridSizeIndex).Get2DSliceFromCenter(candidate.Item1, candidate.Item2, radius, 0, 9);
            double[] meta = raster.DoorMeta(room.RoomFunction, room.DoorDesigner.DoorOptions[indexDoorLine].ConnectingRoomFunction);
            var metaMatrix = new Matrix(meta, meta.Length);
            var input = new Dictionary<string, Matrix> { { "image", image }, { "meta", metaMatrix } };
            return Model().PassForward(input).First().Value.Values[0];
        }

        /// <summary>
        /// The entrance room always takes option index 0 and uses the plan's entrance point and
        /// mirroring as its door.
        /// </summary>
        static void SetPlanEntranceToRoomEntrance(Plan plan, Room room)
        {
            room.DoorDesigner.PreferredDoorOptionIndex = 0;
            room.Entrance = new DoorPoint(plan.Entrance.Point, true, plan.Entrance.Mirrored, FurnitureType.DoorEntrance);
        }

        /// <summary>
        /// The entrance room is skipped, so its DoorOptions keep whatever they held before.
        /// </summary>
        public static void ComputeDoorOptions(Plan plan)
        {
            for (var planRoomIndex = 0; planRoomIndex < plan.Rooms.Length; planRoomIndex++)
            {
                if (planRoomIndex == plan.EntranceRoomIndex)
                    continue;

                var room = plan.Rooms[planRoomIndex];
                room.DoorDesigner.DoorOptions = MakeDoorOptions.Compute(plan, room, planRoomIndex).ToList();
            }
        }

        /// <summary>
        /// Recomputes options for every room but places a door only for roomIndex, and neither bath
        /// pass runs. It returns true on both paths.
        /// </summary>
        public static bool Compute(Plan plan, int roomIndex)
        {
            ComputeDoorOptions(plan);

            if (Ranker() != null)
            {
                PlaceDoorRoomRanked(plan, roomIndex, new DoorGeometry(plan));
                return true;
            }

            plan.Raster.FillRasterForDoorPlacing(plan, 1, false);
            int gridSizeIndex = 1;
            int radius = 6;
            PlaceDoorRoom(plan, roomIndex, gridSizeIndex, radius);
            return true;
        }


        /// <summary>
        /// Does nothing when beds do not outnumber baths. For example, 2 beds and 2 baths returns,
        /// while 3 beds and 2 baths goes on.
        /// </summary>
        static void MakeAtLeastOneBathPublic(Plan plan)
        {
            if (plan.Rooms.Count(r => r.RoomFunction == RoomFunctions.Bed) <= plan.Rooms.Count(r => r.RoomFunction == RoomFunctions.Bath))
                return;

            // Also does nothing if any non-entrance bath with options already prefers an option
            // whose connecting room function is public.
            if (plan.Rooms.Where((r, index) => index != plan.EntranceRoomIndex && r.RoomFunction == RoomFunctions.Bath && r.DoorDesigner.DoorOptions.Any()).Any(r => Furnish.publicRoomFunctions.Contains(r.DoorDesigner.PreferredDoorOption().ConnectingRoomFunction))) 
                return;

            // Searches every bath option that has candidates and leads to a public room function.
            // It keeps the one with the highest best-candidate probability, and on equal values
            // the first one found stays.
            double doorProbability = double.MinValue;
            int bestRoom = -1;
            int bestRoomDoorOptionIndex = -1;
            for (int planRoomIndex = 0; planRoomIndex < plan.Rooms.Length; planRoomIndex++)
            {
                var room = plan.Rooms[planRoomIndex];
                if (room.RoomFunction != RoomFunctions.Bath) continue;
                for (int i = 0; i < room.DoorDesigner.DoorOptions.Count; i++)
                {
                    if (!room.DoorDesigner.DoorOptions[i].Candidates.Any() ||
                        !Furnish.publicRoomFunctions.Contains(room.DoorDesigner.DoorOptions[i].ConnectingRoomFunction)) continue;
                    double p = room.DoorDesigner.DoorOptions[i].Candidates.Max(c => c.Probability);
                    if (p <= doorProbability) continue;
                    doorProbability = p;
                    bestRoom = planRoomIndex;
                    bestRoomDoorOptionIndex = i;
                }
            }

            if (bestRoom == -1)
                return;
            plan.Rooms[bestRoom].DoorDesigner.PreferredDoorOptionIndex = bestRoomDoorOptionIndex;

            var c = plan.Rooms[bestRoom].DoorDesigner.PreferredDoorOption().Candidates.OrderBy(c => c.Probability).Last();
            var isInwardFacingDoor = CustomSettingsPresenter.CustomSettings.InwardFacingDoor(plan.Rooms[bestRoom].RoomFunction);
            var poly = isInwardFacingDoor
                ? plan.Rooms[bestRoom].Boundary
                : plan.Rooms[plan.Rooms[bestRoom].DoorDesigner.PreferredDoorOption().IndexConnectingRoom].Boundary;
            // The door type is always Door here rather than DoorType(room).
            var doorPoint = new DoorPoint(c.Point, poly, isInwardFacingDoor, FurnitureType.Door);

            plan.Rooms[bestRoom].Entrance = doorPoint;
        }

        /// <summary>
        /// Groups baths by the bed that their preferred option connects to. In each group of two or
        /// more, at most one bath is moved to its strongest option that does not lead to that bed.
        /// </summary>
        static void CheckIfMultipleBathsConnectToSameBed(Plan plan)
        {
            var bedConnectingBaths = new DefaultDictionary<int, List<int>>();

            for (var planRoomIndex = 0; planRoomIndex < plan.Rooms.Length; planRoomIndex++)
            {
                Room room = plan.Rooms[planRoomIndex];

                if (room.RoomFunction != RoomFunctions.Bath) continue;
                if (room.DoorDesigner.DoorOptions.Count == 0) continue;
                if (room.DoorDesigner.PreferredDoorOption().ConnectingRoomFunction != RoomFunctions.Bed) continue;
                int bedIndex = room.DoorDesigner.PreferredDoorOption().IndexConnectingRoom;
                bedConnectingBaths[bedIndex].Add(planRoomIndex);
            }

            foreach (var listOfBathsPair in bedConnectingBaths)
            {
                if (listOfBathsPair.Value.Count <= 1)
                    continue;
                // The group is skipped when no bath in it has options leading to more than one
                // distinct room, since then no bath can move.
                var unique = listOfBathsPair.Value.Max(v => FindAmountOfUniqueConnectingRoomsOfAllOptions(plan.Rooms[v]));
                if (unique <= 1)
                    continue;

                // Example: baths A and B both prefer bed 3. A has bed 3 at 0.9 and a hall at 0.6,
                // and B has bed 3 at 0.8 and a corridor at 0.7. B then moves to the corridor,
                // because 0.7 is the best score that does not use bed 3.
                double doorProbability = double.MinValue;
                int bestRoom = -1;
                int bestDoorOption = 0;
                for (int i = 0; i < listOfBathsPair.Value.Count; i++)
                {
                    int bathIndex = listOfBathsPair.Value[i];
                    int amountOfDoorOptions = plan.Rooms[bathIndex].DoorDesigner.DoorOptions.Count;
                    // Baths with a single option cannot move and are skipped.
                    if (amountOfDoorOptions <= 1)
                        continue;
                    for (int j = 0; j < amountOfDoorOptions; j++)
                    {
                        if (!plan.Rooms[bathIndex].DoorDesigner.DoorOptions[j].Candidates.Any())
                            continue;
                        double p = plan.Rooms[bathIndex].DoorDesigner.DoorOptions[j].Candidates.Max(c => c.Probability);
                        if (p <= doorProbability || plan.Rooms[bathIndex].DoorDesigner.DoorOptions[j].IndexConnectingRoom == listOfBathsPair.Key)
                            continue;
                        doorProbability = p;
                        // bestRoom indexes the group list, not plan.Rooms, and is mapped back
                        // through listOfBathsPair.Value below.
                        bestRoom = i;
                        bestDoorOption = j;
                    }
                }

                if (bestRoom < 0) continue;
                
                int b = listOfBathsPair.Value[bestRoom];
                plan.Rooms[b].DoorDesigner.PreferredDoorOptionIndex = bestDoorOption;
                var c = plan.Rooms[b].DoorDesigner.PreferredDoorOption().Candidates.OrderBy(c => c.Probability).Last();
                var isInwardFacingDoor = CustomSettingsPresenter.CustomSettings.InwardFacingDoor(plan.Rooms[b].RoomFunction);
                var poly = isInwardFacingDoor
                    ? plan.Rooms[b].Boundary
                    : plan.Rooms[plan.Rooms[b].DoorDesigner.PreferredDoorOption().IndexConnectingRoom].Boundary;
                var doorPoint = new DoorPoint(c.Point,poly, isInwardFacingDoor, FurnitureType.Door);
                plan.Rooms[b].Entrance = doorPoint;
            }
        }

        /// <summary>
        /// Counts distinct connecting room indices, so two options into the same room count once.
        /// </summary>
        static int FindAmountOfUniqueConnectingRoomsOfAllOptions(Room room)
        {
            return room.DoorDesigner.DoorOptions.Select(o => o.IndexConnectingRoom).Distinct().Count();
        }
    }
}
