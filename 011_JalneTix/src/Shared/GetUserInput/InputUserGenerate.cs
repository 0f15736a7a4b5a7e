using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI;
using Geometry;

namespace JalneTix.Shared.GetUserInput
{
  public class InputUserGenerate : InputUser
  {
    public InputUserGenerate(DocUtils docUtils, GetPolygonMode getPolygonMode, GetEntranceMode getEntranceMode, bool roomsByCenterlines) :
      base(docUtils, getPolygonMode, getEntranceMode, roomsByCenterlines)
    {
    }

    /// <summary>
    /// Dedicated input collection for the Generate command.
    /// The boundary must be axis-aligned and fit within 19m x 19m;
    /// the user is asked for the facade until a valid selection is made.
    /// </summary>
    public override bool FetchInput()
    {
      bool facadeDefined;
      // facadeDefined first reports whether a room was picked, then is reused for the facade
      // check.
      PFPolygon polygon = GetPolygon(false, out facadeDefined);

      // check for errors
      if (!facadeDefined)
      {
        TaskDialog.Show("Error", "Select the room of the apartment");
        return false;
      }
      if (!polygon.AxisAligned())
      {
        TaskDialog.Show("Error", "For Generate, the input geometry needs to be axis-aligned");
        return false;
      }
      // 19000 is the 19m limit named in the message.
      if (polygon.MakeBoundingBox().ExceedsDim(19000))
      {
        TaskDialog.Show("Error", "For Generate, the input geometry needs to be smaller than 19m x 19m");
        return false;
      }
      // Boundary is assigned before the facade prompt because the facade lines are checked against
      // the apartment's boundary.
      Boundary = polygon;

      // This loop has no exit except a valid facade selection, so the user is asked again after
      // every rejected pick and cannot cancel from here.
      do
      {
        facadeDefined = AskForFacadeByExistingWalls();
        if (!facadeDefined)
        {
          TaskDialog.Show("Error", "Select model lines for the facade which are also used for the boundary of the apartment");
        }
      } while (!facadeDefined);

      GetEntrance(false);
      TranslateToOrigin();
      return true;
    }
  }
}
