using System.Runtime.CompilerServices;

// The tests reach the internal CDiscount converters.
[assembly: InternalsVisibleTo("Draderel.Tests")]
