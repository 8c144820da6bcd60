// Stand-in for Add-in Express on a machine without Excel, COM or the vendor's library: the ribbon
// controls. Nothing is drawn; a host lists the tabs and their Controls, asks a control for a property
// in a context (QueryProperty raises PropertyChanging), clicks buttons (PerformClick raises OnClick)
// and opens menus (PerformCreate raises OnCreate). The context is an Excel Window: the active window
// of the host application unless the host gives one.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.MSO
{
    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonCreateMenu_EventHandler(object sender, ADXRibbonCreateMenuEventArgs e);

    public enum ADXRibbons { msrExcelWorkbook = 1 }
    public enum ADXRibbonXControlSize { RibbonXControlSizeRegular, RibbonXControlSizeLarge }
    public enum ADXRibbonControlPropertyType { Visible, Enabled, Caption, Pressed }

    /// <summary>The control that a ribbon callback is about, and the window it was used in.</summary>
    public interface IRibbonControl
    {
        object Context { get; }
        string Id { get; }
        string Tag { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string id);
    }

    /// <summary>Ribbon XML is not made here; the type only exists.</summary>
    public class ADXRibbonXMLData { }

    public class ADXRibbonPropertyChangingEventArgs : EventArgs
    {
        internal ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType type, object value, object context)
        {
            PropertyType = type; Value = value; Context = context;
        }

        public ADXRibbonControlPropertyType PropertyType { get; }
        /// <summary>The value the ribbon will show; a handler may change it.</summary>
        public object Value { get; set; }
        public object Context { get; }
    }

    public class ADXRibbonCreateMenuEventArgs : EventArgs
    {
        private readonly ADXRibbonMenu menu;
        internal ADXRibbonCreateMenuEventArgs(ADXRibbonMenu menu, IRibbonControl control) { this.menu = menu; Control = control; }

        public IRibbonControl Control { get; }

        /// <summary>Empties the menu; dispose also disposes the controls taken out.</summary>
        public void Clear(bool dispose)
        {
            var old = new ADXRibbonCustomControl[menu.Controls.Count];
            menu.Controls.CopyTo(old, 0);
            menu.Controls.Clear();
            if (dispose) foreach (var c in old) c.Dispose();
        }

        public void AddControl(ADXRibbonCustomControl control) => menu.Controls.Add(control);
    }

    /// <summary>Base of all ribbon controls (tabs and groups included).</summary>
    public abstract class ADXRibbonCustomControl : Component
    {
        protected ADXRibbonCustomControl() { }
        protected ADXRibbonCustomControl(IContainer container) { container?.Add(this); }

        public string Id { get; set; }
        public string IdMso { get; set; }
        public string Caption { get; set; }
        public string ScreenTip { get; set; }
        public string InsertBeforeIdMso { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public Image Glyph { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public object Tag { get; set; }
        public object Tag2 { get; set; }
        public Collection<ADXRibbonCustomControl> Controls { get; } = new Collection<ADXRibbonCustomControl>();

        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;
        /// <summary>For the host: raised by Invalidate, when the ribbon would ask for the properties again.</summary>
        public event EventHandler Invalidated;

        public void Invalidate() => Invalidated?.Invoke(this, EventArgs.Empty);

        /// <summary>For the host: the value the ribbon would show for the property in context (by
        /// default the host's active window): the control's own value, as changed by PropertyChanging.</summary>
        public object QueryProperty(ADXRibbonControlPropertyType type, object context = null)
        {
            var e = new ADXRibbonPropertyChangingEventArgs(type, OwnValue(type), context ?? ActiveWindow());
            PropertyChanging?.Invoke(this, e);
            return e.Value;
        }

        protected virtual object OwnValue(ADXRibbonControlPropertyType type)
        {
            switch (type)
            {
                case ADXRibbonControlPropertyType.Visible: return Visible;
                case ADXRibbonControlPropertyType.Enabled: return Enabled;
                case ADXRibbonControlPropertyType.Caption: return Caption;
                default: return false;
            }
        }

        internal IRibbonControl ControlIn(object context) => new RibbonControl(this, context ?? ActiveWindow());

        private static object ActiveWindow() => (ADXAddinModule.CurrentInstance?.HostApplication as Excel._Application)?.ActiveWindow;

        private sealed class RibbonControl : IRibbonControl
        {
            private readonly ADXRibbonCustomControl control;
            public RibbonControl(ADXRibbonCustomControl control, object context) { this.control = control; Context = context; }
            public object Context { get; }
            public string Id => control.Id;
            public string Tag => control.Tag?.ToString();
        }
    }

    public class ADXRibbonTab : ADXRibbonCustomControl
    {
        public ADXRibbonTab() { }
        public ADXRibbonTab(IContainer container) : base(container) { }

        /// <summary>Makes this the selected tab (the module's ActiveRibbonTab).</summary>
        public void Activate()
        {
            if (ADXAddinModule.CurrentInstance != null) ADXAddinModule.CurrentInstance.ActiveRibbonTab = this;
        }
    }

    public class ADXRibbonGroup : ADXRibbonCustomControl
    {
        public ADXRibbonGroup() { }
        public ADXRibbonGroup(IContainer container) : base(container) { }
    }

    public class ADXRibbonButton : ADXRibbonCustomControl
    {
        public ADXRibbonButton() { }
        public ADXRibbonButton(IContainer container) : base(container) { }

        public ADXRibbonXControlSize Size { get; set; }
        public bool ToggleButton { get; set; }
        public bool Pressed { get; set; }

        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>For the host: the user clicks the button in context (default: the active window).
        /// A toggle button changes Pressed first; the handlers get the new state.</summary>
        public void PerformClick(object context = null)
        {
            if (ToggleButton) Pressed = !Pressed;
            OnClick?.Invoke(this, ControlIn(context), Pressed);
        }

        protected override object OwnValue(ADXRibbonControlPropertyType type) =>
            type == ADXRibbonControlPropertyType.Pressed ? Pressed : base.OwnValue(type);
    }

    /// <summary>A button with a menu (its Controls) beside it.</summary>
    public class ADXRibbonSplitButton : ADXRibbonCustomControl
    {
        public ADXRibbonSplitButton() { }
        public ADXRibbonSplitButton(IContainer container) : base(container) { }

        public ADXRibbonXControlSize Size { get; set; }

        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>For the host: the user clicks the button part in context (default: the active window).</summary>
        public void PerformClick(object context = null) => OnClick?.Invoke(this, ControlIn(context), false);
    }

    public class ADXRibbonMenu : ADXRibbonCustomControl
    {
        public ADXRibbonMenu() { }
        public ADXRibbonMenu(IContainer container) : base(container) { }

        public ADXRibbonXControlSize Size { get; set; }
        /// <summary>A dynamic menu is filled by its OnCreate handlers each time it opens.</summary>
        public bool Dynamic { get; set; }

        public event ADXRibbonCreateMenu_EventHandler OnCreate;

        /// <summary>For the host: the user opens the menu in context (default: the active window).
        /// Raises OnCreate; the menu's items are then in Controls.</summary>
        public void PerformCreate(object context = null) => OnCreate?.Invoke(this, new ADXRibbonCreateMenuEventArgs(this, ControlIn(context)));
    }
}
