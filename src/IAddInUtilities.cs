/*
 * COM-visible contract for reading and writing named worksheet parameters, refreshing lists or all
 * data, and polling completion.
 */
namespace RestExcelAddIn
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IAddInUtilities
    {
        string GetParam(object workSheet, string paramName);
        bool SetParam(object workSheet, string paramName, string paramValue);
        void RefreshAll();
        void RefreshList(object workSheet);
        bool IsCompleted();
    }
}
