// The driver and the host stand-in keep static state: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
