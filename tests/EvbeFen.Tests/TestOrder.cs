// The app keeps static state (main loop, settings, theme): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
