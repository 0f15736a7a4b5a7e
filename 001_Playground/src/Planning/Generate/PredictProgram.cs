/*
 * Predicts a room program, meaning a count per room type, for a plan outline by drawing the
 * outline, its facades, the remaining sides and an entrance strip into a 40×40 image with four
 * channels. It pairs that image with a one-hot country vector and passes both through a neural
 * network. The network is loaded once, from a JSON file in the model directory, when the class is
 * first used. The first output vector is then mapped to named counts.
 */
using ClipperLib;
using Geometry;
using ML.NeuralNetwork;
using Utils;
using Dorvomex;
using Dorvomex.Settings;

namespace Planning.Generate;

public class PredictProgram
{
    /// <summary>
    /// Each drawn feature gets its own channel of the image and is painted with the value 1.
    /// </summary>
    private const int channelIndexBackWall = 0;
    private const int channelIndexFacade = 1;
    private const int channelIndexEntrance = 2;
    private const int channelIndexInside = 3;

    /// <summary>
    /// A bathroom slot counts only when its output is strictly above 0.7, so outputs 0.9, 0.71, 0.7
    /// and 0.2 give two baths.
    /// </summary>
    private const double bathroomPresenceThreshold = 0.7;

    // A country one-hot input must match the metadata used to train the model.
    private static readonly NeuralNetwork model = IO.DeserializedObjectFromFilePath<NeuralNetwork>(
        HP.modelDirectory + "program_prediction.json", true);

    public static Dictionary<string, int> Run(
        PFPolygon boundary,
        List<PFPolyline> facades,
        PFPoint entrancePoint,
        Dorvomex.PlanLibrary.Meta.Country country)
    {
        Matrix image = new Matrix(40, 40, 4);

        // The shift moves the centre of the outline's bounding box to (10,000,000, 10,000,000).
        // With 500,000-unit cells that is 20 cells, half of the 40-cell image side.
        int bigPosInt = 1000 * 10000;
        IntPoint shift2 = new IntPoint(bigPosInt - boundary.MakeBoundingBox().Centroid().X, bigPosInt - boundary.MakeBoundingBox().Centroid().Y);
        // New polygon instead of altering input polygon
        PFPolygon boundaryTranslated = boundary.DeepCopy();
        boundaryTranslated.Translate(shift2);

        // The side facades come from the untranslated boundary, so they are translated here on
        // their own. They are painted into the back-wall channel.
        List<PFPolyline> sideFacades = boundary.AxisAlignedDifferenceLineLevel(facades).ToList();
        // New polylines instead of altering input polylines
        for (int i = 0; i < sideFacades.Count; i++)
        {
            sideFacades[i].Translate(shift2);
        }

        // The facades are deep-copied before translation, so the caller's polylines keep their
        // original coordinates.
        List<PFPolyline> facadesTranslated = facades.Select(f => f.DeepCopy()).ToList();
        for (int i = 0; i < facadesTranslated.Count; i++)
        {
            facadesTranslated[i].Translate(shift2);
        }

        PFPoint entranceTranslated = entrancePoint.DeepCopy();
        entranceTranslated.Translate(shift2);

        // The entrance strip is built from the translated boundary around the translated entrance
        // point. It is painted into the entrance channel.
        PFPolygon canEnterHere = boundaryTranslated.PerpRectangleFromCenterline(entranceTranslated.ToIntPoint(), 250 * 1000, 750 * 1000, 500 * 1000);
        image.Fill2D(500 * 1000, 0, boundaryTranslated, channelIndexInside, 1);
        image.Fill2D(500 * 1000, 0, facadesTranslated.SelectMany(f => f.ExplodeToLines()).Select(f => f.ThickenAndExtend(500 * 1000)), channelIndexFacade, 1);
        image.Fill2D(500 * 1000, 0, sideFacades.SelectMany(f => f.ExplodeToLines()).Select(f => f.ThickenAndExtend(500 * 1000)), channelIndexBackWall, 1);
        image.Fill2D(500 * 1000, 0, canEnterHere, channelIndexEntrance, 1);

        // Any country not listed gives an all-zero vector of 13 entries.
        Matrix meta = new Matrix(new double[] {
            country == Dorvomex.PlanLibrary.Meta.Country.Serbia ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.China ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.Ghana ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.Vietnam ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.Germany ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.Austria ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.Croatia ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.Cyprus ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.SaudiArabia ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.Uk ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.Brazil ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.France ? 1 : 0,
            country == Dorvomex.PlanLibrary.Meta.Country.India ? 1 : 0,
        });

        // The keys "image" and "meta" name the network's two inputs.
        Dictionary<string, Matrix> input = new Dictionary<string, Matrix>()
        {
            { "image", image },
            { "meta", meta },
        };

        Dictionary<int, Matrix> output = model.PassForward(input);

        // Only the first output of the network is read; any other outputs are ignored.
        return ResultToProgram(output.First().Value.Values);
    }

    /// <summary>
    /// Needs at least 15 values. Index 0 is circulation and 1 is living. Indices 2–5 are rounded
    /// one by one and summed into beds. Indices 6–9 are thresholded into baths. Indices 10–14 are
    /// rounded into WC, storage, kitchen, walk-in closet and fuse box.
    /// </summary>
    private static Dictionary<string, int> ResultToProgram(double[] result)
    {
        Dictionary<string, int> res = new Dictionary<string, int>();

        res.Add("Circulation", result[0].ToRoundedInt());
        res.Add("Living", result[1].ToRoundedInt());

        res.Add("Bed", 0);
        for (int i = 2; i < 6; i++)
        {
            res["Bed"] += result[i].ToRoundedInt();
        }

        res.Add("Bath", 0);
        for (int i = 6; i < 10; i++)
        {
            res["Bath"] += result[i] > bathroomPresenceThreshold ? 1 : 0;
        }

        res["WC"] = result[10].ToRoundedInt();
        res["Storage"] = result[11].ToRoundedInt();
        res["Kitchen"] = result[12].ToRoundedInt();
        res["WalkInCloset"] = result[13].ToRoundedInt();
        res["FuseBox"] = result[14].ToRoundedInt();

        return res;
    }
}
