// The engine keeps its configuration in static state (AppConfig), so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
