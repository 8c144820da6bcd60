// Stand-in for Add-in Express on a machine without Excel, COM or the vendor's library: Excel task
// panes. A pane is a plain WinForms form (not docked in any Excel window): when an Excel window is
// activated, the manager makes one instance of each item's pane class for that window and asks to show
// it (ADXBeforeTaskPaneShow may refuse by setting Visible to false).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.XL
{
    public delegate void ADXBeforeTaskPaneShowEventHandler(object sender, ADXBeforeTaskPaneShowEventArgs e);
    public delegate void ADXAfterTaskPaneShowEventHandler(object sender, ADXAfterTaskPaneShowEventArgs e);
    public delegate void ADXAfterTaskPaneHideEventHandler(object sender, ADXAfterTaskPaneHideEventArgs e);

    public class ADXBeforeTaskPaneShowEventArgs : EventArgs { }
    public class ADXAfterTaskPaneShowEventArgs : EventArgs { }
    public class ADXAfterTaskPaneHideEventArgs : EventArgs { }

    [Flags]
    public enum ADXExcelAllowedDropPositions { Right = 2, Bottom = 8 }
    public enum ADXExcelTaskPanePosition { Bottom = 3 }

    public class ADXExcelTaskPanesManager : Component
    {
        private ADXAddinModule owner;
        private Excel._Application app;

        public ADXExcelTaskPanesManager() { }
        public ADXExcelTaskPanesManager(IContainer container) { container?.Add(this); }

        public List<ADXExcelTaskPanesCollectionItem> Items { get; } = new List<ADXExcelTaskPanesCollectionItem>();

        public void SetOwner(ADXAddinModule module) { owner = module; }

        internal void Attach(Excel._Application host)
        {
            Detach();
            app = host;
            if (app != null) ((Excel.AppEvents_Event)app).WindowActivate += OnWindowActivate;
        }

        /// <summary>Stops listening and closes every pane.</summary>
        internal void Detach()
        {
            if (app == null) return;
            ((Excel.AppEvents_Event)app).WindowActivate -= OnWindowActivate;
            foreach (var item in Items) item.CloseAll();
            app = null;
        }

        private void OnWindowActivate(Excel.Workbook wb, Excel.Window window)
        {
            var open = app.Windows.Cast<Excel.Window>().ToList();
            foreach (var item in Items) item.ActivateWindow(window, open, owner);
        }
    }

    /// <summary>One kind of pane (TaskPaneClassName, a class derived from ADXExcelTaskPane); the other
    /// settings are layout only and are kept as given.</summary>
    public class ADXExcelTaskPanesCollectionItem : Component
    {
        private readonly List<ADXExcelTaskPane> instances = new List<ADXExcelTaskPane>();

        public ADXExcelTaskPanesCollectionItem() { }
        public ADXExcelTaskPanesCollectionItem(IContainer container) { container?.Add(this); }

        public string TaskPaneClassName { get; set; }
        public ADXExcelAllowedDropPositions AllowedDropPositions { get; set; }
        public ADXExcelTaskPanePosition Position { get; set; }
        public bool AlwaysShowHeader { get; set; }
        public bool CloseButton { get; set; }
        public bool IsDragDropAllowed { get; set; }
        public bool IsHiddenStateAllowed { get; set; }
        public bool IsMinimizedStateAllowed { get; set; }
        public bool UseOfficeThemeForBackground { get; set; }

        /// <summary>The panes made so far, one per Excel window.</summary>
        public IReadOnlyList<ADXExcelTaskPane> TaskPaneInstances => instances;

        internal void ActivateWindow(Excel.Window window, List<Excel.Window> open, ADXAddinModule owner)
        {
            foreach (var gone in instances.Where(p => !open.Contains(p.WindowObj as Excel.Window)).ToList())
            {
                instances.Remove(gone);
                gone.Hide();
                gone.Dispose();
            }
            var pane = instances.FirstOrDefault(p => p.WindowObj == window);
            if (pane == null)
            {
                pane = (ADXExcelTaskPane)Activator.CreateInstance(PaneType(owner));
                pane.SetWindow(window);
                instances.Add(pane);
            }
            if (!pane.IsShown) pane.Show();
        }

        internal void CloseAll()
        {
            foreach (var pane in instances)
            {
                pane.Hide();
                pane.Dispose();
            }
            instances.Clear();
        }

        private Type PaneType(ADXAddinModule owner)
        {
            var type = owner?.GetType().Assembly.GetType(TaskPaneClassName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(TaskPaneClassName)).FirstOrDefault(t => t != null);
            if (type == null) throw new TypeLoadException("Task pane class not found: " + TaskPaneClassName);
            return type;
        }
    }

    /// <summary>Base of a pane class. Show and Hide raise the pane events; Visible is the pane's wish
    /// to be shown, which an ADXBeforeTaskPaneShow handler may turn down.</summary>
    public class ADXExcelTaskPane : Form
    {
        /// <summary>The Excel window the pane belongs to, and its handle.</summary>
        public object WindowObj { get; private set; }
        public IntPtr HostHandle { get; private set; }
        public int DPI { get; private set; } = 96;
        public new bool Visible { get; set; }
        internal bool IsShown => base.Visible;

        public event ADXBeforeTaskPaneShowEventHandler ADXBeforeTaskPaneShow;
        public event ADXAfterTaskPaneShowEventHandler ADXAfterTaskPaneShow;
        public event ADXAfterTaskPaneHideEventHandler ADXAfterTaskPaneHide;

        internal void SetWindow(Excel.Window window)
        {
            WindowObj = window;
            HostHandle = new IntPtr(window.Hwnd);
        }

        public new void Show()
        {
            Visible = true;
            ADXBeforeTaskPaneShow?.Invoke(this, new ADXBeforeTaskPaneShowEventArgs());
            if (!Visible) { HideWindow(); return; }
            if (IsShown) return;
            base.Show();
            ADXAfterTaskPaneShow?.Invoke(this, new ADXAfterTaskPaneShowEventArgs());
        }

        public new void Hide()
        {
            Visible = false;
            HideWindow();
        }

        private void HideWindow()
        {
            if (!IsShown) return;
            base.Hide();
            ADXAfterTaskPaneHide?.Invoke(this, new ADXAfterTaskPaneHideEventArgs());
        }

        /// <summary>Closing the window by hand hides the pane; it stays for its Excel window.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>No DPI change is reported here (the screen stays at 96).</summary>
        protected virtual void OnADXDPIChanged(int dpi, float dpiFactor) { DPI = dpi; }

        /// <summary>The frame class Excel would dock the pane in; not used here.</summary>
        protected virtual Type GetContainerControlType() => typeof(AddinExpress.Extensions.ADXContainerControlXL);
    }
}

namespace AddinExpress.Extensions
{
    using AddinExpress.XL;

    /// <summary>The frame of a docked pane. Panes are not docked here, so nothing makes one.</summary>
    public class ADXContainerControlXL : Control
    {
        public ADXExcelTaskPane Owner { get; set; }

        public new virtual Padding Padding { get => base.Padding; set => base.Padding = value; }

        protected virtual void OnDraw(DrawContainerControlArgs e) => e.DrawControls();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            OnDraw(new DrawContainerControlArgs());
        }
    }

    public class DrawContainerControlArgs : EventArgs
    {
        internal DrawContainerControlArgs() { }

        /// <summary>The child controls paint themselves; nothing more is drawn here.</summary>
        public void DrawControls() { }
    }
}
