/*
 * Holds a process-wide RestEvents instance, which is null until assigned.
 */
using RestExcelAddIn.RESTConn;

namespace RestExcelAddIn
{
    public class ToolBox
    {
        public static RestEvents Events { get; set; } = null;
    }
}
