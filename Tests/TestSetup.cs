using Xunit;

// Every test shares one data folder ($XDG_DATA_HOME) and the scanner's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
