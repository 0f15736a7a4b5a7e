// Stand-in for the product's plan-generation services (generation-gateway, generator and
// locked-generator hosts), which cannot be had here: a plain HTTP server on 127.0.0.1 that reads
// the request the code sends and answers with rooms computed from that request (StripLayout).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using ClipperLib;
using Geometry;

namespace GenerationService;

public sealed class GenerationServer : IDisposable
{
    private readonly HttpListener listener = new();

    public GenerationServer(int port = 0)
    {
        Url = $"http://127.0.0.1:{(port > 0 ? port : FreePort())}/";
        listener.Prefixes.Add(Url);
        listener.Start();
        _ = Task.Run(ListenAsync);
    }

    public string Url { get; }

    /// <summary>Where 005 Generate posts (generation-gateway host).</summary>
    public string GatewayEndpoint => Url + "generation-gateway/";

    /// <summary>Where the playground generator posts (generator host).</summary>
    public string GeneratorEndpoint => Url + "generator/";

    /// <summary>Where the locked-room generator posts (locked-generator host).</summary>
    public string LockedEndpoint => Url + "locked-generator/";

    public void Dispose() => listener.Close();

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task ListenAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync().ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    private static void Answer(HttpListenerContext context)
    {
        string body;
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }
        var path = context.Request.Url!.AbsolutePath.Trim('/');
        string reply;
        var status = 200;
        try
        {
            reply = path switch
            {
                "generation-gateway" or "generator" => Generator.Answer(body),
                "locked-generator" => Locked(body),
                _ => throw new KeyNotFoundException()
            };
        }
        catch (KeyNotFoundException)
        {
            (status, reply) = (404, "{\"ok\":false,\"feedback\":\"Unknown endpoint.\"}");
        }
        catch (Exception exception)
        {
            (status, reply) = (400, new JsonObject { ["ok"] = false, ["feedback"] = exception.Message }.ToJsonString());
        }
        var bytes = Encoding.UTF8.GetBytes(reply);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    /// <summary>
    /// Locked-room request as 002 posts it: input.boundary/entrance in metres, input.attempts,
    /// continuation.candidate.rooms with roomKey, function and polygon, continuation.lockedRooms.
    /// Locked rooms stay; the rest of the outline is split again among the unlocked functions.
    /// </summary>
    private static string Locked(string body)
    {
        var root = JsonNode.Parse(body)!.AsObject();
        var input = root["input"]!.AsObject();
        var continuation = root["continuation"]!.AsObject();
        var rooms = continuation["candidate"]?["rooms"]?.AsArray() ?? new JsonArray();
        var keys = (continuation["lockedRooms"]?.AsArray() ?? new JsonArray()).Select(key => (string)key!).ToHashSet();
        var locked = rooms.Where(room => keys.Contains((string)room!["roomKey"]!)).ToList();
        var functions = rooms.Where(room => !keys.Contains((string)room!["roomKey"]!)).Select(room => (string)room!["function"]!).ToList();
        var boundary = Polygon(input["boundary"]!.AsArray());
        var region = boundary.ClipDifference(locked.Select(room => Polygon(room!["polygon"]!.AsArray()))).ToList();
        if (functions.Count == 0 || region.Count == 0)
        {
            return new JsonObject { ["ok"] = false, ["error"] = new JsonObject { ["code"] = "NO_LOCKED_ALTERNATIVES", ["message"] = "Every room is locked; nothing is left to rearrange." } }.ToJsonString();
        }
        var entranceNode = continuation["candidate"]?["entrance"] ?? input["entrance"]!;
        var entrance = ToMillimetres(entranceNode.AsArray());
        var attempts = (int?)input["attempts"] ?? 1;
        var candidates = new JsonArray();
        var seen = new HashSet<string>();
        for (var seed = 0; seed < attempts; seed++)
        {
            var layout = StripLayout.Split(region, entrance, functions, seed, false);
            var candidateRooms = new JsonArray(locked.Select(room => room!.DeepClone()).ToArray());
            foreach (var (function, polygon) in layout)
            {
                candidateRooms.Add(new JsonObject { ["function"] = function, ["polygon"] = new JsonArray(polygon.Points.Select(point => (JsonNode)new JsonArray(point.X / 1000.0, point.Y / 1000.0)).ToArray()) });
            }
            if (seen.Add(candidateRooms.ToJsonString()))
            {
                candidates.Add(new JsonObject { ["rooms"] = candidateRooms, ["entrance"] = entranceNode.DeepClone(), ["seed"] = seed });
            }
        }
        return new JsonObject { ["ok"] = true, ["candidates"] = candidates, ["requestedAttempts"] = attempts }.ToJsonString();
    }

    private static PFPolygon Polygon(JsonArray points) => new(points.Select(point => ToMillimetres(point!.AsArray())));

    private static IntPoint ToMillimetres(JsonArray point) =>
        new((long)Math.Round((double)point[0]! * 1000), (long)Math.Round((double)point[1]! * 1000));
}
