/*
 * Builds a No/Yes drop-down as the input for a boolean filter parameter and binds it to the
 * parameter through its callbacks. GetParamControl creates the box, installs OnSetParamValue so
 * incoming text is read as an XSD boolean and selects index 0 or 1, assigns the parameter's
 * default to Value, and installs OnGetParamValue to report the selection as text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RestExcelAddIn.RESTWadl
{
    [DesignerCategory("")]
    public class BooleanControl : ComboBox
    {
        protected BooleanControl(Control parent, int top, Size size, EventHandler changed)
        {
            Parent = parent;
            Size = size;
            Top = top;
            // DropDownList only allows picking one of the two items, never typing, so
            // SelectedIndex alone carries the state.
            DropDownStyle = ComboBoxStyle.DropDownList;
            Items.Add(Strings.No);
            Items.Add(Strings.Yes);
            IntegralHeight = false;
            MaxDropDownItems = 2;
            SelectedIndexChanged += changed;
        }
        /// <summary>
        /// Create a instance of the control
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="top"></param>
        /// <param name="changed"></param>
        /// <returns></returns>
        private static BooleanControl GetInstance(Control parent, int top, Size size, EventHandler changed) => new BooleanControl(parent, top, size, changed);

        public static Control GetParamControl(WadlFilterParam param)
        {
            Size size = new Size(45, 21);
            BooleanControl cmb_input = GetInstance(null, 0, size, param.OnFilterChanged);

            // import of the control value
            param.OnSetParamValue = new OnSetParamValue(s =>
            {
                // tries to identify the state
                cmb_input.SelectedIndex = Convert.ToInt32(RESTXsd.RestXsd.ToBoolean(s));
            });

            // set default value
            param.Value = param.Default;

            // No sits at index 0 because it was added first, so index 0 yields bool.FalseString
            // and any other index yields bool.TrueString.
            param.OnGetParamValue = new OnGetParamValue(() => cmb_input.SelectedIndex == 0 ? bool.FalseString : bool.TrueString);
            return cmb_input;
        }
    }
}
