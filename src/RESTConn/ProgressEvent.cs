/*
 * Progress callback passing a stage value plus the request state it concerns.
 */
namespace RestExcelAddIn.RESTConn
{
    public delegate void ProgressEvent(ProgressState progress, HttpWebRequestState state);

    public enum ProgressState
    {
        Start,
        Processing,
        Done,
        Query,
        MaxRows
    }
}
