/*
 * Exposes an optional lookup title query and a write-only lookup title.
 */
namespace RestExcelAddIn.RESTConn
{
    public interface LookupParam
    {
        bool HasLookupTitleQuery { get; }

        string LookupTitleQuery { get; }

        bool HasLookupTitle { get; }

        string LookupTitle { set; }
    }
}
