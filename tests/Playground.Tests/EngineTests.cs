/*
 * Drives EngineDispatcher with JSON request lines and checks its replies for program prediction,
 * completion, the API and batch variants, and a resubmitted furnishing state. Requests use metres,
 * and the saved state uses millimetres. The last test runs the program's Main over redirected
 * console streams to check the per-line error replies. The model directory and the door width
 * table are static, so they are shared by every test in the process.
 */
using Dorvomex.Settings;
using Newtonsoft.Json.Linq;
using Playground.Engine;
using Xunit;

namespace Playground.Tests;

// One class, so the test that runs Main (which redirects the console) never runs beside another.
public class EngineTests
{
    /// <summary>
    /// The flat is 10 m by 8 m, with its entrance at (1, 0) on the bottom edge.
    /// </summary>
    const string Outline = """{"boundary":[[0,0],[10,0],[10,8],[0,8]],"entrance":[1,0],"facadeEdges":[1,2]}""";
    /// <summary>
    /// The five rooms tile the 10 m x 8 m outline. Their order fixes the room indices the drawing
    /// reports: 0 circulation, 1 living, 2 bed (4–10 by 4–8 m), 3 bath, 4 kitchen.
    /// </summary>
    const string Rooms = """[{"function":"Circulation","polygon":[[0,0],[2,0],[2,4],[0,4]]},{"function":"Living","polygon":[[2,0],[10,0],[10,4],[2,4]]},{"function":"Bed","polygon":[[4,4],[10,4],[10,8],[4,8]]},{"function":"Bath","polygon":[[0,4],[2,4],[2,8],[0,8]]},{"function":"Kitchen","polygon":[[2,4],[4,4],[4,8],[2,8]]}]""";

    // Main points the model loaders at the Models folder beside the program before the first line.
    static EngineTests() => HP.modelDirectory = Path.Combine(AppContext.BaseDirectory, "Models") + Path.DirectorySeparatorChar;

    /// <summary>
    /// The reply object is converted to a JObject so the tests can index it by field name.
    /// </summary>
    static JObject Execute(EngineDispatcher dispatcher, string line) => JObject.FromObject(dispatcher.Execute(JObject.Parse(line)));

    [Fact]
    public void PredictProgramGivesTheRoomProgramInItsRanges()
    {
        var program = Execute(new EngineDispatcher(), """{"id":1,"action":"predictProgram","input":""" + Outline + "}")["program"];
        Assert.InRange((int)program["bedrooms"], 0, 4);
        Assert.InRange((int)program["bathrooms"], 1, 4);
        Assert.All(new[] { "wcs", "storage", "kitchen", "homeOffice", "laundry" }, key => Assert.InRange((int)program[key], 0, 1));
    }

    [Fact]
    public void CompletePlacesDoorsAndFurnitureAtRealSizesInMetres()
    {
        var dispatcher = new EngineDispatcher();
        // The request text has no opening brace and no id, so the same text can be sent with or
        // without an action.
        string request = """ "candidate":{"rooms":""" + Rooms + """},"input":""" + Outline + ""","settings":{}}""";
        var drawing = Execute(dispatcher, """{"id":2,"action":"complete",""" + request);
        var rooms = (JArray)drawing["rooms"];
        // Room 0, the circulation, carries the flat's 1.0 m entrance with its s flag set. Every
        // other room gets a 0.9 m door.
        Assert.Equal(1.0, (double)rooms[0]["en"]["w"]);
        Assert.True((bool)rooms[0]["en"]["s"]);
        Assert.All(rooms.Skip(1), room => Assert.Equal(0.9, (double)room["en"]["w"]));
        // Each piece is drawn in its own room: the bed lies inside the bedroom, 6 m by 4 m.
        var bed = drawing["furniture"].Single(item => (string)item["n"] == "Bed");
        // The bed's i is 2, the bedroom's index, and its b coordinates fall inside that room's
        // 4–10 by 4–8 m extent.
        Assert.Equal(2, (int)bed["i"]);
        Assert.InRange((double)bed["b"][0], 4, 10);
        Assert.InRange((double)bed["b"][1], 4, 8);
        Assert.Contains(drawing["furniture"], item => (string)item["n"] == "Toilet" && (int)item["i"] == 3);
        // The kitchen is listed under p rather than furniture, with room index 4 and h .92.
        Assert.Contains(drawing["p"], item => (string)item["n"] == "Kitchen" && (int)item["i"] == 4 && (double)item["h"] == .92);
        // A request without an action is a plain completion.
        Assert.True(JToken.DeepEquals(drawing, Execute(dispatcher, "{" + request)));
    }

    [Fact]
    public void WithDoubleBedsOffTheSmallerBedroomGetsASingleBed()
    {
        // The Replace cuts the bedroom at x = 7 m into two bedrooms of 3 m by 4 m each.
        string rooms = Rooms.Replace("""[[4,4],[10,4],[10,8],[4,8]]}""", """[[4,4],[7,4],[7,8],[4,8]]},{"function":"Bed","polygon":[[7,4],[10,4],[10,8],[7,8]]}""");
        var drawing = Execute(new EngineDispatcher(), """{"id":2,"action":"complete","candidate":{"rooms":""" + rooms + """},"input":""" + Outline + ""","settings":{"doubleBeds":false}}""");
        Assert.Contains(drawing["furniture"], item => (string)item["n"] == "BedSingle");
    }

    [Fact]
    public void SavedStateWithContextBeyondTheCoordinateLimitIsRefused()
    {
        var dispatcher = new EngineDispatcher();
        // The closing brace is left off so that further fields can be appended to the request.
        string request = """ "candidate":{"rooms":""" + Rooms + """},"input":""" + Outline + ""","settings":{}""";
        // The plain completion's r field holds the saved furnishing state, which is then sent back
        // with affectedRooms.
        var state = (JObject)Execute(dispatcher, "{" + request + "}")["r"];
        // 150 m lies past the 100 m every coordinate is held to.
        state["context"]["rooms"][0]["polygon"][2] = new JArray(150000, 4000);
        // A state that fails validation throws ArgumentException out of Execute instead of coming
        // back as a reply.
        var error = Assert.Throws<ArgumentException>(() => Execute(dispatcher, "{" + request + ""","furnishingState":""" + state + ""","affectedRooms":[0]}"""));
        Assert.StartsWith("Invalid saved furnishing state.", error.Message);
    }

    [Fact]
    public void CompleteApiUsesTheRequestDoorWidthsAndStripsFurnishing()
    {
        var completed = Execute(new EngineDispatcher(), """{"id":3,"action":"completeApi","candidates":[{"seed":5,"rooms":""" + Rooms + """}],"input":""" + Outline
            + ""","settings":{"doorWidths":{"interior":0.8,"entrance":1.1,"service":0.7}},"entranceOptions":{"adjustEntrance":true,"maxEntranceShift":0.5}}""")["completed"].Single();
        Assert.Equal(5, (int)completed["seed"]);
        var rooms = (JArray)completed["drawing"]["rooms"];
        // The request's widths, given in metres, replace the defaults: 1.1 for the entrance on
        // room 0 and 0.8 for the interior door of room 2.
        Assert.Equal(1.1, (double)rooms[0]["en"]["w"]);
        Assert.Equal(0.8, (double)rooms[2]["en"]["w"]);
        // completeApi drops every furnishing field from the drawing.
        Assert.All(new[] { "r", "furniture", "p", "c", "cc", "cr" }, name => Assert.Null(completed["drawing"][name]));
        // The widths hold for this request only.
        Assert.Equal(900, Furniture.doorWidths[Dorvomex.Furnishing.FurnitureType.Door]);
    }

    [Fact]
    public void CompleteBatchKeepsEachDrawingOrErrorWithItsSeed()
    {
        // The second candidate is a single Garage room, which the engine does not know.
        var completed = (JArray)Execute(new EngineDispatcher(), """{"id":4,"action":"completeBatch","candidates":[{"seed":7,"rooms":""" + Rooms
            + """},{"seed":8,"rooms":[{"function":"Garage","polygon":[[0,0],[10,0],[10,8],[0,8]]}]}],"input":""" + Outline + ""","settings":{}}""")["completed"];
        // Each candidate gets its own entry, in request order: the first has a furnished drawing,
        // the second an error, and both keep their seeds.
        Assert.Equal(7, (int)completed[0]["seed"]);
        Assert.Contains(completed[0]["drawing"]["furniture"], item => (string)item["n"] == "Bed");
        Assert.Equal(8, (int)completed[1]["seed"]);
        Assert.Equal("Unknown room function.", (string)completed[1]["error"]);
    }

    [Fact]
    public void BadLinesGetErrorRepliesFromMain()
    {
        // Each line fails in a different way: no input geometry, an unknown room function in an
        // action-less completion, an unknown action, and text that is not JSON.
        string[] lines =
        {
            """{"id":1,"action":"predictProgram"}""",
            """{"id":2,"candidate":{"rooms":[{"function":"Garage","polygon":[[0,0],[10,0],[10,8],[0,8]]}]},"input":""" + Outline + ""","settings":{}}""",
            """{"id":3,"action":"fly"}""",
            "not json",
        };
        // The real streams are saved so the finally block can restore them even if Main throws.
        TextReader input = Console.In;
        TextWriter output = Console.Out, error = Console.Error;
        var replies = new StringWriter();
        try
        {
            Console.SetIn(new StringReader(string.Join("\n", lines)));
            Console.SetOut(replies);
            // Diagnostic output is discarded, so only the replies are parsed below.
            Console.SetError(TextWriter.Null);
            // Main is reached by reflection through the assembly's entry point. It reads lines
            // until the string reader runs out.
            typeof(EngineDispatcher).Assembly.EntryPoint.Invoke(null, new object[] { Array.Empty<string>() });
        }
        finally
        {
            Console.SetIn(input);
            Console.SetOut(output);
            Console.SetError(error);
        }
        // Main writes one JSON reply per line.
        var got = replies.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(JObject.Parse).ToArray();
        Assert.All(got, reply => Assert.False((bool)reply["ok"]));
        // The line that is not JSON has no id to echo, so its reply's id is null and is compared
        // as an empty string.
        Assert.Equal(new[] { "1", "2", "3", "" }, got.Select(reply => (string)reply["id"] ?? ""));
        Assert.Equal("Missing input geometry.", (string)got[0]["error"]);
        Assert.Equal("Unknown room function.", (string)got[1]["error"]);
        Assert.Equal("Unknown engine action.", (string)got[2]["error"]);
        Assert.StartsWith("Unexpected character", (string)got[3]["error"]);
    }
}
