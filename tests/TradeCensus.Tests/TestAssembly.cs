using Xunit;

// The app keeps process-wide state (Application.Current, App.Container, MessagingCenter, the OData
// mappings, the proxy to the Servers), so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
