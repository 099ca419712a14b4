// Job tests run the device and the server as processes of their own; a few at a time on two cores.
[assembly: Xunit.CollectionBehavior(MaxParallelThreads = 2)]
