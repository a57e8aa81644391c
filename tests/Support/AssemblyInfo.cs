using Xunit;

// The library keeps its configuration and sessions in static state, so the hosts of the test classes run one
// after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
