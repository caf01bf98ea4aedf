using Xunit;

// The tests start services, timers and child processes; under Mono 6.8 loading assemblies on many threads while a
// child process starts has crashed the test host, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
