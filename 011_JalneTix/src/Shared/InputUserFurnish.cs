using Autodesk.Revit.DB;
using Geometry;

namespace JalneTix.Shared;

/// <summary>
/// The input of a furnish: the fit's input (boundary, entrance, facade) and the interior walls
/// drawn as model lines, all moved to the origin together.
/// </summary>
public class InputUserFurnish : InputUserFit
{
    public List<PFPolyline> InternalWalls { get; set; } = new();

    public InputUserFurnish(DocUtils docUtils, GetPolygonMode getPolygonMode, GetEntranceMode getEntranceMode, bool roomsByCenterlines)
        : base(docUtils, getPolygonMode, getEntranceMode, roomsByCenterlines)
    {
    }

    public override bool FetchInput()
    {
        if (!base.FetchInput())
            return false;
        var lines = DocUtils.CastToType<ModelLine>(PickObjects("Please select model lines representing the interior walls"));
        InternalWalls = lines.ModelLinesToLines().Select(l => l.ToPolyline()).ToList();
        // The interior walls are picked in model coordinates, so they take the input's move too.
        var nv = Geo.NegateVector(Vector);
        for (int i = 0; i < InternalWalls.Count; i++)
            InternalWalls[i].Translate(nv);
        return true;
    }
}
