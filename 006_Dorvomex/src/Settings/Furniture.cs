/*
 * Static furniture settings: door and line-furniture widths, an integer key for every
 * FurnitureType in furnitureByIndex, and sets that group types into seating sizes, kitchen
 * appliances, doors, dining tables, kitchen lines and line-based pieces. The dictionaries and sets
 * are built once at type initialisation, so values derived from doorWidth or the width constants
 * are captured then and do not follow later changes. The private height constants are compile-time
 * values, so furnitureByIndex can use them even though they are declared at the end.
 */
using System.Collections.Generic;
using Dorvomex.Furnishing;

namespace Dorvomex.Settings;

public static class Furniture
{
    /// <summary>
    /// Static rather than const, so it can be changed at run time, but by then doorWidths and
    /// Furnish.widthDoorCutterKitchen already hold copies of its old value.
    /// </summary>
    public static int doorWidth = 900;
    public static int entranceDoorWidth = 1000;
    public const int doorDepth = 850;

    public const int widthCloset = 600;
    public const int widthKitchen = 600;
    public const int widthKitchenThicc = 900;

    /// <summary>
    /// Maps each line-based type to its depth, with the width constants serving as depths: Closet
    /// and Kitchen are 600 deep and KitchenThicc is 900.
    /// </summary>
    public static Dictionary<FurnitureType, int> lineBasedFurnitureDepth = new Dictionary<FurnitureType, int>
    {
        {FurnitureType.Closet, widthCloset},
        {FurnitureType.Kitchen, widthKitchen},
        {FurnitureType.KitchenThicc,widthKitchenThicc}
    };

    /// <summary>
    /// Every key must be distinct, because the initialiser calls Add: a repeated value would throw
    /// during type initialisation and leave the whole class unusable. The constants step by 10 from
    /// 0 to 460, giving each type its own key, so a new type needs an unused value.
    /// </summary>
    public static Dictionary<int, FurnitureType> furnitureByIndex = new Dictionary<int, FurnitureType>
    {
        {heightChair, FurnitureType.Chair},
        {heightSofaSmall,FurnitureType.SofaSmall},
        {heightSofaLarge,FurnitureType.SofaLarge},
        {heightCoffeeSmall,FurnitureType.CoffeeSmall},
        {heightCoffeeLarge,FurnitureType.CoffeeLarge},
        {heightTV,FurnitureType.TV},
        {heightDiningTwo,FurnitureType.DiningTwo},
        {heightDiningFour,FurnitureType.DiningFour},
        {heightDiningSix,FurnitureType.DiningSix},
        {heightStudy,FurnitureType.Study},
        {heightBed,FurnitureType.Bed},
        {heightBedSingle,FurnitureType.BedSingle},
        {heightKitchenSink,FurnitureType.KitchenSink},
        {heightKitchenStove,FurnitureType.KitchenStove},
        {heightKitchenFridge,FurnitureType.KitchenFridge},
        {heightShower,FurnitureType.Shower},
        {heightSink,FurnitureType.Sink},
        {heightDoubleSink,FurnitureType.DoubleSink},
        {heightToilet,FurnitureType.Toilet},
        {heightBath,FurnitureType.Bath},
        {heightDoor,FurnitureType.Door},
        {heightDoorEntrance,FurnitureType.DoorEntrance},
        {heightDiningThree,FurnitureType.DiningThree},
        {heightSofaCorner,FurnitureType.SofaCorner},
        {heightSofaBed,FurnitureType.SofaBed},
        {heightSquareCoffeeTable,FurnitureType.SquareCoffeeTable},
        {heightDiningRound,FurnitureType.DiningRound},
        {heightBedWithoutSides,FurnitureType.BedWithoutSides},
        {heightSinkToilet,FurnitureType.SinkToilet},
        {heightSeatingXS,FurnitureType.SeatingXS},
        {heightSeatingS,FurnitureType.SeatingS},
        {heightSeatingSWide,FurnitureType.SeatingSWide},
        {heightSeatingM,FurnitureType.SeatingM},
        {heightSeatingMDeep,FurnitureType.SeatingMDeep},
        {heightSeatingMDeepest,FurnitureType.SeatingMDeepest},
        {heightSeatingL,FurnitureType.SeatingL},
        {heightSeatingLWithoutTV,FurnitureType.SeatingLWithoutTV},
        {heightMiniDoor,FurnitureType.MiniDoor},
        {heightSlidingDoor,FurnitureType.SlidingDoor},
        {heightDoubleDoor,FurnitureType.DoubleDoor},
        {heightSmallDoor,FurnitureType.SmallDoor},
        {heightDiningEight,FurnitureType.DiningEight},
        {heightLaundry,FurnitureType.Laundry},
        {heightPiano,FurnitureType.Piano},
        {heightSeatingXSWide,FurnitureType.SeatingXSWide},
        {heightSeatingXL,FurnitureType.SeatingXL},
        {heightDiningSixB,FurnitureType.DiningSixB}
    };

    /// <summary>
    /// In the order XS, S, M, L. The Wide, Deep, XL and WithoutTV variants are not listed, so code
    /// walking sizes by index sees only these four.
    /// </summary>
    public static List<FurnitureType> seatingTypesSizes = new List<FurnitureType>
        {
            FurnitureType.SeatingXS,
            FurnitureType.SeatingS,
            FurnitureType.SeatingM,
            FurnitureType.SeatingL,
        };

    public static HashSet<FurnitureType> kitchenFurniture = new HashSet<FurnitureType>()
    {
        FurnitureType.KitchenFridge,
        FurnitureType.KitchenStove,
        FurnitureType.KitchenSink
    };

    /// <summary>
    /// Holds exactly the keys of doorWidths, so doorWidths can be indexed with any member without a
    /// KeyNotFoundException.
    /// </summary>
    public static HashSet<FurnitureType> doors = new HashSet<FurnitureType>()
    {
        FurnitureType.Door,
        FurnitureType.DoorEntrance,
        FurnitureType.MiniDoor,
        FurnitureType.SlidingDoor,
        FurnitureType.DoubleDoor,
        FurnitureType.SmallDoor
    };

    public static HashSet<FurnitureType> dinings = new HashSet<FurnitureType>()
    {
        FurnitureType.DiningTwo, FurnitureType.DiningThree, FurnitureType.DiningFour, FurnitureType.DiningRound, FurnitureType.DiningSix, FurnitureType.DiningSixB
    };

    /// <summary>
    /// A subset of lineBasedFurnitureTypes, which adds Closet.
    /// </summary>
    public static HashSet<FurnitureType> kitchenLines = new HashSet<FurnitureType>()
    {
        FurnitureType.Kitchen, FurnitureType.KitchenThicc
    };

    /// <summary>
    /// Derived from doorWidth when Furniture initialises. With 900 and 1000, MiniDoor and SmallDoor
    /// are 700, Door and SlidingDoor 900, DoorEntrance 1000, and DoubleDoor 2 × 900 − 200 = 1600.
    /// </summary>
    public static Dictionary<FurnitureType, int> doorWidths = new Dictionary<FurnitureType, int>
    {
        {FurnitureType.MiniDoor,doorWidth - 200 },
        {FurnitureType.SmallDoor,doorWidth - 200 },
        {FurnitureType.Door,doorWidth},
        {FurnitureType.SlidingDoor,doorWidth},
        {FurnitureType.DoorEntrance,entranceDoorWidth},
        {FurnitureType.DoubleDoor, 2*doorWidth - 200 }
    };

    /// <summary>
    /// Matches the keys of lineBasedFurnitureDepth, so a depth can be looked up for every member.
    /// </summary>
    public static HashSet<FurnitureType> lineBasedFurnitureTypes = new HashSet<FurnitureType>
    {
        FurnitureType.Kitchen, FurnitureType.KitchenThicc,FurnitureType.Closet,
    };

    /// <summary>
    /// Keys for furnitureByIndex. All are private except heightShower and heightBath, which other
    /// code can read directly.
    /// </summary>
    private const int heightChair = 0;
    private const int heightSofaSmall = 10;
    private const int heightSofaLarge = 20;
    private const int heightCoffeeSmall = 30;
    private const int heightCoffeeLarge = 40;
    private const int heightTV = 50;
    private const int heightDiningTwo = 60;
    private const int heightDiningFour = 70;
    private const int heightDiningSix = 80;
    private const int heightStudy = 90;
    private const int heightBed = 100;
    private const int heightBedSingle = 110;
    private const int heightKitchenSink = 120;
    private const int heightKitchenStove = 130;
    private const int heightKitchenFridge = 140;
    public const int heightShower = 150;
    private const int heightSink = 160;
    private const int heightDoubleSink = 170;
    private const int heightToilet = 180;
    public const int heightBath = 190;
    private const int heightDoor = 200;
    private const int heightDoorEntrance = 210;
    private const int heightDiningThree = 220;
    private const int heightSofaCorner = 230;
    private const int heightSofaBed = 240;
    private const int heightSquareCoffeeTable = 250;
    private const int heightDiningRound = 260;
    private const int heightBedWithoutSides = 270;
    private const int heightSinkToilet = 280;
    private const int heightSeatingXS = 290;
    private const int heightSeatingS = 300;
    private const int heightSeatingSWide = 310;
    private const int heightSeatingM = 320;
    private const int heightSeatingMDeep = 330;
    private const int heightSeatingMDeepest = 340;
    private const int heightSeatingL = 350;
    private const int heightSeatingLWithoutTV = 360;
    private const int heightMiniDoor = 370;
    private const int heightSlidingDoor = 380;
    private const int heightDoubleDoor = 390;
    private const int heightSmallDoor = 400;
    private const int heightDiningEight = 410;
    private const int heightLaundry = 420;
    private const int heightPiano = 430;
    private const int heightSeatingXSWide = 440;
    private const int heightSeatingXL = 450;
    private const int heightDiningSixB = 460;
}
