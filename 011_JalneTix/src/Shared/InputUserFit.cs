/*
 * Collects apartment input from a picked room: its outline becomes the boundary, then the entrance
 * is requested, the facade inferred and TranslateToOrigin runs last.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Geometry;
using JalneTix.Shared;

namespace JalneTix.Shared;

public class InputUserFit : InputUser
{
    public InputUserFit(DocUtils docUtils, 
        GetPolygonMode getPolygonMode, GetEntranceMode getEntranceMode,
        bool roomsByCenterlines)
        : base(docUtils, getPolygonMode, getEntranceMode, roomsByCenterlines)
    {
    }

    public override bool FetchInput()
    {
        var poly = GetPolygon(roomsByCenterlines, out var roomPicked);
        // Without a picked room the polygon is discarded and false is returned, so no later step
        // runs and Boundary stays unchanged.
        if (!roomPicked)
        {
            TaskDialog.Show("Error", "Sorry, but select the room of the apartment");
            return false;
        }
        Boundary = poly;
        GetEntrance(true);
        GetFacade();
        TranslateToOrigin();
        return true;
    }

    private void GetFacade()
    {
        InferFacade();
    }
}
