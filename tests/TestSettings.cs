// Windows Forms under Mono serves one display from one thread at a time: the test classes, several
// of which open forms, run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
