using System.Runtime.CompilerServices;

// The tests reach the add-in's internal parts (Globals, the ribbon, the parsers).
[assembly: InternalsVisibleTo("RestExcelAddIn.Tests")]
[assembly: InternalsVisibleTo("ExcelHost")]
