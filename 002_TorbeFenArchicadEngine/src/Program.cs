/*
 * Command-line entry that reads a request JSON file, runs the engine and writes the response JSON
 * to a second file. Any exception becomes a failure response. The exit code is 2 for a wrong
 * argument count, 0 for success and 1 for failure.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using TorbeFen.Archicad.Engine;

return await Main(args);

static async Task<int> Main(string[] args)
{
    // Reading ignores case, writing uses camelCase names, and null members are left out of the
    // output.
    var options = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    if (args.Length != 2)
    {
        Console.Error.WriteLine("Usage: TorbeFen.Archicad.Engine <request.json> <response.json>");
        return 2;
    }

    EngineResponse response;
    try
    {
        var requestJson = await File.ReadAllTextAsync(args[0]).ConfigureAwait(false);
        var request = JsonSerializer.Deserialize<EngineRequest>(requestJson, options)
            ?? throw new InvalidDataException("The request is empty.");
        response = await new EngineRunner(AppContext.BaseDirectory).RunAsync(request).ConfigureAwait(false);
    }
    catch (Exception ex)
    {
        // Only the exception message is kept, and no license is attached.
        response = EngineResponse.Failure("TorbeFen engine error: " + ex.Message);
    }

    var responseJson = JsonSerializer.Serialize(response, options);
    // Written even for failures; an error while writing is not caught here.
    await File.WriteAllTextAsync(args[1], responseJson).ConfigureAwait(false);
    return response.Ok ? 0 : 1;
}
