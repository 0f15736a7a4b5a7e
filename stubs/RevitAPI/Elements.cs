// Stand-in for the Revit API elements (Autodesk.Revit.DB): ids, categories, parameters and the element
// classes 011_JalneTix calls. Written from 011's callers; not Autodesk's code. Setters and constructors
// that Revit does not offer are here so a host example or test can build a document.
namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        internal static readonly ElementId Invalid = new ElementId(-1L);

        public long Value { get; }

        public ElementId(int id) : this((long)id) { }

        public ElementId(long id)
        {
            Value = id;
        }

        public override bool Equals(object obj) => obj is ElementId other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => Value.ToString();
    }

    /// <summary>Built-in categories have negative ids (values of the stand-in's own choosing).</summary>
    public enum BuiltInCategory : long
    {
        OST_Walls = -2000001,
        OST_Doors = -2000002,
        OST_Windows = -2000003,
        OST_RvtLinks = -2000004,
    }

    public enum BuiltInParameter
    {
        DOOR_WIDTH = 1,
        WALL_ATTR_ROOM_BOUNDING,
        WALL_HEIGHT_TYPE,
    }

    public class Category
    {
        public ElementId Id { get; }

        public Category(BuiltInCategory category)
        {
            Id = new ElementId((long)category);
        }
    }

    /// <summary>A named value: double (feet), int, string or ElementId; a yes/no parameter holds 1 or 0.</summary>
    public class Parameter
    {
        internal readonly string Name;
        internal readonly BuiltInParameter? BuiltIn;
        private readonly bool yesNo;
        private object value;

        /// <summary>A bool value makes a yes/no parameter.</summary>
        internal Parameter(string name, BuiltInParameter? builtIn, object value)
        {
            Name = name;
            BuiltIn = builtIn;
            yesNo = value is bool;
            this.value = value is bool b ? (b ? 1 : 0) : value;
        }

        internal Parameter Copy() => (Parameter)MemberwiseClone();

        public bool HasValue => value != null;
        public double AsDouble() => value is double d ? d : value is int i ? i : 0;
        public string AsString() => value as string;
        public string AsValueString() => yesNo ? ((int)value == 1 ? "Yes" : "No") : value is double d ? d.ToString(System.Globalization.CultureInfo.InvariantCulture) : value?.ToString();

        public bool Set(double v) { value = v; return true; }
        public bool Set(int v) { value = v; return true; }
        public bool Set(ElementId v) { value = v; return true; }
    }

    public class Element
    {
        private List<Parameter> parameters = new List<Parameter>();
        internal ElementId TypeId = ElementId.Invalid;

        public ElementId Id { get; internal set; }
        public Document Document { get; internal set; }
        public virtual string Name { get; set; } = "";
        public Category Category { get; set; }
        public ElementId LevelId { get; set; } = ElementId.Invalid;
        public bool ViewSpecific { get; set; }
        public Location Location { get; set; } = new Location();
        public bool IsValidObject => Document?.GetElement(Id) == this;

        /// <summary>Stand-in set-up: adds a parameter by name (a bool value makes a yes/no parameter).</summary>
        public Parameter AddParameter(string name, object value) => AddParameter(name, null, value);

        /// <summary>Stand-in set-up: adds a built-in parameter with its display name.</summary>
        public Parameter AddParameter(BuiltInParameter builtIn, string name, object value) => AddParameter(name, (BuiltInParameter?)builtIn, value);

        private Parameter AddParameter(string name, BuiltInParameter? builtIn, object value)
        {
            var p = new Parameter(name, builtIn, value);
            parameters.Add(p);
            return p;
        }

        public Parameter LookupParameter(string name) => parameters.FirstOrDefault(p => p.Name == name);
        public IList<Parameter> GetParameters(string name) => parameters.Where(p => p.Name == name).ToList();
        public Parameter get_Parameter(BuiltInParameter parameterId) => parameters.FirstOrDefault(p => p.BuiltIn == parameterId);

        internal void CopyParametersTo(Element target) => target.parameters.AddRange(parameters.Select(p => p.Copy()));

        public ElementId GetTypeId() => TypeId;
        public ElementId ChangeTypeId(ElementId typeId)
        {
            TypeId = typeId;
            return Id;
        }

        /// <summary>Box around the element's location (and curve, for curve elements); null without geometry.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBoxXYZ.Around(GeometryPoints);

        internal virtual IEnumerable<XYZ> GeometryPoints => Location.Points;

        /// <summary>A copy with the same data, not yet in any document.</summary>
        internal virtual Element Copy()
        {
            var copy = (Element)MemberwiseClone();
            copy.parameters = parameters.Select(p => p.Copy()).ToList();
            copy.Location = Location.Copy();
            copy.Id = null;
            copy.Document = null;
            return copy;
        }
    }

    public class ElementType : Element
    {
        public string FamilyName { get; set; } = "";
    }

    public enum FamilyPlacementType
    {
        OneLevelBased,
        OneLevelBasedHosted,
    }

    /// <summary>A loadable family; its parameters are copied onto each new instance (instance parameters).</summary>
    public class Family : Element
    {
        internal HashSet<ElementId> SymbolIds = new HashSet<ElementId>();

        public FamilyPlacementType FamilyPlacementType { get; set; }

        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(SymbolIds);

        internal override Element Copy()
        {
            var copy = (Family)base.Copy();
            copy.SymbolIds = new HashSet<ElementId>();
            return copy;
        }
    }

    public class FamilySymbol : ElementType
    {
        internal ElementId FamilyId;

        /// <summary>Stand-in set-up: a type of a family that is already in a document.</summary>
        public FamilySymbol(Family family, string name)
        {
            FamilyId = family.Id;
            FamilyName = family.Name;
            Category = family.Category;
            Name = name;
        }

        public Family Family => Document?.GetElement(FamilyId) as Family;
        public bool IsActive { get; private set; }

        public void Activate()
        {
            IsActive = true;
        }
    }

    public class FamilyInstance : Element
    {
        internal ElementId HostId;

        public FamilySymbol Symbol => Document?.GetElement(TypeId) as FamilySymbol;
        /// <summary>Turns the door's facing; the stand-in keeps no record of it.</summary>
        public bool flipFacing() => true;

        /// <summary>Turns the door's hand; the stand-in keeps no record of it.</summary>
        public bool flipHand() => true;
    }

    public class HostObject : Element
    {
        /// <summary>Ids of the family instances hosted by this element (doors, windows).</summary>
        public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts)
            => Document.Elements.OfType<FamilyInstance>().Where(i => i.HostId == Id).Select(i => i.Id).ToList();
    }

    public enum WallKind
    {
        Basic,
        Curtain,
    }

    public enum WallFunction
    {
        Interior,
        Exterior,
    }

    public class WallType : ElementType
    {
        public double Width { get; set; }
        public WallKind Kind { get; set; }
        public WallFunction Function { get; set; }
    }

    public class Wall : HostObject
    {
        public WallType WallType => Document?.GetElement(TypeId) as WallType;

        /// <summary>
        /// A wall along the curve on the level, of the document's first wall type, room bounding
        /// ("Room Bounding" yes) and with a top constraint parameter (invalid id: unconnected).
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
        {
            var wall = new Wall
            {
                Name = "Wall",
                Category = new Category(BuiltInCategory.OST_Walls),
                LevelId = levelId,
                Location = new LocationCurve(curve),
            };
            wall.TypeId = document.Elements.OfType<WallType>().FirstOrDefault()?.Id ?? ElementId.Invalid;
            wall.AddParameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING, "Room Bounding", true);
            wall.AddParameter(BuiltInParameter.WALL_HEIGHT_TYPE, "Top Constraint", ElementId.Invalid);
            document.AddModified(wall);
            return wall;
        }
    }

    public static class WallUtils
    {
        /// <summary>The stand-in keeps no wall joins, so there is nothing to undo.</summary>
        public static void DisallowWallJoinAtEnd(Wall wall, int end)
        {
            if (end != 0 && end != 1)
                throw new ArgumentOutOfRangeException(nameof(end));
        }
    }

    public class Level : Element
    {
        /// <summary>Elevation in feet.</summary>
        public double Elevation { get; set; }
    }

    public class Grid : Element
    {
        public Curve Curve { get; set; }
    }

    public class SketchPlane : Element
    {
    }

    /// <summary>A view; a plan view carries an "Associated Level" parameter naming its level.</summary>
    public class View : Element
    {
        public SketchPlane SketchPlane { get; set; }
    }

    public class CurveElement : Element
    {
        public Curve GeometryCurve { get; set; }

        internal override IEnumerable<XYZ> GeometryPoints => GeometryCurve?.Tessellate() ?? base.GeometryPoints;

        internal override Element Copy()
        {
            var copy = (CurveElement)base.Copy();
            copy.GeometryCurve = GeometryCurve;
            return copy;
        }
    }

    /// <summary>A model curve; IsRoomSeparation marks a room boundary line (it bounds plan circuits).</summary>
    public class ModelCurve : CurveElement
    {
        internal bool IsRoomSeparation;
    }

    public class ModelLine : ModelCurve
    {
    }

    public class ModelArc : ModelCurve
    {
    }

    public class ModelCurveArray : IEnumerable<ModelCurve>
    {
        internal readonly List<ModelCurve> Items = new List<ModelCurve>();

        public IEnumerator<ModelCurve> GetEnumerator() => Items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Group : Element
    {
        internal List<ElementId> MemberIds = new List<ElementId>();
    }

    public enum LinkedFileStatus
    {
        Loaded,
    }

    public class RevitLinkType : ElementType
    {
        internal string LinkedPath;

        public LinkedFileStatus GetLinkedFileStatus() => LinkedFileStatus.Loaded;

        /// <summary>Links the file at the path; the linked file is opened in the application (as Revit loads it).</summary>
        public static LinkLoadResult Create(Document document, ModelPath path, RevitLinkOptions options)
        {
            var type = new RevitLinkType
            {
                Name = System.IO.Path.GetFileName(path.Path),
                Category = new Category(BuiltInCategory.OST_RvtLinks),
                LinkedPath = path.Path,
            };
            document.AddModified(type);
            document.Owner?.OpenLinked(path.Path);
            return new LinkLoadResult { ElementId = type.Id };
        }
    }

    public class RevitLinkInstance : Element
    {
        /// <summary>An instance of the link type at the origin, named after the linked file.</summary>
        public static RevitLinkInstance Create(Document document, ElementId revitLinkTypeId)
        {
            var instance = new RevitLinkInstance
            {
                Name = document.GetElement(revitLinkTypeId).Name,
                Category = new Category(BuiltInCategory.OST_RvtLinks),
                Location = new LocationPoint(new XYZ(0, 0, 0)),
            };
            instance.TypeId = revitLinkTypeId;
            document.AddModified(instance);
            return instance;
        }
    }

    public class LinkLoadResult
    {
        public ElementId ElementId { get; internal set; }
    }

    public class RevitLinkOptions
    {
        public RevitLinkOptions(bool isRelative) { }
    }

    public class ModelPath
    {
        internal string Path;
    }

    public static class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string path) => new ModelPath { Path = path };
    }
}
