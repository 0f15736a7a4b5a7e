// Stand-in for the Revit API creation document (Autodesk.Revit.Creation.Document, reached as
// Document.Create): the creation calls 011_JalneTix makes, each adding elements to the in-memory
// document inside the open transaction. Written from 011's callers; not Autodesk's code.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly DB.Document document;

        internal Document(DB.Document document)
        {
            this.document = document;
        }

        /// <summary>A door or window at the point, hosted by the wall.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType)
        {
            var instance = NewFamilyInstance(location, symbol, level, structuralType);
            instance.HostId = host.Id;
            return instance;
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
            => NewInstance(new LocationPoint(location), symbol, level);

        /// <summary>A line-based instance along the curve.</summary>
        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType)
            => NewInstance(new LocationCurve(curve), symbol, level);

        /// <summary>The instance gets the symbol's category and a copy of its family's (instance) parameters.</summary>
        private FamilyInstance NewInstance(Location location, FamilySymbol symbol, Level level)
        {
            if (!symbol.IsActive)
                throw new InvalidOperationException("The symbol is not active.");
            var instance = new FamilyInstance { Name = symbol.Name, Category = symbol.Category, LevelId = level.Id, Location = location };
            instance.TypeId = symbol.Id;
            symbol.Family?.CopyParametersTo(instance);
            return document.AddModified(instance);
        }

        public Group NewGroup(ICollection<ElementId> elementIds)
            => document.AddModified(new Group { Name = "Group", MemberIds = elementIds.ToList() });

        /// <summary>A room filling the plan circuit (callers pass no existing room).</summary>
        public Room NewRoom(Room room, PlanCircuit circuit)
        {
            var created = new Room { Name = "Room", LevelId = circuit.Level.Id };
            created.Loops.Add(circuit.Curves());
            return document.AddModified(created);
        }

        /// <summary>Room boundary lines on the sketch plane's level; they bound plan circuits like walls.</summary>
        public ModelCurveArray NewRoomBoundaryLines(SketchPlane sketchPlane, CurveArray curves, View view)
        {
            var result = new ModelCurveArray();
            foreach (var curve in curves)
                result.Items.Add(document.AddModified(new ModelCurve { Name = "Room Separation", GeometryCurve = curve, LevelId = sketchPlane.LevelId, IsRoomSeparation = true }));
            return result;
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural,
    }
}
