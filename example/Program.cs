// Drives a stand-in router: syncs, routes each SOURCE:DESTINATION argument, prints the crosspoints.
using MelreRex;
using Router;

var router = new StandInRouter(
    Enumerable.Range(1, 16).Select(i => $"Camera {i}").ToArray(),
    Enumerable.Range(1, 16).Select(i => $"Monitor {i}").ToArray());
var driver = new RossProbelDriver(router);
var synced = new TaskCompletionSource();
driver.SourceChanged += (_, e) =>
{
    Console.WriteLine($"SourceChanged {e.Id}: {e.Name}");
    // Sync counts as done once the source whose id equals MaximumSources reports; Sources keeps a
    // spare entry at index 0, so that id is the last one.
    if (e.Id == driver.MaximumSources)
    {
        synced.TrySetResult();
    }
};
driver.DestinationChanged += (_, e) =>
    Console.WriteLine($"DestinationChanged {e.Id}: {e.Name} <- source {e.CurrentSource}");

driver.Register();
if (await Task.WhenAny(synced.Task, Task.Delay(5000)) != synced.Task)
{
    Console.WriteLine("Sync timed out");
}

foreach (var argument in args)
{
    // An argument such as 3:5 routes source 3 to destination 5; one without a colon, or with a
    // part that is not a number, throws here.
    var parts = argument.Split(':');
    var routed = await driver.Route(ushort.Parse(parts[0]), ushort.Parse(parts[1]));
    Console.WriteLine($"Route {argument}: {routed}");
}

foreach (var destination in driver.Destinations.Skip(1))
{
    // A blanked destination holds source 0, which reads the spare entry at index 0 of Sources.
    Console.WriteLine($"{destination.Name} <- {driver.Sources[destination.CurrentSource].Name}");
}
driver.Unregister();
