// The tests share one static database (DBProvider.Current), so no two may run at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
