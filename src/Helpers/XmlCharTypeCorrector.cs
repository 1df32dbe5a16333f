using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using SimpleLogger;
using System.Windows.Forms;

namespace RestExcelAddIn.Helpers
{
    public class XmlCharTypeCorrector
    {
        private const uint CharPropertiesSize = 0x00010000;
        private const int fNCNameSC = 8;
        private static readonly ConstructorInfo _intPtrCtor = typeof(IntPtr).GetConstructor(new[] { Type.GetType("System.Void*") });

        /// <summary>
        /// Convert <see cref="System.Reflection.Pointer"/> to <see cref="IntPtr"/>
        /// </summary>
        /// <param name="ptr">The pointer to convert.</param>
        /// <returns></returns>
        private static IntPtr PointerToIntPtr(Pointer ptr)
        {
            return (IntPtr)_intPtrCtor.Invoke(new object[] { ptr });
        }

        /// <summary>
        /// Gets the <see cref="FieldInfo"/> variable for the XmlCharType class.
        /// Also gets the old pointer value of XmlCharType char properties
        /// </summary>
        private static FieldInfo _s_CharPropertiesField;
        private static volatile Pointer _old_s_CharProperties;

        /// <summary>
        /// Add the mask and use action then remove the mask.
        /// </summary>
        /// <param name="action">The action</param>
        /// <param name="needDollarSignMask">Should add the dollar sign mask</param>
        public static void AddMaskToDollarSign(Action action, bool needDollarSignMask)
        {
            if (!needDollarSignMask || LocalCharPropertiesPtr == IntPtr.Zero)
            {
                action();
                return;
            }

            var changed = SetCharProperties(LocalCharPropertiesPtr);
            try
            {
                action();
            }
            finally
            {
                if (changed)
                    SetCharProperties(_old_s_CharProperties);
            }
        }

        private static GCHandle _localCharPropertiesHandle;
        private static volatile IntPtr _localCharPropertiesPtr;

        /// <summary>
        /// Gets the pointer for a new charProperties that adds fNCNameSC for the dollar sign char ($)
        /// </summary>
        internal static IntPtr LocalCharPropertiesPtr
        {
            get
            {
                if (_localCharPropertiesPtr == IntPtr.Zero)
                    FillLocalCharProperties();

                return _localCharPropertiesPtr;
            }
        }

        /// <summary>
        /// Create a new charProperties and fill it from XmlCharType then get its pointer
        /// </summary>
        internal static void FillLocalCharProperties()
        {
            try
            {
                var xmlCharType = typeof(XmlWriter).Assembly?.GetType("System.Xml.XmlCharType"); // the XmlCharType class
                // Gets the Instance property from the XmlCharType class
                var xmlCharTypeInstance = xmlCharType?.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public);
                xmlCharTypeInstance?.GetValue(null);
                _s_CharPropertiesField = xmlCharType?.GetField("s_CharProperties", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
                var ptr = _s_CharPropertiesField?.GetValue(null);
                _old_s_CharProperties = ptr as Pointer;

                if (_old_s_CharProperties == null)
                    return;
 
                var ptrNew = PointerToIntPtr(_old_s_CharProperties);
                byte[] localCharProperties = new byte[CharPropertiesSize];
                Marshal.Copy(ptrNew, localCharProperties, 0, (int)CharPropertiesSize);
                
                localCharProperties[36] |= fNCNameSC;
                _localCharPropertiesHandle = GCHandle.Alloc(localCharProperties, GCHandleType.Pinned);
                _localCharPropertiesPtr = _localCharPropertiesHandle.AddrOfPinnedObject();
            }
            catch (Exception ex)
            {
                SimpleLog.Log(ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Try to set the field value on the XmlCharType class.
        /// The value need to be a pointer to a CharProperties byte array.
        /// </summary>
        /// <param name="value">The pointer value</param>
        /// <returns>Is success</returns>
        private static bool SetCharProperties(object value)
        {
            try
            {
                _s_CharPropertiesField.SetValue(null, value);
                return true;
            }
            catch (Exception ex)
            {
                SimpleLog.Log(ex);
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Should be called when unloading the VSTO to avoid memory leak.
        /// </summary>
        public static void FreeCharPropertiesHandle()
        {
            if (_localCharPropertiesPtr != IntPtr.Zero)
                _localCharPropertiesHandle.Free();
        }

    }
}
