using System;
using Newtonsoft.Json.Linq;

namespace Playground.Engine;

public sealed partial class EngineDispatcher
{
    /// <summary>
    /// Completes several candidates through this dispatcher's engine, so they share its plan cache
    /// and the request's settings; a candidate that fails keeps its error beside its seed instead of
    /// failing the batch.
    /// </summary>
    private JObject CompleteBatch(JObject request)
    {
        if (request["candidates"] is not JArray candidates || candidates.Count is < 1 or > 32)
            throw new ArgumentException("A batch must contain between 1 and 32 candidates.");
        JArray completed = new JArray();
        foreach (JToken candidate in candidates)
        {
            try
            {
                JObject drawing = JObject.FromObject(engine.Complete(new JObject
                {
                    ["candidate"] = candidate.DeepClone(),
                    ["input"] = request["input"]?.DeepClone(),
                    ["settings"] = request["settings"]?.DeepClone(),
                }));
                completed.Add(new JObject { ["seed"] = candidate["seed"]?.DeepClone(), ["drawing"] = drawing });
            }
            catch (ArgumentException error)
            {
                completed.Add(new JObject { ["seed"] = candidate["seed"]?.DeepClone(), ["error"] = error.Message });
            }
        }
        return new JObject { ["completed"] = completed };
    }
}
