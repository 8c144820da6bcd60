// Stand-in for the Excel object model on a machine without Excel (no COM here): the application and
// worksheet events that the add-in listens to (through Add-in Express). The stand-in raises them where
// Excel does (open, save, close, activation); a host program raises the user's actions (typing in a
// cell, selecting, double-click, right-click) with the public Raise methods. None is raised while
// Application.EnableEvents is false.
using System;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WorkbookBeforePrintEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_WindowDeactivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetDeactivateEventHandler(object Sh);

    public delegate void DocEvents_ChangeEventHandler(Range Target);
    public delegate void DocEvents_SelectionChangeEventHandler(Range Target);
    public delegate void DocEvents_BeforeDoubleClickEventHandler(Range Target, ref bool Cancel);
    public delegate void DocEvents_BeforeRightClickEventHandler(Range Target, ref bool Cancel);
    public delegate void DocEvents_ActivateEventHandler();
    public delegate void DocEvents_DeactivateEventHandler();

    public interface AppEvents_Event
    {
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        event AppEvents_WorkbookBeforePrintEventHandler WorkbookBeforePrint;
        event AppEvents_WindowActivateEventHandler WindowActivate;
        event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
        event AppEvents_SheetActivateEventHandler SheetActivate;
        event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
    }

    /// <summary>The worksheet events; as in Excel, they are reached through this interface, since
    /// Activate is also a method of the sheet.</summary>
    public interface DocEvents_Event
    {
        event DocEvents_ChangeEventHandler Change;
        event DocEvents_SelectionChangeEventHandler SelectionChange;
        event DocEvents_BeforeDoubleClickEventHandler BeforeDoubleClick;
        event DocEvents_BeforeRightClickEventHandler BeforeRightClick;
        event DocEvents_ActivateEventHandler Activate;
        event DocEvents_DeactivateEventHandler Deactivate;
    }

    public partial class _Application : AppEvents_Event
    {
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookBeforePrintEventHandler WorkbookBeforePrint;
        public event AppEvents_WindowActivateEventHandler WindowActivate;
        public event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetDeactivateEventHandler SheetDeactivate;

        /// <summary>Workbooks.Open loaded wb: WorkbookOpen, then wb's activation.</summary>
        internal void OnWorkbookOpened(Workbook previous, Workbook wb)
        {
            if (EnableEvents) WorkbookOpen?.Invoke(wb);
            OnWorkbookActivated(previous, wb);
        }

        /// <summary>The active workbook changed from previous to wb (either may be null):
        /// WindowDeactivate for the old window, WorkbookActivate and WindowActivate for the new one.</summary>
        internal void OnWorkbookActivated(Workbook previous, Workbook wb)
        {
            if (!EnableEvents || previous == wb) return;
            if (previous != null) WindowDeactivate?.Invoke(previous, previous.Window);
            if (wb == null) return;
            WorkbookActivate?.Invoke(wb);
            WindowActivate?.Invoke(wb, wb.Window);
        }

        /// <summary>Before Save/SaveAs; true when a handler cancelled the save.</summary>
        internal bool CancelSave(Workbook wb, bool saveAsUI)
        {
            bool cancel = false;
            if (EnableEvents) WorkbookBeforeSave?.Invoke(wb, saveAsUI, ref cancel);
            return cancel;
        }

        /// <summary>Before Close; true when a handler cancelled the close.</summary>
        internal bool CancelClose(Workbook wb)
        {
            bool cancel = false;
            if (EnableEvents) WorkbookBeforeClose?.Invoke(wb, ref cancel);
            return cancel;
        }

        /// <summary>Nothing is printed here: a host calls this for the user's Print command, and prints
        /// (or previews) only when it returns false (not cancelled).</summary>
        public bool RaiseWorkbookBeforePrint(Workbook Wb)
        {
            bool cancel = false;
            if (EnableEvents) WorkbookBeforePrint?.Invoke(Wb, ref cancel);
            return cancel;
        }

        /// <summary>sheet becomes its workbook's active sheet: Deactivate and SheetDeactivate for the
        /// one before, then Activate and SheetActivate for it.</summary>
        internal void OnSheetActivated(_Worksheet before, _Worksheet sheet)
        {
            if (!EnableEvents || before == sheet) return;
            if (before != null)
            {
                before.deactivate?.Invoke();
                SheetDeactivate?.Invoke(before);
            }
            if (sheet == null) return;
            sheet.activate?.Invoke();
            SheetActivate?.Invoke(sheet);
        }
    }

    public partial class _Worksheet : DocEvents_Event
    {
        private DocEvents_ChangeEventHandler change;
        private DocEvents_SelectionChangeEventHandler selectionChange;
        private DocEvents_BeforeDoubleClickEventHandler beforeDoubleClick;
        private DocEvents_BeforeRightClickEventHandler beforeRightClick;
        internal DocEvents_ActivateEventHandler activate;
        internal DocEvents_DeactivateEventHandler deactivate;

        event DocEvents_ChangeEventHandler DocEvents_Event.Change { add => change += value; remove => change -= value; }
        event DocEvents_SelectionChangeEventHandler DocEvents_Event.SelectionChange { add => selectionChange += value; remove => selectionChange -= value; }
        event DocEvents_BeforeDoubleClickEventHandler DocEvents_Event.BeforeDoubleClick { add => beforeDoubleClick += value; remove => beforeDoubleClick -= value; }
        event DocEvents_BeforeRightClickEventHandler DocEvents_Event.BeforeRightClick { add => beforeRightClick += value; remove => beforeRightClick -= value; }
        event DocEvents_ActivateEventHandler DocEvents_Event.Activate { add => activate += value; remove => activate -= value; }
        event DocEvents_DeactivateEventHandler DocEvents_Event.Deactivate { add => deactivate += value; remove => deactivate -= value; }

        private bool EventsOn => Book.app.EnableEvents;

        /// <summary>The user changed Target (set its value first): raises Change.</summary>
        public void RaiseChange(Range Target)
        {
            if (EventsOn) change?.Invoke(Target);
        }

        /// <summary>The user selected Target (select it first): raises SelectionChange.</summary>
        public void RaiseSelectionChange(Range Target)
        {
            if (EventsOn) selectionChange?.Invoke(Target);
        }

        /// <summary>The user double-clicked Target; true when a handler cancelled Excel's own action
        /// (editing the cell).</summary>
        public bool RaiseBeforeDoubleClick(Range Target)
        {
            bool cancel = false;
            Book.Window.MouseCell = Target;
            if (EventsOn) beforeDoubleClick?.Invoke(Target, ref cancel);
            return cancel;
        }

        /// <summary>The user right-clicked Target; true when a handler cancelled Excel's own action
        /// (the "Cell" context menu).</summary>
        public bool RaiseBeforeRightClick(Range Target)
        {
            bool cancel = false;
            Book.Window.MouseCell = Target;
            if (EventsOn) beforeRightClick?.Invoke(Target, ref cancel);
            return cancel;
        }
    }
}
