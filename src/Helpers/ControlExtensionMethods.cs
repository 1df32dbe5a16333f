using System;
using System.Windows.Forms;
using RestExcelAddIn.RESTConn;

namespace RestExcelAddIn.Helpers
{
    public static class ControlExtensionMethods
    {
        /// <summary>
        /// Invokes the action on the control if needed.
        /// </summary>
        /// <param name="control">The control to invoke the action</param>
        /// <param name="action">The action</param>
        public static void InvokeIfRequired(this Control control, Action action)
        {
            if (control != null && control.InvokeRequired) {
                control.Invoke(action);
            } else {
                action();
            }
        }

        /// <summary>
        /// Invokes the func on the control if needed.
        /// </summary>
        /// <param name="control">The control to invoke the func</param>
        /// <param name="func">The func</param>
        /// <returns>The result</returns>
        public static T InvokeIfRequired<T>(this Control control, Func<T> func)
        {
            if (control != null && control.InvokeRequired) {
                return (T) control.Invoke(func);
            } else {
                return func();
            }
        }
    }
}
