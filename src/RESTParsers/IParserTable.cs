/*
 * Table sink for parser output: columns are registered with an integer result, and each row is
 * framed by StartNewRow and FinishRow.
 */
namespace RestExcelAddIn.RESTParsers
{
    internal interface IParserTable
    {
        void AddHeader(JalvodexTableHeader tableHeader);
        int AddColumn(JalvodexTableColumnMetadata columnMetadata);
        void StartNewRow();
        void AddDataField(JalvodexTableColumnMetadata columnMetadata, JalvodexFieldType type, string value);
        void AddObject(JalvodexTableColumnMetadata columnMetadata);
        void FinishRow();
    }
}
