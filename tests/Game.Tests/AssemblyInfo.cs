using Xunit;

// The engine stand-in keeps one scene, one clock and one PlayerPrefs: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
