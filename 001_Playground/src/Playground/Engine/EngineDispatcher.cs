/*
 * Routes a JSON engine request to a handler chosen by its action field, reusing one
 * CompletionEngine and one ApiPlanCompletion for each dispatcher.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Playground.Engine;

public sealed partial class EngineDispatcher
{
    private readonly CompletionEngine engine=new();
    private readonly ApiPlanCompletion api=new();
    public object? Execute(JObject request)
    {
        if(request is null) throw new ArgumentException("Missing engine request.");
        // A missing action falls back to the plain completion, and an unrecognised one throws.
        return (string?)request["action"] switch
        {
            "predictProgram"=>ProgramPrediction.Predict(request["input"] as JObject),
            "completeBatch"=>CompleteBatch(request),
            "completeApi"=>api.Complete(request),
            "complete"or null=>engine.Complete(request),
            _=>throw new ArgumentException("Unknown engine action.")
        };
    }
}
