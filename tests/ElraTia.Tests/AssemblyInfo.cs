using Xunit;

// The app's state is static (App, Database, the device), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
