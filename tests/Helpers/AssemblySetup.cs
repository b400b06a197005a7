using Xunit;

// The parts keep settings in static members (StaticGlobals, Crisp), which the tests set: the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
