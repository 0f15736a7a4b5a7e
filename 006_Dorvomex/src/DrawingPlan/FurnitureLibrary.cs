/*
 * Builds the outline drawings for a fixed set of furniture and fixture types as lists of
 * integer-coordinate polylines. GetFurniture switches on the requested FurnitureType and
 * constructs new point lists on every call. Each hardcoded case returns a FurnitureObject holding
 * that type, its polylines and a PFPoint at (0,0). The External type is passed to
 * ExternalFurnitureLibrary together with the optional block identifier, and any type without its
 * own case gets a default outline. GetFurnitureWidth and GetFurnitureDepth build a shape with no
 * identifier and measure a bounding box around its polylines. The only static data is an array of
 * five dining types, listed in ascending order of their drawn depth.
 */
using Geometry;
using Utils;
using Dorvomex.Drawing;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities.Block;

namespace Dorvomex.DrawingPlan;

/// <summary>
/// Holds no per-call state apart from the dining order array at the end. Every hardcoded case
/// builds fresh lists, so a caller that edits a returned shape's polylines cannot change what a
/// later call returns. Many cases carry literal copies of the same point lists, such as the drain
/// ring or the TV rings. Editing one copy therefore leaves the others as they were.
/// </summary>
public static class FurnitureLibrary
{
    /// <summary>
    /// Points are ClipperLib IntPoints, so every coordinate is a whole number and shapes cannot
    /// hold fractional positions. Most shapes are centred on x = 0 and rest on y = 0, which puts
    /// the origin at the middle of their lowest edge. Rings that close repeat their first point as
    /// their last, while divider and detail chains stay open. Only the External case reads
    /// identifier. Every other case ignores it, including a non-null value.
    /// </summary>
    public static FurnitureObject GetFurniture(FurnitureType type, BlockIdentifier? identifier = null)
    {
        // Every case ends in a return, so no case falls through into the next one, and reordering
        // the cases does not change any result.
        switch (type)
        {
            // The outer ring is 800 by 750, spanning x -400..400 and y 0..750. The inner chain is
            // an open U, 500 wide, that rises from y = 200 and stops at y = 750 on the outer edge,
            // so it leaves no gap and draws no double line along the top.
            case FurnitureType.Chair:
                return new FurnitureObject(FurnitureType.Chair, new List<PFPolyline>{
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(250, 750), new(250, 200), new(-250, 200), new(-250, 750) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(400, 750), new(400, 0), new(-400, 0), new(-400, 750), new(400, 750) })
                }, new PFPoint(0, 0));
            // The outer ring is 1600 by 800. The detail inside is made of separate open chains. A
            // line at y = 200 runs from x 650 to -650, and verticals at x = -650, 650 and 0 run
            // between y 200 and 800. The two middle parts are therefore 650 wide each, with
            // 150-wide strips outside them. SofaBed repeats this geometry, and several Seating
            // cases draw it mirrored or turned.
            case FurnitureType.SofaSmall:
                return new FurnitureObject(FurnitureType.SofaSmall, new List<PFPolyline>{
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(800, 800), new(800, 0), new(-800, 0), new(-800, 800), new(800, 800) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(650, 200), new(-650, 200) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(-650, 200), new(-650, 800) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(650, 200), new(650, 800) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(0, 800), new(0, 200) }),
                }, new PFPoint(0, 0));
            // The outer ring is 2000 by 800. The line at y = 200 spans x -850..850, and verticals
            // at -850, -283, 283 and 850 split those 1700 units into parts of 567, 566 and 567,
            // because 283 is a third of 850 rounded to a whole number. SofaCorner and the S and M
            // Seating cases reuse these x positions.
            case FurnitureType.SofaLarge:
                return new FurnitureObject(FurnitureType.SofaLarge, new List<PFPolyline>{
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(1000, 800), new(1000, 0), new(-1000, 0), new(-1000, 800), new(1000, 800) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(850, 200), new(850, 800) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(850, 200), new(-850, 200) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(-283, 200), new(-283, 800) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(-850, 200), new(-850, 800) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(283, 200), new(283, 800) })
                }, new PFPoint(0, 0));
            // A single closed ring, 1000 by 500 (x -500..500, y 0..500). It starts at its top-left
            // corner rather than at the lower edge. The starting point does not change the drawn
            // outline or its bounding box.
            case FurnitureType.CoffeeSmall:
                return new FurnitureObject(FurnitureType.CoffeeSmall, new List<PFPolyline>{
                    new PFPolyline(new List<ClipperLib.IntPoint> { new(-500, 500), new(500, 500), new(500, 0), new(-500, 0), new (-500, 500) })
                }, new PFPoint(0, 0));
            // A single ring, 1400 by 1000. Its y range of 0..1000 is the largest among the coffee
            // tables, against 500 for CoffeeSmall and 700 for SquareCoffeeTable.
            case FurnitureType.CoffeeLarge:
                return new FurnitureObject(FurnitureType.CoffeeLarge, new List<PFPolyline>{
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(-700, 0), new( 700, 0), new(700, 1000), new(-700, 1000), new(-700, 0) })
                }, new PFPoint(0, 0));
            // The outer ring is 1400 by 250, and a thin inner ring of 1180 by 30 sits between y
            // 110 and 140. Every Seating case except SeatingLWithoutTV carries literal copies of
            // these two rings. In those cases the rings supply the shape's y = 0 edge. Editing the
            // rings here leaves those copies unchanged.
            case FurnitureType.TV:
                return new FurnitureObject(FurnitureType.TV, new List<PFPolyline>{
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(700, 250), new(700, 0), new(-700, 0), new(-700, 250), new(700, 250) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(590, 140), new(590, 110), new(-590, 110), new(-590, 140), new(590, 140) })
                }, new PFPoint(0, 0));
            // One ring traces an 800 by 800 table (x -400..400, y 0..800) with a 250-deep bump on
            // each side between y 175 and 625. The ring runs from (400,175) and back to it, 13
            // points in all. Two open lines at x = ±400 redraw the table edge across each bump, so
            // table and chair read as separate parts. Width 1300, depth 800.
            case FurnitureType.DiningTwo:
                return new FurnitureObject(FurnitureType.DiningTwo, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, 175), new(400, 0), new(-400, 0), new(-400, 175), new(-650, 175), new(-650, 625), new(-400, 625), new(-400, 800), new(400, 800), new(400, 625),
                        new(650, 625), new(650, 175), new(400,175)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-400, 175), new(-400, 625), 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, 625), new(400, 175), 
                    })
                }, new PFPoint(0, 0));
            // The table runs from x -400 to 400 and from y 0 to 1500. Two 450-tall bumps on each
            // side sit at y 175..625 and 875..1325, with a 250 gap between them. The x = ±400
            // lines run the whole 175..1325 stretch, gap included, so the table edge appears
            // unbroken. Width 1300, depth 1500.
            case FurnitureType.DiningFour:
                return new FurnitureObject(FurnitureType.DiningFour, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, 1500), new(-400, 1500), new(-400, 1325), new(-650, 1325), new(-650, 875), new(-400, 875), new(-400, 625), new(-650, 625), new(-650, 175),
                        new(-400, 175), new(-400, 0), new(400, 0), new(400, 175), new(650, 175), new(650, 625), new(400, 625), new(400, 875), new(650, 875), new(650, 1325),
                        new(400, 1325), new(400, 1500),
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-400, 175), new(-400, 1325)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, 175), new(400, 1325)
                    })
                }, new PFPoint(0, 0));
            // The ring starts and ends at (650,200) rather than on the table edge. It carries
            // three 400-tall, 250-deep bumps per side at y 200..600, 800..1200 and 1400..1800,
            // each pair separated by 200. The two table-edge lines span y 200..1800. Width 1300
            // and depth 2000, the deepest entry in diningSizesSorted.
            case FurnitureType.DiningSix:
                return new FurnitureObject(FurnitureType.DiningSix, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 200), new(400, 200), new(400, 0), new(-400, 0), new(-400, 200), new(-650, 200), new(-650, 600), new(-400, 600), new(-400, 800),
                        new(-650, 800), new(-650, 1200), new(-400, 1200), new(-400, 1400), new(-650, 1400), new(-650, 1800), new(-400, 1800), new(-400, 2000), new(400, 2000),
                        new(400, 1800), new(650, 1800), new(650, 1400), new(400, 1400), new(400, 1200), new(650, 1200), new(650, 800), new(400, 800), new(400, 600), new(650, 600),
                        new(650, 200),
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, 200), new(400, 1800)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-400, 200), new(-400, 1800)
                    })
                }, new PFPoint(0, 0));
            
            // The first ring is a 1300 by 600 desk. The second ring is a rectangle turned about
            // twelve degrees. Its side from (-269,642) to (269,758) measures about 550, since 538²
            // + 116² ≈ 550², and the next side measures about 400. The open line from (195,1103)
            // to (-343,988) runs parallel to that long side, near the far edge. A 410 by 275 ring
            // at y 225..500 has a line at y = 250 across it. The bounding box is x -650..650 and y
            // 0..1149.
            case FurnitureType.Study:
                return new FurnitureObject(FurnitureType.Study, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 0), new(650, 0), new(650, 600), new(-650, 600), new(-650, 0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-269, 642), new(269, 758), new(185, 1149), new(-353, 1034), new(-269, 642)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(195, 1103), new(-343, 988)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-205, 225), new(205, 225), new(205, 500), new(-205, 500), new(-205, 225)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(205, 250), new(-205, 250)
                    })
                }, new PFPoint(0, 0));
            // The outer ring is an 1800 by 2000 body with a 400 by 400 block on each side at y
            // 0..400. This makes the shape 2600 wide, from x -1300 to 1300. Short lines at x =
            // ±900, y 0..400, separate the blocks from the body. Inside, two open chains draw
            // rectangles from y 100 and a line at y = 500. The chain (600,500)→(600,800)→(900,800)
            // and the segment (900,800)→(600,500) together close a triangle.
            case FurnitureType.Bed:
                return new FurnitureObject(FurnitureType.Bed, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(600,500), new(600,800), new(900,800)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(900,800), new(600,500)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-800,500), new(-800,100), new(-100,100), new(-100,500)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(600,500), new(-900,500)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(100,500), new(100,100), new(800,100), new(800,600),
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(800,600), new(700,600)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(900,2000), new(-900,2000), new(-900,400), new(-1300,400), new(-1300,0), new(-900,0), new(900,0),
                        new(1300,0), new(1300,400), new(900,400), new(900,2000)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(900,400), new(900,0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-900,400), new(-900,0)
                    })
                }, new PFPoint(0, 0));
            // A 2000 by 900 ring that lies along x, from -1000 to 1000. The open chain from
            // (-500,800) around to (-400,200) marks an area near the left end. The line at x =
            // -500 from y 900 to 300 joins the triangle (-500,300),(-200,300),(-200,0). That
            // triangle is closed by the separate diagonal from (-500,300) to (-200,0).
            case FurnitureType.BedSingle:
                return new FurnitureObject(FurnitureType.BedSingle, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1000,0), new(1000,0), new(1000,900), new(-1000,900), new(-1000,0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-500, 300), new(-200, 0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-500, 300), new(-200,300), new(-200,0),
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-500,900), new(-500,300)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-500, 800), new(-900,800), new(-900,100), new(-400,100), new(-400,200)
                    })
                }, new PFPoint(0, 0));
            // The outer ring is 600 by 460. The basin ring is 500 by 315, spanning y 95..410. The
            // small five-sided ring around (0,150), roughly 20 across, is an identical copy of the
            // ones in Sink and SinkToilet, so moving it in one case does not move the others.
            case FurnitureType.KitchenSink:
                return new FurnitureObject(FurnitureType.KitchenSink, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-300, 0), new(300, 0), new(300, 460), new(-300, 460), new(-300, 0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(20,150), new(6,169), new(-16,162), new(-16,138), new(6,131), new(20,150)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-250,95), new(250,95), new(250,410), new(-250,410), new(-250, 95)
                    })
                }, new PFPoint(0, 0));
            // Four circles are drawn as 21-point rings, with 20 segments plus a repeated start
            // point, inside a 600 by 600 outline. The circles at (150,450) and (-150,150) have a
            // radius of 80, for example (150,370) to (150,530). The circles at (150,150) and
            // (-150,450) have a radius of 100. The outline ring comes last, and it alone sets the
            // 600 by 600 bounding box.
            case FurnitureType.KitchenStove:
                return new FurnitureObject(FurnitureType.KitchenStove, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(150, 370), new(175, 374), new(197, 385), new(215, 403), new(226, 425), new(230, 450), new(226, 475), new(215, 497), new(197, 515), new(175, 526),
                        new(150, 530), new(125, 526), new(103, 515), new(85, 497), new(74, 475), new(70, 450), new(74, 425), new(85, 403), new(103, 385), new(125, 374), new(150, 370)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(150, 50), new(181, 55), new(209, 69), new(231, 91), new(245, 119), new(250, 150), new(245, 181), new(231, 209), new(209, 231), new(181, 245),
                        new(150, 250), new(119,245), new(91, 231), new(69, 209), new(55, 181), new(50, 150), new(55, 119), new(69, 91), new(91, 69), new(119, 55),
                        new(150, 50)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-150, 350), new(-119, 355), new(-91, 369), new(-69,391), new(-55, 419), new(-50, 450), new(-55, 481), new(-69, 509), new(-91, 531), new(-119, 545),
                        new(-150, 550), new(-181, 545), new(-209, 531), new(-231, 509), new(-245,481), new(-250, 450), new(-245, 419), new(-231, 391), new(-209, 369),
                        new(-181,355), new(-150, 350)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-150, 70), new(-125, 74), new(-103,85), new(-85,103), new(-74, 125), new(-70, 150), new(-74, 175), new(-85, 197), new(-103, 215), new(-125, 226),
                        new(-150, 230), new(-175, 226), new(-197, 215), new(-215, 197), new(-226,175), new(-230, 150), new(-226, 125), new(-215, 103), new(-197, 85),
                        new(-175,74), new(-150, 70)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(300, 0), new(-300, 0), new(-300, 600), new(300, 600), new(300, 0)
                    })
                }, new PFPoint(0, 0));
            // A 600 by 600 ring with both diagonals drawn as two separate open lines, from
            // (-300,600) to (300,0) and from (-300,0) to (300,600). Laundry uses the same square
            // without the diagonals.
            case FurnitureType.KitchenFridge:
                return new FurnitureObject(FurnitureType.KitchenFridge, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-300, 0), new(-300, 600), new(300, 600), new(300, 0), new(-300, 0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-300, 600), new(300, 0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-300, 0), new(300, 600)
                    })
                }, new PFPoint(0, 0));
            // The outer ring is 900 by 900, and an inner ring is inset 50 on every side to 800 by
            // 800. A small five-sided ring, about 50 across, sits near (-250,200) in the
            // lower-left part.
            case FurnitureType.Shower:
                return new FurnitureObject(FurnitureType.Shower, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-450, 0), new(450, 0), new(450, 900), new(-450, 900), new(-450,0) 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-400, 50), new(400, 50), new(400, 850), new(-400, 850), new(-400, 50)   
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-224, 200), new(-242, 224), new(-271, 215), new(-271, 185), new(-242, 176), new(-224,200)
                    })
                }, new PFPoint(0, 0));
            // The outer ring is 600 by 400, and the basin ring is 390 by 260, spanning x -195..195
            // and y 100..360. The drain ring around (0,150) is the same copy used by KitchenSink
            // and SinkToilet, so it sits 50 below the basin's lower edge rather than inside it.
            case FurnitureType.Sink:
                return new FurnitureObject(FurnitureType.Sink, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(300, 400), new(300, 0), new(-300, 0), new(-300, 400), new(300, 400)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(195, 360), new(195, 100), new(-195, 100), new(-195, 360), new(195, 360)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(20,150), new(6,169), new(-16,162), new(-16,138), new(6,131), new(20,150)
                    })
                }, new PFPoint(0, 0));
            // The outer ring is 1400 by 500. Two basins, each 390 by 260, sit at x 105..495 and
            // -495..-105, leaving a 210 gap at the centre. Each drain ring is the shared drain
            // shape moved by (±300, +50). For example, its first point (20,150) becomes (320,200)
            // on the right and (-280,200) on the left.
            case FurnitureType.DoubleSink:
                return new FurnitureObject(FurnitureType.DoubleSink, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(700, 500), new(700, 0), new(-700, 0), new(-700, 500), new(700, 500)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(495, 410), new(495, 150), new(105, 150), new(105, 410), new(495, 410)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(320, 200), new(306, 219), new(284, 212), new(284, 188), new(306, 181), new(320, 200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-280, 200), new(-294, 219), new(-316, 212), new(-316, 188), new(-294, 181), new(-280, 200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-105, 410), new(-105, 150), new(-495, 150), new(-495, 410), new(-105, 410)
                    })
                }, new PFPoint(0, 0));
            // The outline goes up from (176,0) to (176,399), follows a semicircle of radius about
            // 176 around (0,399) to (-176,399), then returns down and along y = 0. The separate
            // line at y = 106 spans the full width. The bounding box is 352 wide and 574 deep,
            // with the top point at about 399 + 175.
            case FurnitureType.Toilet:
                return new FurnitureObject(FurnitureType.Toilet, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(176, 106), new(-176, 106)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(176, 0), new(176, 399), new(172, 435), new(161, 470), new(143, 502), new(118, 529), new(88, 551), new(54, 566), new(18, 574),
                        new(-18, 574), new(-54, 566), new(-88, 551), new(-118, 529), new(-143, 502), new(-161, 470), new(-172, 435), new(-176, 399),
                        new(-176, 0), new(176, 0)
                    })
                }, new PFPoint(0, 0));
            
            // The outer ring is 1700 by 800, and an inner ring is inset 50 to 1600 by 700. A small
            // 10-segment ring, about 45 across, sits around (-608,400). The open line at x = 850
            // from y 775 to 25 lies on the outer ring's right side, so it redraws part of that
            // edge.
            case FurnitureType.Bath:
                return new FurnitureObject(FurnitureType.Bath, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-800, 50), new(800, 50), new(800, 750), new(-800, 750), new(-800,50)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-594, 420), new(-608, 425), new(-622, 420), new(-630, 408), new(-630, 392), new(-622, 380), new(-608, 375), new(-594, 380), new(-585, 392),
                        new(-585, 408), new(-594, 420)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(850, 775), new(850,25)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-850, 0), new(850, 0), new(850, 800), new(-850, 800), new(-850, 0)
                    })
                }, new PFPoint(0, 0));
            
            // The quarter arc is centred on (400,50) with radius 800. Its middle point (0,743)
            // checks out as 400² + 693² ≈ 800². The arc runs from the leaf's tip at (400,850) down
            // to (-400,50). The leaf is 50 by 800 at x 350..400. Two 50 by 100 blocks at x
            // ±400..±450 straddle y = 0. The bounding box is x -450..450 and y -50..850.
            case FurnitureType.Door:
                return new FurnitureObject(FurnitureType.Door, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-400, 0), new(400, 0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, 850), new(316, 846), new(234, 833), new(153, 811), new(75, 781), new(0, 743), new(-70, 697), new(-135, 645), new(-195, 585),
                        new(-247, 520), new(-293, 450), new(-331, 375), new(-361, 297), new(-383, 216), new(-396, 134), new(-400, 50), 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(350, 850), new(350, 50), new(400, 50), new(400, 850), new(350, 850)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, -50), new(450, -50), new(450, 50), new(400, 50), new(400, -50)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-450, -50), new(-400, -50), new(-400, 50), new(-450, 50), new(-450, -50)
                    })
                }, new PFPoint(0, 0));
            // This case has the same layout as Door at a larger scale. The arc is centred on
            // (444,56) with radius 888, where 444² + 769² ≈ 888². The leaf is 45 by 888 at x
            // 399..444. The end blocks are 56 wide and 112 tall. The opening line at y = 0 spans x
            // -444..444. The bounding box is x -500..500 and y -56..944.
            case FurnitureType.DoorEntrance:
                return new FurnitureObject(FurnitureType.DoorEntrance, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(399, 944), new(399, 56), new(444, 56), new(444, 944), new(399, 944),
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(444, 944), new(352, 940), new(260, 925), new(170, 901), new(83, 868), new(0, 825), new(-78, 775), new(-150, 716), new(-216, 650), new(-275, 578),
                        new(-325, 500), new(-368, 417), new(-401, 330), new(-425, 240), new(-440, 148), new(-444, 56)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(444, -56), new(500, -56), new(500, 56), new(444, 56), new(444, -56)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-500, -56), new(-444, -56), new(-444, 56), new(-500, 56), new(-500, -56)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-444, 0), new(444, 0)
                    })
                }, new PFPoint(0, 0));
            // The table is 800 by 800 (x -400..400, y 0..800), with 250-deep side bumps at y
            // 175..625. A third bump, 450 wide, sits on the top edge at x -225..225 and y
            // 800..1050. Three open lines redraw the table edge across each bump. Depth 1050, so
            // this entry sits second in diningSizesSorted.
            case FurnitureType.DiningThree:
                return new FurnitureObject(FurnitureType.DiningThree, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, 175), new(650, 175), new(650, 625), new(400, 625), new(400, 800), new(225, 800), new(225, 1050),
                        new(-225, 1050), new(-225, 800), new(-400, 800), new(-400, 625), new(-650, 625), new(-650, 175), new(-400, 175),
                        new(-400, 0), new(400, 0), new(400, 175)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, 175), new(400, 625)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(225, 800), new(-225, 800)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-400, 625), new(-400, 175)
                    })
                }, new PFPoint(0, 0));
                
            case FurnitureType.SofaCorner:
                return new FurnitureObject(FurnitureType.SofaCorner, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-283, 200), new(-283, 800)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1000, 0), new(-1000,0), new(-1000,800), new(283,800), new(283,1400), new(1000,1400), new(1000,0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-850, 800), new(-850,200), new(850,200), new(850,1400)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(850, 800), new(283, 800), new(283,200)
                    })
                }, new PFPoint(0, 0));
            // The first 18 dashes, two corners and second 18 dashes trace a dashed rectangle. It
            // runs up x = ±650 from y 872 to 2200 and along y = 2200. Each dash is about 72 long
            // with a 72 gap, for a pitch of 144, as in 872..944 followed by 1016..1088. The last
            // four chains repeat the SofaSmall body. The bounding box is 1600 by 2200, and the
            // dashes set the depth.
            case FurnitureType.SofaBed:
                return new FurnitureObject(FurnitureType.SofaBed, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 944), new(-650, 872)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 1088), new(-650, 1016)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 1232), new(-650, 1160)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 1375), new(-650, 1304)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 1519), new(-650, 1447)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 1663), new(-650, 1591)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 1807), new(-650, 1735)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 1951), new(-650, 1879)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 2095), new(-650, 2023)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-611, 2200), new(-650, 2200), new(-650, 2167)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-468, 2200), new(-539, 2200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-324, 2200), new(-396, 2200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-180, 2200), new(-252, 2200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-36, 2200), new(-108, 2200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(108, 2200), new(36, 2200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(252, 2200), new(180, 2200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(396, 2200), new(324, 2200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(539, 2200), new(468, 2200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 2167), new(650, 2200), new(611, 2200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 2023), new(650, 2095)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 1879), new(650, 1951)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 1735), new(650, 1807)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 1591), new(650, 1663)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 1447), new(650, 1519)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 1304), new(650, 1375)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 1160), new(650, 1232)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650,  1016), new(650,  1088)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 872), new(650, 944)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 800), new(650,800)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 800), new(650, 200), new(-650, 200), new(-650, 800)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(0, 800), new(0, 200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(800, 800), new(800, 0), new(-800, 0), new(-800, 800), new(800,800)
                    }),
                }, new PFPoint(0, 0));
            // A single 700 by 700 ring, spanning x -350..350 and y 0..700.
            case FurnitureType.SquareCoffeeTable:
                return new FurnitureObject(FurnitureType.SquareCoffeeTable, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-350, 0), new(350, 0), new(350, 700), new(-350, 700), new(-350, 0)
                    })
                }, new PFPoint(0, 0));
            // The table is a 25-point ring, with 24 segments of about fifteen degrees each,
            // approximating a circle of radius 600 around (0,602). The four open chains are corner
            // arcs that reach x ±602 and y 0 and 1204. They make the bounding box 1204 square,
            // slightly larger than the circle's own 1200. That depth of 1204 places this entry
            // between DiningThree and DiningFour in the sorted array.
            case FurnitureType.DiningRound:
                return new FurnitureObject(FurnitureType.DiningRound, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(174, 30), new(204, 0), new(372, 0), new(518, 84), new(602, 230), new(602, 398),
                        new(572, 428)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-572, 428), new(-602, 398), new(-602, 230), new(-518, 84), new(-372, 0), new(-204, 0),
                        new(-174, 30)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-174, 1174), new(-204, 1204), new(-372, 1204), new(-518, 1120), new(-602, 974), new(-602, 806),
                        new(-572, 776), 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(572, 776), new(602, 806), new(602, 974), new(518, 1120), new(372, 1204), new(204, 1204), new(174, 1174),
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(424, 1026), new(300, 1122), new(155, 1182), new(0, 1202), new(-155, 1182), new(-300, 1122), new(-424, 1026),
                        new(-520, 902), new(-580, 757), new(-600, 602), new(-580, 447), new(-520, 302), new(-424, 178), new(-300, 83), new(-155, 23),
                        new(0, 2), new(155, 23), new(300, 83), new(424, 178), new(520, 302), new(580, 447), new(600, 602), new(580, 757), 
                        new(520, 902), new(424, 1026)
                    })
                }, new PFPoint(0, 0));
            // The same interior chains as Bed, but the outer ring is the 1800 by 2000 body alone,
            // without the side blocks. The lines at x = ±900 from y 0 to 400 still appear and now
            // lie on the ring's own sides. Width 1800, against 2600 for Bed.
            case FurnitureType.BedWithoutSides:
                return new FurnitureObject(FurnitureType.BedWithoutSides, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-900,0), new(900,0), new(900,2000), new(-900,2000), new(-900,0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(600,500), new(600,800), new(900,800)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(900,800), new(600,500)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-800,500), new(-800,100), new(-100,100), new(-100,500)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(600,500), new(-900,500)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(100,500), new(100,100), new(800,100), new(800,600),
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(800,600), new(700,600)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(900,400), new(900,0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-900,400), new(-900,0)
                    })
                }, new PFPoint(0, 0));
            // The outer ring is 500 by 350, and the basin is 290 by 210 (x -145..145, y 100..310).
            // It uses the same drain ring around (0,150) as KitchenSink and Sink.
            case FurnitureType.SinkToilet:
                return new FurnitureObject(FurnitureType.SinkToilet, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(250, 350), new(250, 0), new(-250, 0), new(-250, 350), new(250, 350)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(145, 310), new(145, 100), new(-145, 100), new(-145, 310), new(145, 310)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(20,150), new(6,169), new(-16,162), new(-16,138), new(6,131), new(20,150)
                    })
                }, new PFPoint(0, 0));
            
            // The area lines form SofaSmall mirrored top to bottom by y' = 2500 - y. For example,
            // SofaSmall's y = 200 line becomes y = 2300, and its 0..800 span becomes 2500..1700.
            // The 1000 by 500 seat ring sits between the TV rings at y 0..250 and the sofa.
            // Bounding box: x -800..800, y 0..2500.
            case FurnitureType.SeatingXS:
                return new FurnitureObject(FurnitureType.SeatingXS, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-500, 1300), new(500, 1300), new(500, 800), new(-500, 800), new(-500, 1300) // seat
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(0, 1700), new(0, 2300) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 2300), new(-650, 1700) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 2300), new(650, 1700) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 2300), new(650, 2300) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-800, 1700), new(-800, 2500), new(800, 2500), new(800, 1700), new(-800, 1700) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(590, 140), new(590, 110), new(-590, 110), new(-590, 140), new(590, 140) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(700, 250), new(700, 0), new(-700, 0), new(-700, 250), new(700, 250) // seat back
                    })
                }, new PFPoint(0, 0));
            // The area lines form SofaLarge mirrored by y' = 2726 - y, with its verticals at ±850
            // and ±283 running from y 1926 to 2526. The seat ring is 1000 by 500 at y 1000..1500.
            // Points span x -1000..1000 and y 0..2726. The comment written in another language
            // marks a line that belongs to the same area group.
            case FurnitureType.SeatingS:
                return new FurnitureObject(FurnitureType.SeatingS, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(590, 140), new(590, 110), new(-590, 110), new(-590, 140), new(590, 140) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(700, 250), new(700, 0), new(-700, 0), new(-700, 250), new(700, 250) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-500, 1500), new(500, 1500), new(500, 1000), new(-500, 1000), new(-500, 1500) // seat
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>() // area visualization
                    {
                        new(-1000, 1926), new(-1000, 2726), new(1000, 2726), new(1000, 1926), new(-1000, 1926)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-850, 2526), new(-850, 1926) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-850, 2526), new(850, 2526) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(283, 2526), new(283, 1926) //ana alanı
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(850, 2526), new( 850, 1926) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-283, 2526), new(-283, 1926) // area visualization
                    })
                }, new PFPoint(0, 0));
            // Contains the same polylines as SeatingS in a different order, plus the Chair shape
            // turned a quarter turn. The ring at x 1153..1903 is 750 by 800. Its open U runs 550
            // deep and 500 tall, starting 200 from the back at x = 1903, like Chair's U starting
            // at y = 200. This chair pushes the width to x -1000..1903, 2903 in all.
            case FurnitureType.SeatingSWide:
                return new FurnitureObject(FurnitureType.SeatingSWide, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1153, 1641), new(1903, 1641), new(1903,841), new(1153, 841), new(1153, 1641) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1153, 1491), new(1703, 1491), new(1703, 991), new(1153, 991) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-283, 2526), new(-283, 1926) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(850, 2526), new(850,  1926) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(283, 2526), new(283, 1926) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-850, 2526), new(850, 2526) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-850, 2526), new(-850, 1926) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1000, 1926), new(-1000, 2726), new(1000, 2726), new(1000, 1926), new(-1000, 1926) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-500, 1500), new(500, 1500), new(500, 1000), new(-500, 1000), new(-500, 1500) // seat
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(700, 250), new(700, 0), new(-700, 0), new(-700, 250), new(700, 250) // back rest
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(590, 140), new(590, 110), new(-590, 110), new(-590, 140), new(590, 140) // back rest
                    })
                }, new PFPoint(0, 0));
            // The first ring wraps the whole group. It steps out to x 1888 where the turned chair
            // at 1138..1888 projects, and reaches y 3200 where the sofa does. The area lines are
            // SofaLarge mirrored by y' = 3200 - y. The 1000 by 500 seat ring, at x -515..485, is
            // offset 15 to the left of centre. Bounding box: x -1300..1888, y 0..3200.
            case FurnitureType.SeatingM:
                return new FurnitureObject(FurnitureType.SeatingM, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1138, 1997), new(1888, 1997), new(1888,1197), new(1138, 1197), new(1138, 1997) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1138, 1847), new(1688, 1847), new(1688, 1347), new(1138, 1347) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1000,3200), new(1000, 3200), new(1000, 2995), new(1734, 2995), new(1734, 1997), new(1888, 1997), new(1888, 1197),
                        new(1734, 1197), new(1734, 879), new(-1300, 879), new(-1300, 2995), new(-1000, 2995), new(-1000, 3200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-515, 1856), new(485, 1856), new(485, 1356), new(-515, 1356), new(-515, 1856)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1000, 2400), new(-1000, 3200), new(1000, 3200), new(1000, 2400), new(-1000, 2400)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-850, 3000), new(-850, 2400) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-850, 3000), new(850, 3000) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(283, 3000), new(283, 2400) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(850, 3000), new(850, 2400) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-283, 3000), new(-283, 2400) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(590, 140), new(590, 110), new(-590, 110), new(-590, 140), new(590, 140) // back rest
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(700, 250), new(700, 0), new(-700, 0), new(-700, 250), new(700, 250) // back rest
                    })
                }, new PFPoint(0, 0));
            // The L-shaped ring and its inner chains are SofaCorner turned half a turn by x' = -x
            // - 450 and y' = 3579 - y. For example, (1000,0) maps to (-1450,3579) and the divider
            // at -283 maps to -167. The turned chair spans x 650..1400. Two open chains along x =
            // -1300, y = 879 and x = 1250 outline the rest. The seat ring is 700 by 700.
            case FurnitureType.SeatingMDeep:
                return new FurnitureObject(FurnitureType.SeatingMDeep, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1300, 2179), new(-1300, 879), new(1250, 879), new(1250, 1529)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 2329), new(1400, 2329), new(1400, 1529), new(650, 1529), new(650, 2329) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 2179), new(1200, 2179), new(1200, 1679), new(650, 1679) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1250, 2329), new(1250, 3379), new(550, 3379)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-400, 1579), new(300, 1579), new(300, 2279), new(-400, 2279), new(-400, 1579) // seat
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-167, 3379), new(-167, 2779)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1450,3579), new(550,3579), new(550, 2779), new(-733, 2779), new(-733, 2179), new(-1450, 2179), new(-1450, 3579)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, 2779), new(400, 3379), new(-1300, 3379), new(-1300, 2179)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1300, 2779), new(-733, 2779), new(-733, 3379)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(590, 140), new(590, 110), new(-590, 110), new(-590, 140), new(590, 140) // back rest
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(700, 250), new(700, 0), new(-700, 0), new(-700, 250), new(700, 250) // back rest
                    })
                }, new PFPoint(0, 0));        
            // The ring at x 950..1750, y 1100..2700 and the four lines inside it form SofaSmall
            // turned a quarter turn. Its back lies at x = 1750, its back line at x = 1550 is 200
            // in, and its divider sits at y = 1900, midway between 1100 and 2700. The area lines
            // are SofaSmall mirrored by y' = 3800 - y. Bounding box: x -1100..1750, y 0..3800.
            case FurnitureType.SeatingMDeepest:
                return new FurnitureObject(FurnitureType.SeatingMDeepest, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1550, 2700), new(1550, 3600), new(800, 3600), new(800, 3800), new(-800, 3800), new(-800, 3600), new(-1100, 3600),
                        new(-1100, 879), new(1550, 879), new(1550, 1100), new(1750, 1100), new(1750, 2700), new(1550, 2700)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(0, 3000), new(0, 3600) // area visualization 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 3600), new(-650, 3000) // area visualization 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 3600), new(650,3000) // area visualization 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 3600), new(650, 3600) // area visualization 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-800, 3000), new(-800, 3800), new(800, 3800), new(800, 3000), new(-800, 3000) // area visualization 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-450, 2450), new(-450, 1350), new(450, 1350), new(450, 2450), new(-450, 2450) // seat
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(950, 2700), new(1750, 2700), new(1750, 1100), new(950, 1100), new(950, 2700) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1550, 2550), new(1550, 1250)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1550, 1250), new(950, 1250)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1550, 2550), new(950, 2550)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(950, 1900), new(1550, 1900)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(590, 140), new(590, 110), new(-590, 110), new(-590, 140), new(590, 140) // back rest
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(700, 250), new(700, 0), new(-700, 0), new(-700, 250), new(700, 250) // back rest
                    })
                }, new PFPoint(0, 0));        
            // The corner sofa at x -1725..275, y 2556..3956 is SofaCorner turned half a turn by x'
            // = -x - 725 and y' = 3956 - y. For example, (283,1400) maps to (-1008,2556). The
            // first ring wraps the group and the turned chair at x 1038..1788. The 1100 by 900
            // seat ring spans y 1556..2456. Bounding box: x -1725..1788, y 0..3956.
            case FurnitureType.SeatingL:
                return new FurnitureObject(FurnitureType.SeatingL, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1725, 3956), new(275, 3956), new(275, 3751), new(1634, 3751), new(1634, 2397), new(1788,2397), new(1788, 1597),
                        new(1634, 1597), new(1634, 750), new(-1634, 750), new(-1634, 2556), new(-1725, 2556), new(-1725, 3956)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1038, 2397), new(1788, 2397), new(1788, 1597), new(1038, 1597), new(1038, 2397) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1038, 2247), new(1588, 2247), new(1588, 1747), new(1038, 1747) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1575, 2556), new(-1725, 2556), new(-1725, 3156), new(-1725, 3956), new(275,3956), new(275, 3156), new(-1575, 3156),
                        new(-1575, 3756), new(125, 3756), new(125, 3156)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-442, 3756), new(-442, 3156)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1575, 3156), new(-1575,2556), new(-1008, 2556), new(-1008, 3156), new(-1008, 3756)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(535, 2456), new(-565, 2456), new(-565,1556), new(535, 1556), new(535, 2456) // seat
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(700, 250), new(700, 0), new(-700, 0), new(-700, 250), new(700, 250) // back rest
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(590, 140), new(590, 110), new(-590, 110), new(-590, 140), new(590, 140) // back rest
                    })
                }, new PFPoint(0, 0));
            // The SeatingL geometry moved down by 750, with the TV rings left out. For example,
            // the wrapping ring's (1634,750) becomes (1634,0), and its top at 3956 becomes 3206.
            // The corner sofa therefore maps from SofaCorner by x' = -x - 725 and y' = 3206 - y.
            // The lowest point is y = 0 on the wrapping ring, and the depth is 3206.
            case FurnitureType.SeatingLWithoutTV:
                return new FurnitureObject(FurnitureType.SeatingLWithoutTV, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1038, 1497), new( 1588, 1497), new(1588, 997), new(1038, 997) // back rest
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1725, 3206), new(275, 3206), new(275, 3001), new(1634, 3001), new(1634, 1647), new(1788,1647), new(1788, 847),
                        new(1634, 847), new(1634, 0), new(-1634, 0), new(-1634, 1806), new(-1725, 1806), new(-1725, 3206)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1038, 1647), new(1788, 1647), new(1788, 847), new(1038, 847), new(1038, 1647) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(535, 1706), new(-565, 1706), new(-565, 806), new(535, 806), new(535, 1706) // seat
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1575, 2406), new(-1575, 1806), new(-1008, 1806), new(-1008, 2406), new(-1008, 3006)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-442, 3006), new(-442, 2406)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1575, 1806), new(-1725, 1806), new(-1725, 2406), new(-1725, 3206), new(275, 3206), new(275, 2406), new(-1575, 2406),
                        new(-1575, 3006), new(125, 3006), new(125, 2406)
                    })
                }, new PFPoint(0, 0));
            // Jambs of 50 by 100 sit at x ±300..±350, with the opening line across y = 0. The leaf
            // is a 600 by 50 ring tilted about ten degrees, with 591² + 104² ≈ 600². The short arc
            // from (-300,50) to (-291,154) lies on a circle of radius 600 around (300,50), so it
            // shows the leaf only slightly open.
            case FurnitureType.MiniDoor:
                return new FurnitureObject(FurnitureType.MiniDoor, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(300, -50), new(350, -50), new(350, 50), new(300, 50), new(300,-50)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-350, -50), new(-300, -50), new(-300, 50), new(-350,50), new (-350, -50)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-300, 0), new(300,0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-300, 105), new(291, 1), new(300, 50), new(-291, 154), new(-300, 105)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-300, 50), new(-299, 76), new(-298, 102), new(-295, 128), new(-291, 154)
                    })
                }, new PFPoint(0, 0));
            // A single 700 by 50 ring from x 150 to 850 and y -25 to 25. Unlike most shapes, it is
            // not centred on x = 0, so its bounding box begins 150 to the right of the origin.
            // Width 700, depth 50.
            case FurnitureType.SlidingDoor:
                return new FurnitureObject(FurnitureType.SlidingDoor, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(150, -25), new(850, -25), new(850, 25), new(150, 25), new(150, -25)
                    })
                }, new PFPoint(0, 0));
            // Two copies of the Door leaf layout, mirrored about x = 0. The left arc is centred on
            // (-800,50) and the right arc on (800,50), both with radius 800, and they meet at
            // (0,50). The leaves sit at x ±750..±800, and the jambs at ±800..±850 straddle y = 0.
            // Opening lines run from 0 out to ±800. Bounding box: x -850..850, y -50..850.
            case FurnitureType.DoubleDoor:
                return new FurnitureObject(FurnitureType.DoubleDoor, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(0, 0), new(-800, 0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-800, 850), new(-716, 846), new(-634, 833), new(-553, 811), new(-475, 781), new(-400, 743), new(-330, 697), new(-265, 645), new(-205, 585),
                        new(-153, 520), new(-107, 450), new(-69, 375), new(-39, 297), new(-17, 216), new(-4, 134), new(0, 50), 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-750, 850), new(-750, 50), new(-800, 50), new(-800, 850), new(-750, 850)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-800, -50), new(-850, -50), new(-850, 50), new(-800, 50), new(-800, -50)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(0, 0), new(800, 0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(800, 850), new(716, 846), new(634, 833), new(553, 811), new(475, 781), new(400, 743), new(330, 697), new(265, 645), new(205, 585),
                        new(153, 520), new(107, 450), new(69, 375), new(39, 297), new(17, 216), new(4, 134), new(0, 50), 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(750, 850), new(750, 50), new(800, 50), new(800, 850), new(750, 850)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(800, -50), new(850, -50), new(850, 50), new(800, 50), new(800, -50)
                    })
                }, new PFPoint(0, 0));
            // A smaller Door. The arc is centred on (300,50) with radius 600, with its middle
            // point (0,570) giving 300² + 520² ≈ 600². The leaf is 50 by 600 at x 250..300, and
            // the 50 by 100 jambs sit at x ±300..±350. Bounding box: x -350..350, y -50..650.
            case FurnitureType.SmallDoor:
                return new FurnitureObject(FurnitureType.SmallDoor, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-300, 0), new(300, 0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(250, 650), new(250, 50), new(300, 50), new(300, 650), new(250, 650)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(300, 650), new(237, 647), new(175, 637), new(115, 621), new(56, 598), new(0, 570), new(-53, 535), new(-101, 496), new(-146, 451), new(-185, 403), new(-220, 350), new(-248, 294), new(-271, 235), new(-287, 175), new(-297, 113), new(-300, 50), // door end
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(300, -50), new(350, -50), new(350, 50), new(300, 50), new(300, -50)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-350, -50), new(-300, -50), new(-300, 50), new(-350, 50), new(-350, -50)
                    })
                }, new PFPoint(0, 0));
            // The table spans x -400..400 and y 250..2250, with 400-wide end bumps at y 0..250 and
            // 2250..2500. Three 400-tall side bumps per side sit at y 450..850, 1050..1450 and
            // 1650..2050. That makes eight bumps in all. Four open lines redraw the table edges
            // across them. Width 1300, depth 2500. This type is not in diningSizesSorted.
            case FurnitureType.DiningEight:
                return new FurnitureObject(FurnitureType.DiningEight, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(200, 0), new(-200, 0), new(-200,250), new(-400, 250), new(-400, 450), new(-650, 450), new(-650, 850), new(-400, 850), new(-400, 1050), new(-650, 1050),
                        new(-650, 1450), new(-400, 1450), new(-400, 1650), new(-650, 1650), new(-650, 2050), new(-400, 2050), new(-400, 2250), new(-200, 2250), new(-200, 2500),
                        new(200, 2500), new(200, 2250), new(400, 2250), new(400, 2050), new(650, 2050), new(650, 1650), new(400, 1650), new(400, 1450), new(650, 1450),  new(650, 1050),
                        new(400, 1050), new(400, 850), new(650, 850), new(650, 450), new(400, 450), new(400, 250), new(200, 250), new(200, 0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(200, 250), new(-200, 250)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-200, 2250), new(200, 2250) 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, 450), new(400, 2050)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-400, 450), new(-400, 2050)
                    })
                }, new PFPoint(0, 0));
            // A single 600 by 600 ring with the same corners as the KitchenFridge outline, but
            // tracing them in a different order and without the diagonals.
            case FurnitureType.Laundry:
                return new FurnitureObject(FurnitureType.Laundry, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-300, 0), new(300, 0), new(300, 600), new(-300, 600), new(-300, 0)
                    })
                }, new PFPoint(0, 0));
            // The outline starts at (-250,200), dips to a 500 by 200 block at y 0..200, then runs
            // out to (750,200). From there it climbs a curved edge up to a top near (-184,1919)
            // and comes down the straight x = -750 side. The separate lines at y 400, 250 and 200
            // cross the shape. Bounding box: x -750..750, y 0..1919.
            case FurnitureType.Piano:
                return new FurnitureObject(FurnitureType.Piano, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(250, 250), new(-250, 250)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-375, 200), new(250, 200)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-250, 200), new(-250, 0), new(250, 0), new(250, 200), new(750, 200), new(750, 400), new(749, 505), new(744, 609), new(727, 712), new(687, 808), new(620, 887), new(546, 961), new(484, 1045), new(438, 1139), new(406, 1238), new(386, 1341),
                        new(363, 1499), new(306, 1636), new(216, 1753), new(99, 1843), new(-37, 1900), new(-184, 1919), new(-330, 1900), new(-467, 1843), new(-584, 1753), new(-674, 1636),
                        new(-731, 1499), new(-750, 1353), new(-750, 400), new(-750, 200),new(-250, 200), 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(750, 400), new(-750, 400)
                    })
                }, new PFPoint(0, 0));
            // Contains the same polylines as SeatingXS plus the turned Chair shape at x
            // 1000..1750, y 650..1450. Its U is 550 deep and 500 tall and starts 200 in from x =
            // 1750. The first chain carries a seat comment, but it draws that chair's inner U. The
            // chair widens the bounding box from x -800..800 to x -800..1750.
            case FurnitureType.SeatingXSWide:
                return new FurnitureObject(FurnitureType.SeatingXSWide, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1000, 1300), new(1550, 1300), new(1550, 800), new(1000, 800) // seat
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1000, 1450), new(1750,1450), new(1750,650), new(1000,650), new(1000, 1450) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-500, 1300), new(500, 1300), new(500, 800), new(-500, 800), new(-500, 1300) // seat
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(0, 1700), new(0, 2300) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 2300), new(-650, 1700) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(650, 2300), new(650, 1700) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-650, 2300), new(650, 2300) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-800, 1700), new(-800, 2500), new(800, 2500), new(800, 1700), new(-800, 1700) // area visualization
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(590, 140), new(590, 110), new(-590, 110), new(-590, 140), new(590, 140) // back rest
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(700, 250), new(700, 0), new(-700, 0), new(-700, 250), new(700, 250) // back rest
                    })
                }, new PFPoint(0, 0));
            // The wrapping ring projects to x 1788 twice, once for each turned chair, at y
            // 1497..2297 and 2497..3297. The corner sofa is SeatingL's moved by (-100, +400),
            // mapping from SofaCorner by x' = -x - 825 and y' = 4356 - y. For example, the divider
            // at -283 maps to -542. The seat ring spans y 1985..2885. Bounding box: x -1825..1788,
            // y 0..4356.
            case FurnitureType.SeatingXL:
                return new FurnitureObject(FurnitureType.SeatingXL, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint> // back rest
                    {
                        new(1788, 2297), new(1788, 1497), new(1634, 1497), new(1634, 950), new(-1734, 950), new(-1734, 2956), new(-1825, 2956), new(-1825, 4356), new(175, 4356),
                        new(175, 4151), new(1634, 4151), new(1634, 3297), new(1788, 3297), new(1788, 2497), new(1634, 2497), new(1634, 2297), new(1788, 2297), 
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1038, 2147), new(1588,2147), new(1588,1647), new(1038, 1647) // back rest
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1038, 2297), new(1788, 2297), new(1788,1497), new(1038, 1497), new(1038,2297) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1038, 3147), new(1588, 3147), new(1588,2647), new(1038,2647) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(1038, 3297), new(1788, 3297), new(1788,2497), new(1038, 2497), new(1038,3297) // seat back
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(535, 2885), new(-565, 2885), new(-565, 1985), new(535, 1985), new(535, 2885) // seat
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1675, 3556), new(-1675, 2956), new(-1108, 2956), new(-1108, 3556), new(-1108, 4156)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-542, 4156), new(-542, 3556)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-1675, 2956), new(-1825, 2956), new(-1825, 3556), new(-1825, 4356), new(175, 4356), new(175, 3556), new(-1675, 3556), new(-1675, 4156),
                        new(25, 4156), new(25, 3556)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(700, 250), new(700, 0), new(-700, 0), new(-700, 250), new(700, 250) // back rest
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(590, 140), new(590, 110), new(-590, 110), new(-590, 140), new(590, 140) // back rest
                    })
                }, new PFPoint(0, 0));
            // The table spans x -400..400 and y 250..1750. Two 450-tall side bumps per side sit at
            // y 425..875 and 1125..1575. The 450-wide end bumps differ in depth: 250 at the bottom
            // (y 0..250) but 225 at the top (1750..1975). This gives six bumps, a width of 1300
            // and a depth of 1975. This type is not in diningSizesSorted.
            case FurnitureType.DiningSixB:
                return new FurnitureObject(FurnitureType.DiningSixB, new List<PFPolyline>
                {
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(400, 425), new(400, 1575)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(225, 0), new(-225, 0), new(-225, 250), new(-400, 250), new(-400,425), new(-650, 425), new(-650, 875), new(-400, 875), new(-400, 1125), new(-650, 1125), new(-650, 1575), new(-400, 1575), new(-400, 1750),
                        new(-225, 1750), new(-225, 1975), new (225, 1975), new(225, 1750), new(400, 1750), new(400, 1575), new(650, 1575), new(650, 1125), new(400, 1125), new(400, 875), new(650, 875), new(650, 425), new(400, 425),
                        new(400, 250), new(225, 250), new(225, 0)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-400, 425), new(-400, 1575)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(-225, 1750), new(225, 1750)
                    }),
                    new PFPolyline(new List<ClipperLib.IntPoint>
                    {
                        new(225, 250), new(-225, 250)
                    })
                }, new PFPoint(0, 0));
            // The only branch that reads identifier. Its geometry, type and origin are whatever
            // ExternalFurnitureLibrary.GetBlockGeometry returns for it. GetFurnitureWidth and
            // GetFurnitureDepth reach this branch with identifier set to null.
            case FurnitureType.External:
                return ExternalFurnitureLibrary.GetBlockGeometry(identifier);
            // Catches every FurnitureType value without its own case, including integers cast to
            // the enum that match no named member.
            default:
                // The result is tagged FurnitureType.Chair, not the requested type. Its geometry
                // is a 900 by 800 ring with a 600-wide open U from y 200 to 800, so it reports the
                // same type as the Chair case but is 100 wider and 50 deeper.
                return new FurnitureObject(FurnitureType.Chair, new List<PFPolyline>{
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(450, 800), new(450, 0), new(-450, 0), new(-450, 800), new(450, 800) }),
                    new PFPolyline(new List<ClipperLib.IntPoint>{ new(300, 800), new(300, 200), new(-300, 200), new(-300, 800) })
                }, new PFPoint(0, 0));
        }
    }

    /// <summary>
    /// Builds the complete shape, detail and area chains included, with no identifier, then returns
    /// DiffX of a PFBoundingBox over its Polylines. For example, SeatingXS's seat spans only x
    /// -500..500, but its area ring reaches ±800, so the points passed span 1600. For External, the
    /// width depends on GetBlockGeometry(null).
    /// </summary>
    public static long GetFurnitureWidth(FurnitureType name)
    {
        // Each call constructs a new FurnitureObject and all of its point lists only to measure
        // them, so repeated calls repeat that whole build.
        return new PFBoundingBox(GetFurniture(name, null).Polylines).DiffX();
    }
    
    /// <summary>
    /// Same steps as GetFurnitureWidth, but using DiffY. The y spread of the points passed runs,
    /// for example, 0..750 for Chair, 0..2000 for Bed and 0..2726 for SeatingS, where the mirrored
    /// area ring sets the top.
    /// </summary>
    public static long GetFurnitureDepth(FurnitureType name)
    {
        // The extents come from the hardcoded point lists. SlidingDoor and the door types reach
        // below y = 0, so their span runs from a negative y, such as -50..850 for Door.
        return new PFBoundingBox(GetFurniture(name, null).Polylines).DiffY();
    }

    /// <summary>
    /// Lists five dining types in ascending order of the depth drawn above: 800 for DiningTwo, 1050
    /// for DiningThree, 1204 for DiningRound, 1500 for DiningFour and 2000 for DiningSix. Each of
    /// the five has a bounding box 1300 wide, except DiningRound at 1204. DiningEight and
    /// DiningSixB are not in the array, so any lookup that walks it never reaches them. Reordering
    /// the array breaks the depth order unless the shapes change to match.
    /// </summary>
    public static readonly FurnitureType[] diningSizesSorted = {FurnitureType.DiningTwo, FurnitureType.DiningThree, FurnitureType.DiningRound, FurnitureType.DiningFour, FurnitureType.DiningSix};
}
