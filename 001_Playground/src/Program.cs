/*
 * Serves line-delimited JSON requests: each line from stdin is parsed and handed to
 * EngineDispatcher, and the reply is written as one JSON line with id, ok, and either result or
 * error. Console output is sent to stderr, so stray writes cannot break the protocol.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Playground.Engine;
using Dorvomex.Settings;

class Program
{
    static void Main(string[] args)
    {
        // This must run first, because PredictProgram's static model reads HP.modelDirectory the
        // first time that class is used.
        HP.modelDirectory = Path.Combine(AppContext.BaseDirectory, "Models") + Path.DirectorySeparatorChar;

        TextWriter output = Console.Out;
        // Keep stdout reserved for responses; diagnostics go to stderr.
        Console.SetOut(Console.Error);

        EngineDispatcher dispatcher = new EngineDispatcher();
        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            // If parsing fails, id stays null and the error reply carries a null id.
            JToken? id = null;
            try
            {
                JObject request = JObject.Parse(line);
                id = request["id"];
                object result = dispatcher.Execute(request);
                output.WriteLine(JsonConvert.SerializeObject(new { id, ok = true, result }));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                output.WriteLine(JsonConvert.SerializeObject(new { id, ok = false, error = ex.Message }));
            }
            output.Flush();
        }
    }
}
