// Stand-in for Add-in Express on a machine without Excel, COM or the vendor's library: the components
// that pass Excel's application and worksheet events to the add-in. They listen to the Excel stand-in's
// own events (AppEvents_Event, DocEvents_Event), so whatever raises those reaches the add-in.
using System;
using System.ComponentModel;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.MSO
{
    /// <summary>
    /// Application events reach handlers through ADXExcelAppEvents, which hooks its private relays
    /// to an AppEvents_Event source in Attach and unhooks them in Detach or Dispose; Attach
    /// detaches first, so a component listens to at most one host. Worksheet events take the same
    /// path through ConnectTo and RemoveConnection on ADXExcelWorksheetEvents, ending in its
    /// virtual Process methods. For the Before events, the incoming ref cancel flag seeds Cancel on
    /// a fresh args object, and whatever the handlers leave there is written back to the caller.
    /// </summary>
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXHostBeforeAction_EventHandler(object sender, ADXHostBeforeActionEventArgs e);
    public delegate void ADXHostBeforeSave_EventHandler(object sender, ADXHostBeforeSaveEventArgs e);
    public delegate void ADXHostWindow_EventHandler(object sender, object hostObj, object window);

    public class ADXCancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class ADXHostBeforeActionEventArgs : ADXCancelEventArgs
    {
        public ADXHostBeforeActionEventArgs(object hostObject) { HostObject = hostObject; }
        public object HostObject { get; }
    }

    public class ADXHostBeforeSaveEventArgs : ADXHostBeforeActionEventArgs
    {
        public ADXHostBeforeSaveEventArgs(object hostObject, bool saveAsUI) : base(hostObject) { SaveAsUI = saveAsUI; }
        public bool SaveAsUI { get; }
    }

    /// <summary>Excel's application events, from the moment the module connects to the host.</summary>
    public class ADXExcelAppEvents : Component
    {
        private Excel.AppEvents_Event app;

        public ADXExcelAppEvents() { }
        public ADXExcelAppEvents(IContainer container) { container?.Add(this); }

        public event ADXHostActiveObject_EventHandler WorkbookOpen;
        public event ADXHostActiveObject_EventHandler WorkbookActivate;
        public event ADXHostBeforeSave_EventHandler WorkbookBeforeSave;
        public event ADXHostBeforeAction_EventHandler WorkbookBeforeClose;
        public event ADXHostBeforeAction_EventHandler WorkbookBeforePrint;
        public event ADXHostWindow_EventHandler WindowActivate;
        public event ADXHostWindow_EventHandler WindowDeactivate;
        public event ADXHostActiveObject_EventHandler SheetActivate;
        public event ADXHostActiveObject_EventHandler SheetDeactivate;

        internal void Attach(Excel.AppEvents_Event host)
        {
            Detach();
            app = host;
            if (app == null) return;
            app.WorkbookOpen += OnWorkbookOpen;
            app.WorkbookActivate += OnWorkbookActivate;
            app.WorkbookBeforeSave += OnWorkbookBeforeSave;
            app.WorkbookBeforeClose += OnWorkbookBeforeClose;
            app.WorkbookBeforePrint += OnWorkbookBeforePrint;
            app.WindowActivate += OnWindowActivate;
            app.WindowDeactivate += OnWindowDeactivate;
            app.SheetActivate += OnSheetActivate;
            app.SheetDeactivate += OnSheetDeactivate;
        }

        internal void Detach()
        {
            if (app == null) return;
            app.WorkbookOpen -= OnWorkbookOpen;
            app.WorkbookActivate -= OnWorkbookActivate;
            app.WorkbookBeforeSave -= OnWorkbookBeforeSave;
            app.WorkbookBeforeClose -= OnWorkbookBeforeClose;
            app.WorkbookBeforePrint -= OnWorkbookBeforePrint;
            app.WindowActivate -= OnWindowActivate;
            app.WindowDeactivate -= OnWindowDeactivate;
            app.SheetActivate -= OnSheetActivate;
            app.SheetDeactivate -= OnSheetDeactivate;
            app = null;
        }

        private void OnWorkbookOpen(Excel.Workbook wb) => WorkbookOpen?.Invoke(this, wb);
        private void OnWorkbookActivate(Excel.Workbook wb) => WorkbookActivate?.Invoke(this, wb);
        private void OnWindowActivate(Excel.Workbook wb, Excel.Window wn) => WindowActivate?.Invoke(this, wb, wn);
        private void OnWindowDeactivate(Excel.Workbook wb, Excel.Window wn) => WindowDeactivate?.Invoke(this, wb, wn);
        private void OnSheetActivate(object sheet) => SheetActivate?.Invoke(this, sheet);
        private void OnSheetDeactivate(object sheet) => SheetDeactivate?.Invoke(this, sheet);

        private void OnWorkbookBeforeSave(Excel.Workbook wb, bool saveAsUI, ref bool cancel)
        {
            var e = new ADXHostBeforeSaveEventArgs(wb, saveAsUI) { Cancel = cancel };
            WorkbookBeforeSave?.Invoke(this, e);
            cancel = e.Cancel;
        }

        private void OnWorkbookBeforeClose(Excel.Workbook wb, ref bool cancel) => cancel = Before(WorkbookBeforeClose, wb, cancel);
        private void OnWorkbookBeforePrint(Excel.Workbook wb, ref bool cancel) => cancel = Before(WorkbookBeforePrint, wb, cancel);

        private bool Before(ADXHostBeforeAction_EventHandler handler, Excel.Workbook wb, bool cancel)
        {
            var e = new ADXHostBeforeActionEventArgs(wb) { Cancel = cancel };
            handler?.Invoke(this, e);
            return e.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Detach();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The events of one worksheet, passed to the Process* methods that a derived class overrides.
    /// ConnectTo listens to the sheet's Change, SelectionChange, BeforeDoubleClick, BeforeRightClick,
    /// Activate and Deactivate (the Excel stand-in raises no others, so the other Process* methods are
    /// never called here).
    /// </summary>
    public class ADXExcelWorksheetEvents : IDisposable
    {
        private Excel.DocEvents_Event sheet;

        public ADXExcelWorksheetEvents(ADXAddinModule module) { Module = module; }

        public ADXAddinModule Module { get; }
        public bool IsConnected => sheet != null;

        /// <summary>Listens to sheet (a Worksheet of the Excel stand-in) instead of any sheet before.
        /// The flag is accepted and not used.</summary>
        public void ConnectTo(object sheet, bool autoDisconnect)
        {
            RemoveConnection();
            this.sheet = sheet as Excel.DocEvents_Event;
            if (this.sheet == null) return;
            this.sheet.Change += OnChange;
            this.sheet.SelectionChange += OnSelectionChange;
            this.sheet.BeforeDoubleClick += OnBeforeDoubleClick;
            this.sheet.BeforeRightClick += OnBeforeRightClick;
            this.sheet.Activate += ProcessActivate;
            this.sheet.Deactivate += ProcessDeactivate;
        }

        public void RemoveConnection()
        {
            if (sheet == null) return;
            sheet.Change -= OnChange;
            sheet.SelectionChange -= OnSelectionChange;
            sheet.BeforeDoubleClick -= OnBeforeDoubleClick;
            sheet.BeforeRightClick -= OnBeforeRightClick;
            sheet.Activate -= ProcessActivate;
            sheet.Deactivate -= ProcessDeactivate;
            sheet = null;
        }

        public void Dispose() => RemoveConnection();

        private void OnChange(Excel.Range target) => ProcessChange(target);
        private void OnSelectionChange(Excel.Range target) => ProcessSelectionChange(target);

        private void OnBeforeDoubleClick(Excel.Range target, ref bool cancel)
        {
            var e = new ADXCancelEventArgs { Cancel = cancel };
            ProcessBeforeDoubleClick(target, 0, 0, 0, e);
            cancel = e.Cancel;
        }

        private void OnBeforeRightClick(Excel.Range target, ref bool cancel)
        {
            var e = new ADXCancelEventArgs { Cancel = cancel };
            ProcessBeforeRightClick(target, e);
            cancel = e.Cancel;
        }

        public virtual void ProcessActivate() { }
        public virtual void ProcessBeforeDoubleClick(object target, int elementID, int arg1, int arg2, ADXCancelEventArgs e) { }
        public virtual void ProcessBeforeRightClick(object target, ADXCancelEventArgs e) { }
        public virtual void ProcessCalculate() { }
        public virtual void ProcessChange(object target) { }
        public virtual void ProcessDeactivate() { }
        public virtual void ProcessDragOver() { }
        public virtual void ProcessDragPlot() { }
        public virtual void ProcessFollowHyperlink(object target) { }
        public virtual void ProcessMouseDown(int button, int shift, int x, int y) { }
        public virtual void ProcessMouseMove(int button, int shift, int x, int y) { }
        public virtual void ProcessMouseUp(int button, int shift, int x, int y) { }
        public virtual void ProcessPivotTableUpdate(object target) { }
        public virtual void ProcessResize() { }
        public virtual void ProcessSelect(int elementID, int arg1, int arg2) { }
        public virtual void ProcessSelectionChange(object target) { }
        public virtual void ProcessSeriesChange(int seriesIndex, int pointIndex) { }
    }
}
