// Stand-in for the VSTO runtime (Microsoft.Office.Tools and Microsoft.Office.Tools.Excel): an add-in
// base with startup/shutdown and a COM automation object, custom task panes, and the host-item wrappers
// (Workbook, Worksheet, ListObject) over the in-memory Excel objects; only the members the add-in uses,
// plus the few the host program needs to drive them (PerformStartup, PerformShutdown, GetAutomationObject).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Tools
{
    /// <summary>Base of an add-in's ThisAddIn: the host starts it with PerformStartup and ends it with
    /// PerformShutdown.</summary>
    public abstract class AddInBase
    {
        protected AddInBase() { }

        public CustomTaskPaneCollection CustomTaskPanes { get; } = new CustomTaskPaneCollection();

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>The object the add-in hands to macros (COM automation); none by default.</summary>
        protected virtual object RequestComAddInAutomationService() => null;

        public void PerformStartup() => Startup?.Invoke(this, EventArgs.Empty);
        public void PerformShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
        public object GetAutomationObject() => RequestComAddInAutomationService();
    }

    /// <summary>The add-in's task panes. Changed is raised when one is added or removed (for the host).</summary>
    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
    {
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();

        public int Count => panes.Count;
        public CustomTaskPane this[int Index] => panes[Index];
        public event EventHandler Changed;

        /// <summary>A new, hidden pane showing control.</summary>
        public CustomTaskPane Add(System.Windows.Forms.UserControl control, string title)
        {
            var pane = new CustomTaskPane(control ?? throw new ArgumentNullException(nameof(control)), title);
            panes.Add(pane);
            Changed?.Invoke(this, EventArgs.Empty);
            return pane;
        }

        /// <summary>Hides the pane and takes it out.</summary>
        public bool Remove(CustomTaskPane customTaskPane)
        {
            if (!panes.Contains(customTaskPane))
                return false;
            customTaskPane.Visible = false;
            panes.Remove(customTaskPane);
            Changed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => ((IEnumerable<CustomTaskPane>)panes.ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CustomTaskPane
    {
        private bool visible;

        internal CustomTaskPane(System.Windows.Forms.UserControl control, string title)
        {
            Control = control;
            Title = title;
        }

        public System.Windows.Forms.UserControl Control { get; }
        public string Title { get; }
        public int Width { get; set; } = 300;

        /// <summary>Raises VisibleChanged when the value changes.</summary>
        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                    return;
                visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler VisibleChanged;
    }
}

namespace Microsoft.Office.Tools.Excel
{
    using Microsoft.Office.Tools.Ribbon;
    using Xl = Microsoft.Office.Interop.Excel;

    /// <summary>Hands out the wrapper of a native object (always the same one for the same object) and
    /// the ribbon factory.</summary>
    public class ApplicationFactory
    {
        private static readonly ConditionalWeakTable<object, object> wrappers = new ConditionalWeakTable<object, object>();
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory() => ribbonFactory;

        public Workbook GetVstoObject(Xl.Workbook workbook) => Wrap(workbook, w => new Workbook(w));
        public Worksheet GetVstoObject(Xl.Worksheet worksheet) => Wrap(worksheet, w => new Worksheet(w));
        public ListObject GetVstoObject(Xl.ListObject listObject) => Wrap(listObject, l => new ListObject(l));

        internal static TWrapper Wrap<TNative, TWrapper>(TNative native, Func<TNative, TWrapper> make) where TNative : class
        {
            if (native == null)
                throw new ArgumentNullException(nameof(native));
            return (TWrapper)wrappers.GetValue(native, n => make((TNative)n));
        }
    }

    public class Workbook
    {
        internal Workbook(Xl.Workbook innerObject) { InnerObject = innerObject; }
        public Xl.Workbook InnerObject { get; }
        public string Name => InnerObject.Name;
    }

    public class Worksheet
    {
        internal Worksheet(Xl.Worksheet innerObject)
        {
            InnerObject = innerObject;
            Controls = new ControlCollection(this);
        }

        public Xl.Worksheet InnerObject { get; }
        public string Name { get => InnerObject.Name; set => InnerObject.Name = value; }
        public Xl.CustomProperties CustomProperties => InnerObject.CustomProperties;
        public ControlCollection Controls { get; }
    }

    /// <summary>The host controls of a worksheet; here only tables.</summary>
    public class ControlCollection
    {
        private readonly Worksheet sheet;
        internal ControlCollection(Worksheet sheet) { this.sheet = sheet; }

        /// <summary>Makes a table over range (header row + data rows); its name must be new on the sheet.</summary>
        public ListObject AddListObject(Xl.Range range, string name)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A control needs a name.", nameof(name));
            foreach (Xl.ListObject table in sheet.InnerObject.ListObjects)
                if (string.Equals(table.Name, name, StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("A control named '" + name + "' already exists on sheet " + sheet.Name + ".", nameof(name));
            Xl.ListObject native = sheet.InnerObject.AddTable(range, name);
            return ApplicationFactory.Wrap(native, l => new ListObject(l));
        }
    }

    /// <summary>A table with the add-in's own Tag; the rest reads and writes the native table.</summary>
    public class ListObject
    {
        internal ListObject(Xl.ListObject innerObject) { InnerObject = innerObject; }

        public Xl.ListObject InnerObject { get; }
        public object Tag { get; set; }
        public string Name { get => InnerObject.Name; set => InnerObject.Name = value; }
        public string Comment { get => InnerObject.Comment; set => InnerObject.Comment = value; }
        public object TableStyle { get => InnerObject.TableStyle; set => InnerObject.TableStyle = value; }
        public Xl.Range Range => InnerObject.Range;
        public Xl.Range HeaderRowRange => InnerObject.HeaderRowRange;
        /// <summary>The native Worksheet.</summary>
        public object Parent => InnerObject.Parent;
        public void Delete() => InnerObject.Delete();
    }
}
