using Xunit;

// WinForms from several test threads at once breaks under Mono.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
