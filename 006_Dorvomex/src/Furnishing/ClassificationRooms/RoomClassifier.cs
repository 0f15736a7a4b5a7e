/*
 * Labels every room of a plan with a room function. For each room it asks the shared PlanRaster
 * for one room patch per grid size, names them image_s to image_xl, adds a two-value meta vector
 * of room count and room position, and runs the network once per room. The per-room probability
 * arrays, in room order, go to OverrideHeuristics.Compute, which returns the final labels. A plan
 * with a single room skips the network and is labelled Living.
 */
using ML.NeuralNetwork;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Utils;
using Dorvomex.ClassificationRooms;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Settings;

namespace Dorvomex.Furnishing.ClassificationRooms
{
    public class RoomClassifier
    {
        readonly Plan plan;
        readonly PlanRaster raster;
        /// <summary>
        /// Static, so the network is read from room_classifier.json under HP.modelDirectory once,
        /// when the class is first used, and every instance shares it.
        /// </summary>
        static readonly NeuralNetwork model = global::Utils.IO.DeserializedObjectFromFilePath<NeuralNetwork>(HP.modelDirectory + "room_classifier.json", true);

        public RoomClassifier(Plan plan, PlanRaster raster)
        {
            this.plan = plan;
            this.raster = raster;
        }

        public string[] Classify()
        {
            // Besides saving work, this guard keeps CreateMetaRoom away from its roomCount - 1
            // division, which is zero for one room.
            if (plan.Rooms.Length == 1) return new[] { "Living" };
            // Indexed by grid index, so these four names pair with raster.gridSizes {200, 400,
            // 800, 1600} in order.
            string[] imageChannels = new[] { "image_s", "image_m", "image_l", "image_xl" };
            List<double[]> results = new List<double[]>();
            for (int i = 0; i < plan.Rooms.Length; i++)
            {
                double[] roomTypeProbabilities = ClassifyRoom(i, imageChannels);
                results.Add(roomTypeProbabilities);
            }
            return OverrideHeuristics.Compute(plan, results);
        }

        private double[] ClassifyRoom(int index, string[] names)
        {
            Room room = plan.Rooms[index];
            Dictionary<string, Matrix> data = new Dictionary<string, Matrix>();
            for (int gridIndex = 0; gridIndex < raster.gridSizes.Length; gridIndex++)
            {
                Matrix image = raster.CreateRoomRaster(room.Boundary, gridIndex);
                data.Add(names[gridIndex], image);
            }
            // turn meta into 0-255
            double[] meta = raster.CreateMetaRoom(plan.Rooms.Length, index).Select(r => Math.Round(r * 255) / 255).ToArray(); // some doubles require double precision otherwise 0.9999999 -> 255
            // Meta values are snapped to multiples of 1/255: for 3 rooms and index 1, 0.1875 × 255
            // = 47.81 rounds to 48, giving 0.1882, and 0.5 × 255 = 127.5 rounds to even 128,
            // giving 0.5020.
            Matrix metaMatrix = new Matrix(values: meta, new[] { meta.Length });
            data.Add("meta", metaMatrix);
            // Only the network's first output is read; its values are this room's per-class
            // probabilities.
            return model.PassForward(data).First().Value.Values;
        }
    }
}
