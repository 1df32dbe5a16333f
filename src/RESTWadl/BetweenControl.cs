using System.Drawing;
using System.Windows.Forms;

namespace RestExcelAddIn.RESTWadl
{
    public class BetweenControl
    {
        /// <summary>
        /// If value is between switch to double paramter input
        /// </summary>
        /// <param name="param"></param>
        /// <param name="newCtrl"></param>
        /// <param name="size"></param>
        /// <param name="setValue"></param>
        /// <param name="getValue"></param>
        /// <returns></returns>
        public static Control GetControl(WadlFilterParam param, GetCtrlInstance newCtrl, Size size, SetCtrlValue setValue, GetCtrlValue getValue)
        {
            if(param.Operator == (int)TFilterOperator.foBetween)
            {
                return GetDoubleControl(param, newCtrl, size, setValue, getValue);
            }
            else
            {
                return GetSingleControl(param, newCtrl, size, setValue, getValue);
            }
        }

        /// <summary>
        /// A standard single input
        /// </summary>
        /// <param name="param"></param>
        /// <param name="newCtrl"></param>
        /// <param name="size"></param>
        /// <param name="setValue"></param>
        /// <param name="getValue"></param>
        /// <returns></returns>
        public static Control GetSingleControl(WadlFilterParam param, GetCtrlInstance newCtrl, Size size, SetCtrlValue setValue, GetCtrlValue getValue)
        {
            // create a instance of the input control
            Control ctrl_input = newCtrl(null, 0, size, param.OnFilterChanged);

            // import of the control value
            param.OnSetParamValue = new OnSetParamValue(s => {
                setValue(ctrl_input, param.ParseQueryProp(s));
            });

            // set default value
            setValue(ctrl_input, param.DefaultAsObject);

            param.OnGetParamValue = new OnGetParamValue(() => {
                return getValue(ctrl_input);
            });

            return ctrl_input;
        }


        /// <summary>
        /// A control with two inputs stacked on top of each other
        /// </summary>
        /// <param name="param"></param>
        /// <param name="newCtrl"></param>
        /// <param name="size"></param>
        /// <param name="setValue"></param>
        /// <param name="getValue"></param>
        /// <returns></returns>
        public static Control GetDoubleControl(WadlFilterParam param, GetCtrlInstance newCtrl, Size size, SetCtrlValue setValue, GetCtrlValue getValue)
        {
            // create a container to stack the controls 
            Panel pnl = new Panel();

            // create two instances of it on top of each other
            Control ctrl_from = newCtrl(pnl, 0, size, param.OnFilterChanged);
            Control ctrl_to = newCtrl(pnl, size.Height + 2, size, param.OnFilterChanged);

            // enlarge panel
            pnl.Size = new Size(size.Width, size.Height * 2 + 4);

            // import values
            param.OnSetParamValue = new OnSetParamValue(s => {
                object[] objs = param.ParseBetweenProp(s);
                if (objs != null)
                {
                    setValue(ctrl_from, objs[0]);
                    setValue(ctrl_to, objs[1]);
                }
            });

            // set defaults values
            object[] defs = param.BetweenAsObject;
            setValue(ctrl_from, defs[0]);
            setValue(ctrl_to, defs[1]);

            param.OnGetParamValue = new OnGetParamValue(() => {
                return getValue(ctrl_from) + ";" + getValue(ctrl_to);
            });

            return pnl;
        }
    }
}
