using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RecorderLibrary.Tests")]
