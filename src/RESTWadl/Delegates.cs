using System.Drawing;
using System.Windows.Forms;
using RestExcelAddIn.RESTXsd;

namespace RestExcelAddIn.RESTWadl
{
    // Delegate for getting value from control or parameter object
    public delegate string OnGetParamValue();

    // Delegate for setting value in control or parameter object
    public delegate void OnSetParamValue(string value);


    // Delegates for setting and getting lookup properties
    public delegate RESTXsd.XsdHref OnGetLookupHref();
    public delegate void OnSetLookupHref(RESTXsd.XsdHref value);

    public delegate void OnSetLookupTitle(string value);

    // Delegate for setting control of parameter Flag
    public delegate void OnSetChecked(bool value);

    public delegate Control GetCtrlInstance(Control parent, int top, Size size, System.EventHandler changed);

    public delegate void SetCtrlValue(Control ctrl, object value);

    public delegate string GetCtrlValue(Control ctrl);
}
