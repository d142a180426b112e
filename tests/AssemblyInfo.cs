using Xunit;

// Shadow copying is off (xunit.runner.json), so the program finds its files and libCoreDll.so.
// The forms share one X connection and the registry, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
