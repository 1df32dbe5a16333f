/*
 * Shared enumerations for user-interface languages and filter operators, numbered from zero in
 * declaration order.
 */
using System.Xml.XPath;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using RestExcelAddIn.RESTWadl;
using RestExcelAddIn.RESTParsers;
using RestExcelAddIn.RESTXsd;

namespace RestExcelAddIn
{
    // User interface languages
    public enum RestExcelLang
    {
        /// <summary>
        /// Latvian is zero, so it is the default language value.
        /// </summary>
        Latvian = 0,
        English,
        Estonian,
        Lithuanian
    }

    // Filter operators
    public enum TFilterOperator
    {
        /// <summary>
        /// Values follow declaration order, so inserting or reordering operators changes the
        /// numbers of all that follow.
        /// </summary>
        foEqual = 0,
        foNotEqual,
        foLess,
        foLessEqual,
        foGreater,
        foGreaterEqual,
        foBetween,
        foBeginsWith,
        foLike,
        foCurrent,
        foLast,
        foNext,
        foNull,
        foNotNull,
        foChildOf,
        foNotLike,
        foNotChildOf,
        foNotBeginsWith,
        foEndsWith,
        foContains,
        foAfter,
        foParentOf,
        foBefore,
        foLikeCAI,
        foNotLikeCAI,
    }
}
