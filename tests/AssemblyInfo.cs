using Xunit;

// The forms share one X connection and the registry, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
