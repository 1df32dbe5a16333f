/*
 * Callbacks that add a link, handle an element, or judge an element path.
 */
namespace RestExcelAddIn.RESTParsers
{
    public delegate void AddLinkDelegate(JalvodexLink link);
    public delegate void ElementHandler(object sender, ElementInfo ei);
    public delegate bool StartPathHandler(object sender, ElementInfo[] eia);
}
