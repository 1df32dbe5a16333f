/*
 * Explicit values keep Link at 1 and Org at 2, despite declaration order.
 */
namespace RestExcelAddIn.RESTWadl
{
    public enum ReportNodeType
    {
        Root = 0,
        Org = 2,
        Link = 1,
        Group = 3,
        ParamReadOnly = 4,
        ParamEdit = 5,
        ParamRequired = 6
    }
}
