using System.Runtime.CompilerServices;

// The reminder model (Mitaren.Reminders) is internal; the tests reach it.
[assembly: InternalsVisibleTo("Calrorio.Tests")]
