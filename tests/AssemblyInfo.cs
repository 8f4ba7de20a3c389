using Xunit;

// The framework keeps its state in statics and the windows share one UI: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
