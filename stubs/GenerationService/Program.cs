// Stand-in for the product's plan-generation services: starts GenerationServer on 127.0.0.1
// (port from the first argument, else a free one) and serves until the process is stopped.
using GenerationService;

using var server = new GenerationServer(args.Length > 0 ? int.Parse(args[0]) : 0);
Console.WriteLine(server.Url);
await Task.Delay(Timeout.Infinite);
