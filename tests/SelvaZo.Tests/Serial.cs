using Xunit;

// The app and its libraries keep their state in static fields, as a Unity app does, so tests run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
