using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("VelvaTo.Core.Tests")]
