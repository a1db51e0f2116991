using System.Runtime.CompilerServices;

// The csproj turns off generated assembly attributes, so the test assembly's access to internal
// types is declared here.
[assembly: InternalsVisibleTo("core.Tests")]
