using Xunit;

// The game and the engine's stand-in keep static state (the logger, time, the scene): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
