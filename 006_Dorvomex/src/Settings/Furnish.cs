/*
 * Static tables and constants read by furnishing code: a door-connection table, sets of room
 * functions that are furnished, public or base, and numeric limits for doors, toilets, hallways,
 * closets, kitchens and seating. All values are fixed at type initialisation.
 * widthDoorCutterKitchen is the only one read from another class, so touching it first initialises
 * Furniture.
 */
using System.Collections.Generic;
using Dorvomex.Utils;
using Dorvomex.Furnishing;

namespace Dorvomex.Settings;
public static class Furnish
{
    /// <summary>
    /// Keyed by a room function, each set lists the functions it may connect to. The table is not
    /// symmetric: Bed lists Living, but Living lists only Circulation. Shaft and Solid map to empty
    /// sets, so lookups for them succeed and match nothing, while a function missing from the keys
    /// makes the indexer throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<string, HashSet<string>> allowedDoorConnections = new Dictionary<string, HashSet<string>>
    {
        {RoomFunctions.Circulation, new HashSet<string> {RoomFunctions.Circulation, RoomFunctions.Living}},
        {RoomFunctions.Living, new HashSet<string> { RoomFunctions.Circulation} },
        {RoomFunctions.Bed, new HashSet<string> { RoomFunctions.Circulation, RoomFunctions.Living} },
        {RoomFunctions.Bath, new HashSet<string> { RoomFunctions.Circulation, RoomFunctions.Living, RoomFunctions.Bed } },
        {RoomFunctions.WC, new HashSet<string> { RoomFunctions.Circulation, RoomFunctions.Living } },
        {RoomFunctions.Storage, new HashSet<string> { RoomFunctions.Circulation, RoomFunctions.Living } },
        {RoomFunctions.Kitchen, new HashSet<string> { RoomFunctions.Circulation , RoomFunctions.Living } },
        {RoomFunctions.WalkInCloset, new HashSet<string> { RoomFunctions.Circulation , RoomFunctions.Bed } },
        {RoomFunctions.FuseBox, new HashSet<string> { RoomFunctions.Circulation , RoomFunctions.Living } },
        {RoomFunctions.Shaft, new HashSet<string>() },
        {RoomFunctions.VerticalCirculation, new HashSet<string> { RoomFunctions.Circulation, RoomFunctions.Living } },
        {RoomFunctions.Solid, new HashSet<string>() }
    };

    /// <summary>
    /// Kitchen and Storage are included; WalkInCloset, FuseBox, Shaft, VerticalCirculation and
    /// Solid are not.
    /// </summary>
    public static HashSet<string> implementedFurnishing = new HashSet<string>
        {
            RoomFunctions.Circulation,
            RoomFunctions.Living,
            RoomFunctions.Bed,
            RoomFunctions.Bath,
            RoomFunctions.WC,
            RoomFunctions.Kitchen,
            RoomFunctions.Storage
        };

    /// <summary>
    /// A subset of implementedFurnishing.
    /// </summary>
    public static HashSet<string> publicRoomFunctions = new HashSet<string>
    {
        RoomFunctions.Circulation,
        RoomFunctions.Living
    };

    /// <summary>
    /// Same as implementedFurnishing but without Kitchen.
    /// </summary>
    public static HashSet<string> baseFunctions = new HashSet<string>
    {
        RoomFunctions.Circulation,
        RoomFunctions.Living,
        RoomFunctions.Bed,
        RoomFunctions.Bath,
        RoomFunctions.WC,
        RoomFunctions.Storage
    };

    public const long minLengthToConsiderConnectivity = 900;
    public const double minOffsetDoorOption = 200;
    public const double maxLengthToPutDoorInMidOption = 500;
    public const double maxDistToDecideHingeRotationOn = 701;
    public const int minWidthToiletWall = 800;
    public const int minAreaRoomLargeCloset = 15000000;
    public const int maxHallwayWidthLarge = 2410;
    public const int maxHallwayWidthSmall = 2000;
    public const int minClosetLengthSmallRoom = 900;
    public const int minClosetLengthLargeRoom = 1200;
    /// <summary>
    /// These three buffers are internal, visible only inside this assembly, unlike the public
    /// constants around them.
    /// </summary>
    internal const int depthToiletKneeBuffer = 130;
    internal const int widthToiletBuffer = 140;
    internal const int depthSinkBuffer = 250;
    public const int minWalkingWidthKitchen = 700;
    public const int paddingSeatingCutterAtTV = 1000;
    public const int minKitchenOptionLength = 1400;

    public const int offsetDoorCutterKitchen = 10;
    public const int depthDoorCutterKitchen = 1210;
    /// <summary>
    /// Static rather than const because it reads a dictionary: 900 + 1200 + 210 = 2310, fixed when
    /// Furnish initialises, so a later change to Furniture.doorWidth does not reach it.
    /// </summary>
    public static int widthDoorCutterKitchen = Furniture.doorWidths[FurnitureType.Door] + 1200 + 210;
    public const int doorOnLineCutterKitchenAdditionOneSide = 300;

    /// <summary>
    /// Two pairs share a value: M and L are both 2400, and MDeep and XSWide are both 2100.
    /// </summary>
    public const int depthSeatingXS = 1500;
    public const int depthSeatingXSWide = 2100;
    public const int depthSeatingS = 1700;
    public const int depthSeatingSWide = 2500;
    public const int depthSeatingM = 2400;
    public const int depthSeatingMDeep = 2100;
    public const int depthSeatingL = 2400;

    public const int maxClosetLength = 4400;
}
