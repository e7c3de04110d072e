// The editor's caches and the engine stand-in are static and single-threaded, as in Unity: run tests one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
