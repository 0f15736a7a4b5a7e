using System.Collections.Generic;
using System.Linq;
using Geometry;

namespace Planning.Generate.Input
{
    /// <summary>
    /// The request sent to the generation service (serialized with TypeNameHandling.Auto, inside
    /// Total). Units are those of the libraries: 1 unit = 1 mm.
    /// </summary>
    public class Input
    {
        public Geometry Geometry { get; }
        public Preferences Preferences { get; }
        public Settings Settings { get; }
        public string Email { get; }

        public Input(Geometry geometry, Preferences preferences, Settings settings, string email)
        {
            Geometry = geometry;
            Preferences = preferences;
            Settings = settings;
            Email = email;
        }

        /// <summary>
        /// Geometry and Settings are copied; Preferences holds only read-only values and is shared.
        /// </summary>
        public Input DeepCopy()
        {
            return new Input(Geometry.DeepCopy(), Preferences, new Settings(Settings.AdjustEntrance, Settings.TryIndex), Email);
        }
    }

    /// <summary>
    /// Outline, facades, entrance point and the rooms the user placed (overrides).
    /// </summary>
    public class Geometry
    {
        public PFPolygon Boundary { get; }
        public List<PFPolyline> Facades { get; }
        public PFPoint Entrance { get; }
        public List<Override> Overrides { get; }

        public Geometry(PFPolygon boundary, List<PFPolyline> facades, PFPoint entrance, List<Override> overrides)
        {
            Boundary = boundary;
            Facades = facades;
            Entrance = entrance;
            Overrides = overrides;
        }

        public Geometry DeepCopy()
        {
            return new Geometry(
                Boundary.DeepCopy(),
                Facades.Select(f => f.DeepCopy()).ToList(),
                Entrance.DeepCopy(),
                Overrides.Select(o => new Override(o.RoomFunction, o.Location.DeepCopy())).ToList());
        }
    }

    /// <summary>
    /// A room of the given function required at the given location.
    /// </summary>
    public class Override
    {
        public string RoomFunction { get; }
        public PFPoint Location { get; }

        public Override(string roomFunction, PFPoint location)
        {
            RoomFunction = roomFunction;
            Location = location;
        }
    }

    public class Preferences
    {
        public Program Program { get; }
        public string Country { get; }

        public Preferences(Program program, string country)
        {
            Program = program;
            Country = country;
        }
    }

    /// <summary>
    /// The room program: number of rooms of each function.
    /// </summary>
    public class Program
    {
        public int Beds { get; }
        public int Baths { get; }
        public int WC { get; }
        public int Storage { get; }
        public int Kitchen { get; }
        public int WalkInCloset { get; }
        public int FuseBox { get; }
        public int Shaft { get; }

        public Program(int beds, int baths, int wc, int storage, int kitchen, int walkInCloset, int fuseBox, int shaft)
        {
            Beds = beds;
            Baths = baths;
            WC = wc;
            Storage = storage;
            Kitchen = kitchen;
            WalkInCloset = walkInCloset;
            FuseBox = fuseBox;
            Shaft = shaft;
        }
    }

    /// <summary>
    /// AdjustEntrance lets the service move the entrance along the facade; TryIndex tells the
    /// attempts of one run apart (also their seed).
    /// </summary>
    public class Settings
    {
        public bool AdjustEntrance { get; }
        public int TryIndex { get; set; }

        public Settings(bool adjustEntrance, int tryIndex)
        {
            AdjustEntrance = adjustEntrance;
            TryIndex = tryIndex;
        }
    }

    /// <summary>
    /// The body posted to the generation service: the input inside the gateway's "body" envelope
    /// (as the other service calls post theirs).
    /// </summary>
    public class Total
    {
        public Input body { get; }

        public Total(Input body)
        {
            this.body = body;
        }
    }
}
