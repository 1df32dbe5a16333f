// Stand-in for the VSTO ribbon (Microsoft.Office.Tools.Ribbon): ribbon, tabs, groups, buttons and
// menus as plain objects built by a RibbonFactory; only the members the add-in uses. Office draws no
// ribbon here: the host program reads RibbonFactory.Ribbons and raises Load, Click and ItemsLoading
// through PerformLoad, PerformClick and PerformItemsLoading.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; }
    }

    public class RibbonUIEventArgs : EventArgs { }

    /// <summary>Makes the ribbon parts; keeps the ribbons made with it, in order.</summary>
    public class RibbonFactory
    {
        private readonly List<RibbonBase> ribbons = new List<RibbonBase>();

        public RibbonPositionFactory RibbonPosition { get; } = new RibbonPositionFactory();
        public IReadOnlyList<RibbonBase> Ribbons => ribbons;

        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
        public RibbonMenu CreateRibbonMenu() => new RibbonMenu();

        internal void Register(RibbonBase ribbon) => ribbons.Add(ribbon);
    }

    public class RibbonPositionFactory
    {
        internal RibbonPositionFactory() { }
        public RibbonPosition AfterOfficeId(string officeId) => new RibbonPosition("After", officeId);
    }

    /// <summary>Where a tab goes relative to a built-in one.</summary>
    public sealed class RibbonPosition
    {
        internal RibbonPosition(string placement, string officeId) { Placement = placement; OfficeId = officeId; }
        public string Placement { get; }
        public string OfficeId { get; }
        public override string ToString() => Placement + " " + OfficeId;
    }

    public abstract class RibbonBase : Component
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory ?? throw new ArgumentNullException(nameof(factory));
            factory.Register(this);
        }

        public RibbonFactory Factory { get; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();
        public event RibbonUIEventHandler Load;

        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }

        /// <summary>For the host: raises Load, as Office does when it first shows the ribbon.</summary>
        public void PerformLoad() => Load?.Invoke(this, new RibbonUIEventArgs());
    }

    /// <summary>The add-in's ribbons: each type made once, on first request.</summary>
    public abstract class RibbonCollectionBase
    {
        private readonly Dictionary<Type, RibbonBase> made = new Dictionary<Type, RibbonBase>();

        protected RibbonCollectionBase(RibbonFactory factory) { Factory = factory; }

        public RibbonFactory Factory { get; }

        public T GetRibbon<T>() where T : RibbonBase
        {
            if (!made.TryGetValue(typeof(T), out RibbonBase ribbon))
            {
                try { ribbon = (T)Activator.CreateInstance(typeof(T)); }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                made[typeof(T)] = ribbon;
            }
            return (T)ribbon;
        }
    }

    /// <summary>What tabs, groups and controls share; Label is set by ApplyResources too.</summary>
    public abstract class RibbonComponent
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public object Tag { get; set; }
    }

    public class RibbonTab : RibbonComponent
    {
        internal RibbonTab() { }
        public RibbonPosition Position { get; set; }
        public Collection<RibbonGroup> Groups { get; } = new Collection<RibbonGroup>();
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public class RibbonGroup : RibbonComponent
    {
        internal RibbonGroup() { }
        public Collection<RibbonControl> Items { get; } = new Collection<RibbonControl>();
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public abstract class RibbonControl : RibbonComponent
    {
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class RibbonButton : RibbonControl
    {
        internal RibbonButton() { }
        public RibbonControlSize ControlSize { get; set; } = RibbonControlSize.RibbonControlSizeRegular;
        public Image Image { get; set; }
        public bool ShowImage { get; set; }
        public string OfficeImageId { get; set; }
        public event RibbonControlEventHandler Click;

        /// <summary>For the host: raises Click (sender is the button) unless the button is disabled.</summary>
        public void PerformClick()
        {
            if (Enabled)
                Click?.Invoke(this, new RibbonControlEventArgs(this));
        }
    }

    public class RibbonMenu : RibbonControl
    {
        internal RibbonMenu() { }
        public RibbonControlSize ControlSize { get; set; } = RibbonControlSize.RibbonControlSizeRegular;
        public Image Image { get; set; }
        public bool ShowImage { get; set; }
        public string OfficeImageId { get; set; }
        /// <summary>When true, Items is refilled by ItemsLoading each time the menu opens.</summary>
        public bool Dynamic { get; set; }
        public Collection<RibbonControl> Items { get; } = new Collection<RibbonControl>();
        public event RibbonControlEventHandler ItemsLoading;

        /// <summary>For the host, when the menu opens: raises ItemsLoading unless the menu is disabled.</summary>
        public void PerformItemsLoading()
        {
            if (Enabled)
                ItemsLoading?.Invoke(this, new RibbonControlEventArgs(this));
        }
    }
}
