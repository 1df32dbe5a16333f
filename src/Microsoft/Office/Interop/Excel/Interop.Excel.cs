/*
 * Gives the add-in a typed, COM-imported view of an Excel worksheet, identified by the GUID on the
 * interface so the runtime treats it as equivalent to the same interface declared elsewhere. Every
 * member is carried out by the runtime's COM bridge rather than managed code, so the attributes
 * must describe the unmanaged call exactly. The DispId selects the member, MarshalAs fixes how
 * values cross the boundary, and LCIDConversion marks where a locale argument is inserted. Range,
 * CustomProperties and ListObjects results hand the caller further COM objects from the same
 * namespace.
 */
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// ComImport means no managed class implements this; instances come only from casting a COM
    /// object that Excel returns.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.Guid("000208D8-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.TypeIdentifier()]
    public interface _Worksheet
    {
        #region class members
        /// <summary>
        /// Parent is marshaled as a raw IDispatch, so callers get a late-bound object whose
        /// concrete type this interface does not fix.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(150)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        object Parent
        {
            // The getter repeats the DispId and marshaling because the accessor is what the
            // runtime actually invokes.
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispIdAttribute(150)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        /// <summary>
        /// LCIDConversion(0) makes the runtime insert the current thread's locale identifier as the
        /// first unmanaged argument, since Delete takes no managed arguments.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.LCIDConversionAttribute(0)]
        [global::System.Runtime.InteropServices.DispIdAttribute(117)]
        void Delete();

        /// <summary>
        /// Name crosses as a BSTR in both directions; the setter passes it as an In-only argument,
        /// so Excel's copy is not written back.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(110)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Name
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispIdAttribute(110)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispIdAttribute(110)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Read-only flag; its getter also receives a locale identifier in the first unmanaged
        /// position.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(292)]
        bool ProtectContents
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.LCIDConversionAttribute(0)]
            [global::System.Runtime.InteropServices.DispIdAttribute(292)]
            get;
        }
        /// <summary>
        /// Replace is an optional VARIANT, so callers can pass Type.Missing; LCIDConversion(1)
        /// places the locale argument after it, in second position.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.LCIDConversionAttribute(1)]
        [global::System.Runtime.InteropServices.DispIdAttribute(235)]
        void Select([global::System.Runtime.InteropServices.InAttribute(), global::System.Runtime.InteropServices.OptionalAttribute(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Replace);

        /// <summary>
        /// C# cannot declare parameterized properties, so the Range accessor appears as a get_Range
        /// method; both cells cross as VARIANTs and Cell2 is optional.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(197)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        Range get_Range([global::System.Runtime.InteropServices.InAttribute(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Cell1, [global::System.Runtime.InteropServices.InAttribute(), global::System.Runtime.InteropServices.OptionalAttribute(), global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Cell2);
        /// <summary>
        /// Returned as an interface pointer wrapped as Range; like ProtectContents, the getter
        /// takes a leading locale argument.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(412)]
        Range UsedRange
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispIdAttribute(412)]
            [global::System.Runtime.InteropServices.LCIDConversionAttribute(0)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// Returned as an interface pointer, so each call yields a runtime-callable wrapper around
        /// Excel's property collection.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(2030)]
        CustomProperties CustomProperties
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispIdAttribute(2030)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// Same marshaling as CustomProperties: an interface pointer to the sheet's table
        /// collection.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(2259)]
        ListObjects ListObjects
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispIdAttribute(2259)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }


        #endregion
    }
}
