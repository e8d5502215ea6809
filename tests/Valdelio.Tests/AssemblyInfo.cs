using Xunit;

// The hosts' stand-ins keep one active Rhino document and one Grasshopper canvas, as the
// real hosts do; tests that bake or click share them, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
