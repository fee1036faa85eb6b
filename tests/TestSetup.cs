// Test classes share one database file, the stand-in ports and timing-sensitive controls: run them one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
