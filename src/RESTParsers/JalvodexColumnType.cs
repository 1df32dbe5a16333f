/*
 * Enumerations classifying columns, column-dictionary entries, field kinds and data alignment;
 * each first member is the zero default.
 */
namespace RestExcelAddIn.RESTParsers
{
    public enum JalvodexColumnType
    {
        Unknown,
        Regular,
        Counter,
        Key,
        Code
    }

    public enum ColumnDictType
    {
        Node,
        Field,
        DuplicateField
    }

    public enum JalvodexFieldType
    {
        General,
        Child
    }

    public enum JALVODEXDataColumnAlign
    {
        Left,
        Right
    }
}
