using Xunit;

// The tests share one engine stand-in (Host, scenes, frames): they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
