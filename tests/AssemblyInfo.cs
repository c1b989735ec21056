using Xunit;

// The tests share process-wide settings (environment variables, the Mono registry): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
