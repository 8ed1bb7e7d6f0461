using Xunit;

// The stand-in platform has one UI thread and one screen, shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
