// The tests create Windows Forms windows; Mono's Windows Forms does not pump several UI threads at
// once reliably, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
