using Xunit;

// Convertion works on the static global_var: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
