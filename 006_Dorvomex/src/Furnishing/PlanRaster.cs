/*
 * Rasterizes a plan into nine-channel matrices at four grid sizes, caching one per size, and cuts
 * patches from them for room classification and door placement, both at inference and for training
 * data. SetPlan must bind a plan before GetPlanRaster; rasters are built lazily with walls,
 * facades and entrance, while the room channel is painted per room and cleared again, and
 * FillRasterForDoorPlacing adds circulation, living and door options. CreateRoomRaster paints one
 * room, slices a 16 by 16 patch of the first six channels around it and resets the room channel,
 * so one cached raster serves every room. The door methods extend short door lines to one cell,
 * thicken them, and yield one labelled patch per covered cell.
 */
using Geometry;
using ML;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Data;
using Dorvomex.ClassificationRooms;
using Dorvomex.DoorPlacing;
using Dorvomex.Entities;
using Utils;
using Dorvomex.Settings;
using Dorvomex.Utils;

namespace Dorvomex.Furnishing
{
    public class PlanRaster
    {
        /// <summary>
        /// Cell margin passed to every fill and coordinate lookup; CreatePlanRaster adds 64, twice
        /// this value, to each side length.
        /// </summary>
        public const int padding = 32;

        public Matrix[] PlanRasters { get; set; }
        /// <summary>
        /// Cell sizes in plan units, indexed 0 to 3 by every gridSizeIndex parameter; PlanRasters
        /// holds one cached matrix per entry.
        /// </summary>
        public readonly int[] gridSizes = { 200, 400, 800, 1600 };
        /// <summary>
        /// Only rooms with these six functions become room-classification training points, and the
        /// one-hot label is cut to this count.
        /// </summary>
        readonly HashSet<string> toLearn = new HashSet<string>{ "Circulation", "Living", "Bed", "Bath", "WC", "Storage" };

        #region Fields
        /// <summary>
        /// Half-width of a room-classification slice, giving the 16 by 16 patches declared in
        /// CreateDataPointRoomClassification.
        /// </summary>
        private const int radius = 8;

        /// <summary>
        /// Channel order inside each raster; the nine indices match the listing above
        /// CreateTrainingDataDoorsPatch.
        /// </summary>
        private const int channelIndexInternalWall = 0;
        private const int channelIndexBackWall = 1;
        private const int channelIndexFacade = 2;
        public const int channelIndexPlanEntrance = 3;
        public const int channelIndexNonRoomWall = 4;
        public const int channelIndexRoom = 5;
        public const int channelIndexEmpty = 6;
        public const int channelIndexCirculation = 7;
        public const int channelIndexLiving = 8;
        public const int channels = 9;
        /// <summary>
        /// Room-classification slices take this many channels starting at channel 0, so they end at
        /// the room channel and leave out door options, circulation and living.
        /// </summary>
        public const int channelsRoomClassification = 6;

        #endregion
        Plan plan;

        #region Constructors
        /// <summary>
        /// Leaves the plan unset; GetPlanRaster throws until CreatePlanRasters,
        /// CreateTrainingDataPlan or FillRasterForDoorPlacing has bound one.
        /// </summary>
        public PlanRaster()
        {

        }
        public PlanRaster(Plan plan)
        {
            SetPlan(plan);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Builds all four rasters at once instead of on first request.
        /// </summary>
        public void CreatePlanRasters(Plan plan)
        {
            SetPlan(plan);
            for (int i = 0; i < gridSizes.Length; i++)
                GetPlanRaster(i);
        }

        /// <summary>
        /// It checks first if the plan raster exists. If not, it creates it and stores it in the array.
        /// </summary>
        public Matrix GetPlanRaster(int gridSizeIndex)
        {
            if (plan == null) throw new InvalidOperationException("A plan must be assigned before creating a plan raster.");
            // Lazy cache: the raster for this grid size is built on first request and reused
            // afterwards.
            if (PlanRasters[gridSizeIndex] is null) CreatePlanRaster(gridSizeIndex);
            return PlanRasters[gridSizeIndex];
        }

        /// <summary>
        /// Ensure the plan and raster array are initialized.
        /// </summary>
        private void SetPlan(Plan plan)
        {
            if (plan == null) throw new ArgumentNullException(nameof(plan));
            // Re-binding the same plan keeps the cached rasters together with anything painted
            // into them since; a different plan drops them all.
            if (this.plan == plan && PlanRasters != null) return; // no need to reinitialize if already set

            this.plan = plan;
            PlanRasters = new Matrix[gridSizes.Length];
        }

        /// <summary>
        /// Create the plan raster for one grid size and fill it with the plan's walls, facades and entrance.
        /// </summary>
        private void CreatePlanRaster(int gridSizeIndex)
        {
            int gridSize = gridSizes[gridSizeIndex];
            // Side length in cells, by integer division: a bounding box whose larger side is 12000
            // at grid 200 gives 60 + 64 = 124, so a 124 by 124 raster with nine channels.
            int size = (int)plan.Boundary.MakeBoundingBox().MaxSize() / gridSize + 64;
            PlanRasters[gridSizeIndex] = new Matrix(new[] { size, size, channels });

            FillPlanRaster(plan, gridSizeIndex);
        }

        private void FillPlanRaster(Plan plan, int gridSizeIndex)
        {
            int gridSize = gridSizes[gridSizeIndex];
            // Walls are thickened with the current grid size as argument before filling, so their
            // width follows the resolution.
            IEnumerable<PFPolygon> internalWalls = plan.InteriorWall.Select(w => w.ThickenAndExtend(gridSize));
            Raster.Fill2D(PlanRasters[gridSizeIndex], gridSize, padding, internalWalls, PlanRaster.channelIndexInternalWall, 1);
            IEnumerable<PFPolygon> nonRoomWalls = plan.NonRoomWall.Select(w => w.ThickenAndExtend(gridSize));
            Raster.Fill2D(PlanRasters[gridSizeIndex], gridSize, padding, nonRoomWalls, PlanRaster.channelIndexNonRoomWall, 1);
            // Back walls and facades are polylines, exploded into single segments so each segment
            // is thickened on its own.
            IEnumerable<PFPolygon> backWall = plan.BackWall.SelectMany(b => b.ExplodeToLines()).Select(l => l.ThickenAndExtend(gridSize));
            Raster.Fill2D(PlanRasters[gridSizeIndex], gridSize, padding, backWall, PlanRaster.channelIndexBackWall, 1);
            IEnumerable<PFPolygon> facades = plan.Facades.SelectMany(b => b.ExplodeToLines()).Select(l => l.ThickenAndExtend(gridSize));
            Raster.Fill2D(PlanRasters[gridSizeIndex], gridSize, padding, facades, PlanRaster.channelIndexFacade, 1);
            // The plan entrance becomes a small square around its point, sized from half the grid
            // size.
            PFPolygon entrance = Geo.RectangleFromCenter(plan.Entrance.Point.ToIntPoint(), gridSize / 2);
            Raster.Fill2D(PlanRasters[gridSizeIndex], gridSize, padding, entrance, PlanRaster.channelIndexPlanEntrance, 1);
        }

        /// <summary>
        /// For 1 layout -> one training point per room with a learned function for the room classifier.
        /// Everything is created from scratch in this method.
        /// </summary>
        public IEnumerable<DataPoint> CreateTrainingDataPlan(Plan plan)
        {
            // An iterator: nothing here, not even the null check in SetPlan, runs until the caller
            // enumerates the result.
            SetPlan(plan);
            int roomIndex = 0;
            for (; roomIndex < plan.Rooms.Length; roomIndex++)
            {
                Room room = plan.Rooms[roomIndex];
                if (toLearn.Contains(room.RoomFunction))
                {
                    yield return CreateDataPointRoomClassification(plan, room, roomIndex);
                }
            }
        }

        private DataPoint CreateDataPointRoomClassification(Plan plan, Room room, int i)
        {
            // Concatenates the patches of all four grid sizes; 6 channels of 16 by 16 is 1536
            // bytes each, 6144 in all, the shape declared below.
            List<byte> bytes = new List<byte>();
            for (int gridSizeIndex = 0; gridSizeIndex < gridSizes.Length; gridSizeIndex++)
            {
                var matrix = CreateRoomRaster(room.Boundary, gridSizeIndex);
                bytes.AddRange(ToBoolBytes(matrix.Values));
            }

            DataElement room4DFeatures = new DataElement(bytes.ToArray(), new[] { gridSizes.Length, PlanRaster.channelsRoomClassification, 16, 16 });
            // Meta bytes are truncated: for 5 rooms and index 2, 0.3125 × 255 = 79.69 gives 79 and
            // 0.5 × 255 = 127.5 gives 127.
            DataElement metaRoom = new DataElement(CreateMetaRoom(plan.Rooms.Length, i).Select(m => (byte)(m * 255)).ToArray());
            List<byte> desiredOutputs = Common.OneHotToByte(room.RoomFunction, RoomFunctions.Known).ToList();
            Common.Cap(desiredOutputs, toLearn.Count); // ensure the array is not too long, there are more known room types now than the classes we are learning
            DataElement classType = new DataElement(desiredOutputs.ToArray());
            return new DataPoint(room4DFeatures, metaRoom, classType);
        }

        /// <summary>
        /// Room count scaled by 16 and room position scaled to 0..1: for 5 rooms, index 4 gives
        /// [0.3125, 1.0]. With one room the second value divides zero by zero and is NaN.
        /// </summary>
        public double[] CreateMetaRoom(int roomCount, int roomIndex)
        {
            return new[] {
                    roomCount / 16.0,
                    roomIndex / (double)(roomCount-1)  // no index is equal to the roomcount.
            };
        }

        /// <summary>
        /// The room is painted into the shared cached raster, the patch is taken, and the room
        /// channel is reset to 0 so the next room's patch does not show this room.
        /// </summary>
        public Matrix CreateRoomRaster(PFPolygon roomPolygon, int gridSizeIndex)
        {
            int gridSize = gridSizes[gridSizeIndex];
            Matrix planRaster = GetPlanRaster(gridSizeIndex);
            Raster.Fill2D(planRaster, gridSize, padding, roomPolygon, PlanRaster.channelIndexRoom, 1);

            PFPolygon square = Geo.RectangleFromCenter(roomPolygon.MakeBoundingBox().Centroid(), gridSize / 2);
            // The patch centre is the first raster cell inside a square around the centre of the
            // room's bounding box; for an L-shaped room this point can lie outside the room
            // itself.
            Tuple<int, int> roomPatchCenter = Raster.GetCoordinatesInPolygon(gridSize, padding, polygon: square).ToList()[0];
            Matrix matrix = planRaster.Get2DSliceFromCenter(roomPatchCenter.Item1, roomPatchCenter.Item2, PlanRaster.radius, channelIndexInternalWall, channelsRoomClassification);
            Raster.Fill2D(planRaster, gridSize, padding, roomPolygon, PlanRaster.channelIndexRoom, 0.0);
            return matrix;
        }

        /// <summary>
        /// Converts an array of 0-1 doubles into bytes.
        /// </summary>
        public static byte[] ToBoolBytes(double[] values)
        {
            byte[] result = new byte[values.Length];
            for (int i = 0; i < values.Length; i++)
                result[i] = Common.ToRoundedByte(values[i]);
            return result;
        }
        #endregion

        #region Training data doors - Training data patch
        /// <summary>
        /// For every room with an entrance, yields one training point per raster cell covered by its door options:
        /// the plan patch around the cell, the door meta and whether the cell holds the actual entrance.
        /// </summary>

        //channel0: internal walls from plan
        //channel1: back walls from plan
        //channel2: Facades from plan
        //channel3: PlanEntrance from plan
        //channel4: non-room-created walls from plan
        //channel5: room
        //channel6: door options
        //channel7: circulation
        //channel8: living
        public IEnumerable<byte[]> CreateTrainingDataDoorsPatch(Plan plan)
        {

            // Door training works at grid index 1 (400 units) with 12 by 12 patches over all nine
            // channels.
            int gridSizeIndex = 1;
            int radiusPatch = 6;

            // Binds the plan and paints circulation, living and the door options of rooms that
            // have an entrance before any room is visited.
            FillRasterForDoorPlacing(plan, gridSizeIndex, true);
            Matrix planRaster = GetPlanRaster(gridSizeIndex);
            for (int roomIndex = 0; roomIndex < plan.Rooms.Length; roomIndex++)
            {
                // The plan's entrance room and rooms with no entrance give no points.
                if (roomIndex == plan.EntranceRoomIndex) continue;
                if (plan.Rooms[roomIndex].Entrance == null) continue;
                Room room = plan.Rooms[roomIndex];
                Raster.Fill2D(planRaster, gridSizes[gridSizeIndex], padding, room.Boundary, channelIndexRoom, 1);
                List<PFLine> doorLines = room.DoorDesigner.DoorOptions.Select(o => o.Line).ToList();
                if (!doorLines.Any()) continue;
                List<PFLine> doorLinesExtended = EnsureDoorLineLength(doorLines, gridSizeIndex);
                var doorOptionPolygons = doorLinesExtended.Select(l => l.Thicken(gridSizes[gridSizeIndex])).ToList();
                // The positive cell is the first cell of a square around the room's actual
                // entrance point.
                PFPolygon patchTrue = Geo.RectangleFromCenter(plan.Rooms[roomIndex].Entrance.Point.ToIntPoint(), gridSizes[gridSizeIndex] / 2);
                Tuple<int, int> coordinateTrue = Raster.GetCoordinatesInPolygon(gridSizes[gridSizeIndex], padding, patchTrue).First();

                for (int lineIndex = 0; lineIndex < doorOptionPolygons.Count; lineIndex++)
                {
                    PFPolygon patch = doorOptionPolygons[lineIndex];
                    // Every cell under the thickened door option is a sample; a cell under two
                    // overlapping options is yielded once for each.
                    IEnumerable<Tuple<int, int>> rasterCoordinates = Raster.GetCoordinatesInPolygon(gridSizes[gridSizeIndex], padding, patch);

                    foreach (Tuple<int, int> coordinate in rasterCoordinates)
                    {
                        yield return CreateDataPointDoorOption(gridSizeIndex, coordinate, radiusPatch, room, lineIndex, coordinateTrue);
                    }

                }
                // Clears this room from the room channel before the next room is painted.
                Raster.Fill2D(planRaster, gridSizes[gridSizeIndex], padding, room.Boundary, channelIndexRoom, 0);
            }
        }

        private byte[] CreateDataPointDoorOption(int gridSizeIndex, Tuple<int, int> coordinate, int radiusPatch, Room room, int lineIndex, Tuple<int, int> coordinateTrue)
        {

            // Patch of all nine channels around the cell, declared as 9 × 12 × 12 = 1296 bytes.
            DataElement planPatch = new DataElement(GetPlanRaster(gridSizeIndex).Get2DSliceFromCenter(coordinate.Item1, coordinate.Item2, radiusPatch, channelIndexInternalWall, channels).ToByteArray(), new[] { channels, radiusPatch * 2, radiusPatch * 2 });
            // Meta is the one-hot of the room's function followed by the one-hot of the function
            // it connects to, twice the length of RoomFunctions.Known.
            DataElement meta = new DataElement(Common.ToByteArray(DoorMeta(room.RoomFunction, room.DoorDesigner.DoorOptions[lineIndex].ConnectingRoomFunction)));
            // Label is 1 only when the sample cell is the entrance cell found above, else 0.
            DataElement placeFlag = new DataElement((coordinate.Item1 == coordinateTrue.Item1 && coordinate.Item2 == coordinateTrue.Item2) ? (byte)1 : (byte)0);
            return new DataPoint(planPatch, meta, placeFlag).ToArray();
        }

        internal double[] DoorMeta(string roomFunction, string connectingRoomFunction)
        {
            string[] known = RoomFunctions.Known;
            List<double> result = Common.OneHot(roomFunction, known).ToList();
            result.AddRange(Common.OneHot(connectingRoomFunction, known));
            return result.ToArray();

        }
        #endregion


        /// <summary>
        /// Gathers extended door lines of every room except the entrance room and rooms without
        /// door options; with makeData, rooms without an entrance are skipped too.
        /// </summary>
        public List<PFLine> AllDoorLinesExtended(Plan plan, int gridSizeIndex, bool makeData)
        {

            List<PFLine> doorLines = new List<PFLine>();
            for (int roomIndex = 0; roomIndex < plan.Rooms.Length; roomIndex++)
            {
                if (roomIndex == plan.EntranceRoomIndex) continue;
                Room room = plan.Rooms[roomIndex];
                if (makeData && room.Entrance == null) continue;
                List<PFLine> roomLines = room.DoorDesigner.DoorOptions.Select(o => o.Line).ToList();
                if (!roomLines.Any()) continue;
                doorLines.AddRange(EnsureDoorLineLength(roomLines, gridSizeIndex));
            }
            return doorLines;
        }

        /// <summary>
        /// Copies the door lines, extending every line shorter than the grid size to that length.
        /// </summary>
        public List<PFLine> EnsureDoorLineLength(List<PFLine> doorLines, int gridSizeIndex)
        {
            // Works on deep copies, leaving the rooms' own lines untouched. A 250-long line at
            // grid 400 has delta 150 and is extended by 75 at each end to 400; lines already at
            // least 400 long pass unchanged.
            List<PFLine> response = new List<PFLine>();
            for (int k = 0; k < doorLines.Count(); k++)
            {
                PFLine line = doorLines[k].DeepCopy();
                if (line.Length() < gridSizes[gridSizeIndex])
                {
                    double delta = gridSizes[gridSizeIndex] - line.Length();
                    line.Extend((long)delta / 2, (long)delta / 2);
                }
                response.Add(line);
            }
            return response; ;
        }

        /// <summary>
        /// Fill the channels needed for door placing.
        /// </summary>
        public void FillRasterForDoorPlacing(Plan plan, int gridSizeIndex, bool onlyRoomsWithDoors = false)
        {
            SetPlan(plan);
            Matrix planRaster = GetPlanRaster(gridSizeIndex);
            // Circulation and living rooms are picked by their RoomFunction string and filled into
            // their own channels.
            Raster.Fill2D(planRaster, gridSizes[gridSizeIndex], padding, plan.Rooms.Where(rm => rm.RoomFunction == "Circulation").Select(c => c.Boundary), PlanRaster.channelIndexCirculation, 1);
            Raster.Fill2D(planRaster, gridSizes[gridSizeIndex], padding, plan.Rooms.Where(rm => rm.RoomFunction == "Living").Select(c => c.Boundary), PlanRaster.channelIndexLiving, 1);
            List<PFLine> doorLines = AllDoorLinesExtended(plan, gridSizeIndex, onlyRoomsWithDoors);
            IEnumerable<PFPolygon> doorOptionPolygons = doorLines.Select(l => l.Thicken(gridSizes[gridSizeIndex]));
            // Door option strips go into channelIndexEmpty, channel 6, which the listing above
            // names door options. These fills only set cells to 1 and nothing here clears them, so
            // they stay in the cached raster for this plan.
            Raster.Fill2D(planRaster, gridSizes[gridSizeIndex], padding, doorOptionPolygons, PlanRaster.channelIndexEmpty, 1);
        }
    }

}
