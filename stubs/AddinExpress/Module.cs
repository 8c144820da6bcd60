// Stand-in for Add-in Express on a machine without Excel, COM or the vendor's library: the add-in
// module, its events and the small types around them. Nothing is registered anywhere; a host program
// connects the module to the Excel stand-in's Application and raises the module events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AddinExpress.XL;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);
    public delegate void ADXKeyDown_EventHandler(object sender, ADXKeyDownEventArgs e);
    public delegate void ADXRibbonBeforeCreate_EventHandler(object sender, string ribbonId);
    public delegate void ADXRibbonLoaded_EventHandler(object sender, IRibbonUI ribbon);

    [Flags]
    public enum ADXOfficeHostApp { ohaExcel = 1 }

    /// <summary>Nothing sends messages to the module here, so OnSendMessage is never raised.</summary>
    public class ADXSendMessageEventArgs : EventArgs { }

    public class ADXKeyDownEventArgs : EventArgs
    {
        public ADXKeyDownEventArgs(int virtualKey, bool ctrl, bool shift, bool alt)
        {
            VirtualKey = virtualKey; Ctrl = ctrl; Shift = shift; Alt = alt;
        }

        public int VirtualKey { get; }
        public bool Ctrl { get; }
        public bool Shift { get; }
        public bool Alt { get; }
        /// <summary>Set by a handler that dealt with the key, so Excel does not.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The add-in module. A host drives it: ConnectToHost (AddinInitialize, OnRibbonBeforeCreate,
    /// OnRibbonLoaded, AddinStartupComplete), then the Excel stand-in's events, ribbon clicks
    /// (RibbonTabs / FindRibbonControl), RaiseKeyDown, ContextMenus, and at the end DisconnectFromHost
    /// (AddinBeginShutdown).
    /// </summary>
    public class ADXAddinModule : Component
    {
        private IContainer container;
        private readonly List<Component> attached = new List<Component>();

        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        /// <summary>The module created last.</summary>
        public static ADXAddinModule CurrentInstance { get; private set; }

        /// <summary>The Excel stand-in's Application, given by ConnectToHost.</summary>
        public object HostApplication { get; private set; }
        public int HostMajorVersion { get; private set; }

        public string AddinName { get; set; }
        public bool HandleShortcuts { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinBeginShutdown;
        /// <summary>Nothing sends messages to the module here: handlers are accepted and never called.</summary>
        public event ADXSendMessage_EventHandler OnSendMessage { add { } remove { } }
        public event ADXKeyDown_EventHandler OnKeyDown;
        public event ADXRibbonBeforeCreate_EventHandler OnRibbonBeforeCreate;
        public event ADXRibbonLoaded_EventHandler OnRibbonLoaded;

        /// <summary>COM registration does not exist here: these do nothing.</summary>
        public static void ADXRegister(Type t) { }
        public static void ADXUnregister(Type t) { }

        /// <summary>The container that the designer's components (ribbon controls, event components,
        /// task pane managers, context menus) are created in.</summary>
        public virtual IContainer GetContainer() => container ?? (container = new Container());

        public virtual void UninstallControls() { }

        /// <summary>For the host: the ribbon tabs and context menus in the module's container.</summary>
        public IEnumerable<ADXRibbonTab> RibbonTabs => GetContainer().Components.OfType<ADXRibbonTab>().ToList();
        public IEnumerable<ADXContextMenu> ContextMenus => GetContainer().Components.OfType<ADXContextMenu>().ToList();
        public ADXRibbonTab ActiveRibbonTab { get; internal set; }

        /// <summary>A ribbon control found by Id or Caption anywhere under the tabs; null when none.</summary>
        public ADXRibbonCustomControl FindRibbonControl(string idOrCaption)
        {
            IEnumerable<ADXRibbonCustomControl> All(ADXRibbonCustomControl c) =>
                new[] { c }.Concat(c.Controls.SelectMany(All));
            return RibbonTabs.SelectMany(All).FirstOrDefault(c => c.Id == idOrCaption)
                ?? RibbonTabs.SelectMany(All).FirstOrDefault(c => c.Caption == idOrCaption);
        }

        /// <summary>Starts the add-in in the host, as Excel does when it loads it: connects the event
        /// components and task panes to app, then raises AddinInitialize, OnRibbonBeforeCreate,
        /// OnRibbonLoaded and AddinStartupComplete.</summary>
        public void ConnectToHost(Excel._Application app, int hostMajorVersion = 16)
        {
            HostApplication = app;
            HostMajorVersion = hostMajorVersion;
            Attach();
            AddinInitialize?.Invoke(this, EventArgs.Empty);
            OnRibbonBeforeCreate?.Invoke(this, "Microsoft.Excel.Workbook");
            OnRibbonLoaded?.Invoke(this, new RibbonUI(this));
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Stops the add-in: AddinBeginShutdown, then the events are disconnected and the task
        /// panes closed.</summary>
        public void DisconnectFromHost()
        {
            AddinBeginShutdown?.Invoke(this, EventArgs.Empty);
            Detach();
        }

        /// <summary>A key pressed in Excel; true when the add-in handled it. Nothing happens unless
        /// HandleShortcuts is set.</summary>
        public bool RaiseKeyDown(int virtualKey, bool ctrl = false, bool shift = false, bool alt = false)
        {
            if (!HandleShortcuts) return false;
            var e = new ADXKeyDownEventArgs(virtualKey, ctrl, shift, alt);
            OnKeyDown?.Invoke(this, e);
            return e.Handled;
        }

        private void Attach()
        {
            Detach();
            var app = HostApplication as Excel._Application;
            foreach (var c in GetContainer().Components.OfType<ADXExcelAppEvents>()) { c.Attach(app); attached.Add(c); }
            foreach (var m in GetContainer().Components.OfType<ADXExcelTaskPanesManager>()) { m.Attach(app); attached.Add(m); }
        }

        private void Detach()
        {
            foreach (var c in attached)
                if (c is ADXExcelAppEvents events) events.Detach(); else ((ADXExcelTaskPanesManager)c).Detach();
            attached.Clear();
        }

        private sealed class RibbonUI : IRibbonUI
        {
            private readonly ADXAddinModule module;
            public RibbonUI(ADXAddinModule module) { this.module = module; }

            public void Invalidate()
            {
                foreach (var tab in module.RibbonTabs) tab.Invalidate();
            }

            public void InvalidateControl(string id) => module.FindRibbonControl(id)?.Invalidate();
        }
    }
}
