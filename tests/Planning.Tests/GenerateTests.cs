/*
 * Checks that Generate.RunMultipleAsync posts one request per try to the generation endpoint and
 * gathers what comes back, using a local HttpListener in place of that endpoint. The listener
 * records each posted body and answers every request with ok false. Each body must carry its own
 * try index while the caller's input stays at index 0. Each try must add false to the results
 * collection, and the service's feedback text must end up in FailureFeedback.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ClipperLib;
using Dorvomex.Entities;
using Geometry;
using Request = Planning.Generate.Input;
using Utils;
using Xunit;

namespace Planning.Tests;

public class GenerateTests
{
    [Fact]
    public async Task EachTryPostsTheInputWithItsOwnTryIndexAndTheServiceFeedbackIsKept()
    {
        // A local listener in place of the generation service: it keeps the posted bodies and
        // refuses every request the way the service reports its usage limit.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        // Binding to port 0 lets the system pick a free port. Stopping the probe releases that
        // port so the HttpListener can claim it through the prefix.
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        var bodies = new List<string>();
        var serving = Task.Run(async () =>
        {
            // Exactly two requests are served, one per try of RunMultipleAsync(2), so the serving
            // task ends once both tries have been answered.
            for (var i = 0; i < 2; i++)
            {
                var context = await listener.GetContextAsync();
                bodies.Add(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                var answer = Encoding.UTF8.GetBytes("{\"ok\":false,\"feedback\":\"Monthly attempt limit reached. Try again next month.\"}");
                await context.Response.OutputStream.WriteAsync(answer);
                context.Response.Close();
            }
        });
        // The endpoint is static, so this setting sends every Generate in the test process to the
        // local listener.
        Planning.Generate.Generate.GenerateEndpoint = url;

        var boundary = FindPlansTests.Rectangle(0, 0, 8000, 6000);
        var input = new Request.Input(
            new Request.Geometry(boundary, new List<PFPolyline> { new PFPolyline(new[] { new IntPoint(0, 0), new IntPoint(8000, 0) }) },
                new PFPoint(4000, 0), new List<Request.Override> { new Request.Override("Living", new PFPoint(2000, 2000)) }),
            new Request.Preferences(new Request.Program(1, 1, 1, 0, 1, 0, 0, 0), "NL"),
            new Request.Settings(true, 0),
            "user@example.com");
        var results = new ObservableCollection<bool>();
        // Made with no synchronization context, as 002's console EngineRunner makes it.
        System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        var generate = new Planning.Generate.Generate(input, new ObservableCollection<Plan>(), results);

        await generate.RunMultipleAsync(2);
        await serving;

        // Both tries were refused, so both results are false.
        Assert.Equal(new[] { false, false }, results);
        Assert.Equal("Monthly attempt limit reached. Try again next month.", generate.FailureFeedback);
        // Each body is parsed back into the request type, and only the body element of the
        // returned tuple is kept.
        var posted = bodies.Select(body => IO.SafeDeserialize<Request.Total>(body, true, out _).body).ToList();
        // The tries can arrive in either order, so the indices are sorted first: exactly one body
        // for try 0 and one for try 1.
        Assert.Equal(new[] { 0, 1 }, posted.Select(p => p.Settings.TryIndex).OrderBy(i => i));
        // 8000 x 6000 gives the area 48,000,000, so every try posts the same outline, program,
        // override, country and email.
        Assert.All(posted, p => Assert.Equal((48_000_000.0, 1, "Living", "NL", "user@example.com"),
            (p.Geometry.Boundary.Area(), p.Preferences.Program.Beds, p.Geometry.Overrides.Single().RoomFunction, p.Preferences.Country, p.Email)));
        // The indices were set on the posted copies, not on the caller's input.
        Assert.Equal(0, input.Settings.TryIndex);
    }
}
