using Xunit;

// Many tests set process-wide state (CoreControl.appControl, the service locator, MyVar), so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
