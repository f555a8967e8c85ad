using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("PS6DataflowConverter.Tests")]
