/*
 * Predicts a room program, as counts per room function, from a floor outline. The boundary is
 * rasterised into four channels: inside, facades, the remaining back walls and an entrance
 * marking. A one-hot country vector is added, and a neural network loaded once from a model file
 * is run on both. Its first output is mapped to counts by ResultToProgram.
 */
using System.Collections.Generic;
using System.Linq;
using Geometry;
using ML.NeuralNetwork;
using Utils;
using Dorvomex.PlanLibrary.Meta;
using Dorvomex.Settings;

namespace Planning.Generate
{
    public class PredictProgram
    {
        /// <summary>
        /// Channel positions in the image must match what the model expects.
        /// </summary>
        private const int channelIndexBackWall = 0;
        private const int channelIndexFacade = 1;
        private const int channelIndexEntrance = 2;
        private const int channelIndexInside = 3;

        /// <summary>
        /// Loaded once, on first use of the class, and shared by all calls.
        /// </summary>
        private static readonly NeuralNetwork model = IO.DeserializedObjectFromFilePath<NeuralNetwork>(HP.modelDirectory + "program_prediction.json", true);

        public static Dictionary<string, int> Run(PFPolygon boundary, List<PFPolyline> facades, PFPoint entrancePoint, Country country)
        {
            // A dim by dim grid with one layer per channel.
            var pixelValues = new Matrix(new[] {Settings.dim, Settings.dim, 4});

            // translate
            var offset = 10000;
            // Shifts the bounding-box centre to (offset, offset); a centre at (3000, 4000) gives a
            // shift of (7000, 6000).
            var originalCenter = boundary.MakeBoundingBox().Centroid();
            var toOrigin = new ClipperLib.IntPoint(offset - originalCenter.X, offset - originalCenter.Y);
            
            var translatedBoundary = boundary.DeepCopy();
            translatedBoundary.Translate(toOrigin);
            
            // Back walls are the boundary parts not covered by facades. They are computed from the
            // unshifted boundary and then shifted in place.
            var boundaryMinusFacades = boundary.AxisAlignedDifferenceLineLevel(facades).ToList();

            for (var f = 0;
                f < boundaryMinusFacades.Count;
                f++)
            {
                boundaryMinusFacades[f].Translate(toOrigin);
            }

            // Facades are copied so the caller's lines are not moved.
            var allFacades = facades.Select(f => f.DeepCopy()).ToList();

            for (var f = 0;
                f < allFacades.Count;
                f++)
            {                
                allFacades[f].Translate(toOrigin);
            }

            var translatedEntrance = entrancePoint.DeepCopy();
            translatedEntrance.Translate(toOrigin);
            // The marking is built from the shifted boundary and entrance, so it lines up with the
            // other channels.
            var entranceMarking = translatedBoundary.PerpRectangleFromCenterline(translatedEntrance.ToIntPoint(), 250, 750, 500);

            Raster.Fill2D(pixelValues, Settings.gridSize, 0, translatedBoundary, channelIndexInside, 1);
            Raster.Fill2D(pixelValues, Settings.gridSize, 0, allFacades.SelectMany(f => f.ExplodeToLines()).Select(f => f.ThickenAndExtend(500)), channelIndexFacade, 1);
            Raster.Fill2D(pixelValues, Settings.gridSize, 0, boundaryMinusFacades.SelectMany(f => f.ExplodeToLines()).Select(f => f.ThickenAndExtend(500)), channelIndexBackWall, 1);
            Raster.Fill2D(pixelValues, Settings.gridSize, 0, entranceMarking, channelIndexEntrance, 1);

            // Thirteen entries, in a fixed order the model depends on; a country not listed gives
            // all zeros.
            var metaData = new Matrix(new[]
            {
                country == Country.NL ? 1.0 : 0.0, country == Country.BE ? 1 : 0, country == Country.CA ? 1 : 0, country == Country.FR ? 1 : 0,
                country == Country.DE ? 1 : 0, country == Country.CH ? 1 : 0, country == Country.IT ? 1 : 0, country == Country.US ? 1 : 0,
                country == Country.LU ? 1 : 0, country == Country.ES ? 1 : 0, country == Country.MT ? 1 : 0, country == Country.UK ? 1 : 0,
                country == Country.RO ? 1 : 0
            });

            var inputs = new Dictionary<string, Matrix>
            {
                {"image", pixelValues},
                {"meta", metaData },
            };

            // Only the first output of the model is used.
            var predictions = model.PassForward(inputs).First().Value.Values;
            return ResultToProgram(predictions);
        }

        /// <summary>
        /// Maps output positions to functions: 0 and 1 to Circulation and Living, 2 to 5 summed
        /// into Bed, 6 to 9 summed into Bath, then 10 to 14 one each. If positions 2 to 5 round to
        /// 1, 1, 0, 0, Bed is 2.
        /// </summary>
        private static Dictionary<string, int> ResultToProgram(double[] result)
        {
            var program = new Dictionary<string, int>();
            program.Add("Circulation", result[0].ToRoundedInt());
            program.Add("Living", result[1].ToRoundedInt());

            program.Add("Bed", 0);
            for (var i = 2; i < 6; i++)
            {
                program["Bed"] += result[i].ToRoundedInt();
            }
            program.Add("Bath", 0);
            for (var i = 6; i < 10; i++)
            {
                program["Bath"] += result[i].ToRoundedInt();
            }

            program["WC"] = result[10].ToRoundedInt();
            program["Storage"] = result[11].ToRoundedInt();
            program["Kitchen"] = result[12].ToRoundedInt();
            program["WalkInCloset"] = result[13].ToRoundedInt();
            program["FuseBox"] = result[14].ToRoundedInt();
            return program;
        }
    }
}
