// Stand-in for the shared Office library (Microsoft.Office.Core) and OLE picture type (stdole): the
// ribbon control size, CommandBars.GetImageMso and the COM add-in list through which macros reach an
// add-in's automation object; only what the add-in and its host use. Office's icon set is not
// here, so GetImageMso gives a blank picture of the asked size.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Microsoft.Office.Core
{
    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }

    public class CommandBars
    {
        internal CommandBars() { }

        /// <summary>The picture of a built-in Office icon: here a blank (transparent) one of that size.</summary>
        public stdole.IPictureDisp GetImageMso(string idMso, int Width, int Height)
        {
            if (string.IsNullOrEmpty(idMso))
                throw new ArgumentException("An Office image id is needed.", nameof(idMso));
            if (Width < 1 || Height < 1)
                throw new ArgumentException("The picture size must be positive.");
            return new Picture(new Bitmap(Width, Height));
        }

        private sealed class Picture : stdole.IPictureDisp
        {
            public Picture(Image image) { Image = image; }
            public Image Image { get; }
        }
    }

    /// <summary>The loaded COM add-ins: a macro calls COMAddIns.Item("ProgId").Object.</summary>
    public class COMAddIns
    {
        private readonly List<COMAddIn> list = new List<COMAddIn>();

        public int Count => list.Count;

        /// <summary>By 1-based position or by ProgId.</summary>
        public COMAddIn Item(object Index) => Index is string progId
            ? list.Find(a => a.ProgId == progId) ?? throw new ArgumentException("No COM add-in " + progId, nameof(Index))
            : list[Convert.ToInt32(Index) - 1];

        /// <summary>Registers a loaded add-in (the host does this when it starts one).</summary>
        public COMAddIn Add(string progId, object automationObject)
        {
            var addIn = new COMAddIn { ProgId = progId, Object = automationObject };
            list.Add(addIn);
            return addIn;
        }
    }

    public class COMAddIn
    {
        public string ProgId { get; internal set; }
        public object Object { get; internal set; }
    }
}

namespace stdole
{
    /// <summary>An OLE picture.</summary>
    public interface IPictureDisp { }
}
