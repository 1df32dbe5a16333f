/*
 * Converts between System.Drawing images and the COM IPictureDisp pictures that Office uses for
 * icons. AxHost only exposes its conversion routines as protected static methods, so a small
 * AxHost subclass makes them reachable, and the extension methods call through it. GetImageMso
 * fetches a built-in Office icon by its id from the host application's CommandBars and returns it
 * as an Image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace RestExcelAddIn.Helpers
{
    /// <summary>
    /// Subclassing is the only way to reach AxHost's protected static converters. The designer
    /// category attribute stops Visual Studio from opening this class in the designer.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    class AxHostHelper : AxHost
    {
        public AxHostHelper() : base(string.Empty)
        {
        }

        public static object GetIPictureDispFromPicture(Image image)
        {
            return AxHost.GetIPictureDispFromPicture(image);
        }

        public static Image GetPictureFromIPicture(object picture)
        {
            return AxHost.GetPictureFromIPicture(picture);
        }
    }


    static class PictureHelpers
    {
        /// <summary>
        /// Filled by the static constructor the first time the class is used, so the add-in's
        /// Application must already exist by then.
        /// </summary>
        static CommandBars commandBars;
        static PictureHelpers()
        {
            commandBars = Globals.ThisAddIn.Application.CommandBars;
        }

        public static stdole.IPictureDisp ToIPictureDisp(this Image image)
        {
            return (stdole.IPictureDisp)AxHostHelper.GetIPictureDispFromPicture(image);
        }

        public static stdole.IPictureDisp ToIPictureDisp(this Icon icon)
        {
            // Converts the icon to a bitmap first, because the image conversion takes an Image.
            return ((Image)icon.ToBitmap()).ToIPictureDisp();
        }

        public static Image ToImage(this stdole.IPictureDisp picture)
        {
            return AxHostHelper.GetPictureFromIPicture(picture);
        }

        public static Image GetImageMso(string idMso, int Width = 32, int Height = 32)
        {
            try
            {
                // Width and Height default to 32 pixels. Only NotImplementedException becomes
                // null; COM errors, such as an unknown idMso, still propagate to the caller.
                return commandBars.GetImageMso(idMso, Width, Height).ToImage();
            }
            catch (NotImplementedException) // Mono has no AxHost.GetPictureFromIPicture: no icon
            {
                return null;
            }
        }

    }
}
