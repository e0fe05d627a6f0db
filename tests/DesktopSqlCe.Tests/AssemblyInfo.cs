using Xunit;

// The device folder is a process-wide setting (SQLCE_DEVICE_ROOT): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
