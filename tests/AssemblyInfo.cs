// The engine stand-in holds global state (the log callback, the clock, the theme instance).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
