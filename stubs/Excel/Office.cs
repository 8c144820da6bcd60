// Stand-in for the Office core types (Microsoft.Office.Core) on a machine without Office (no COM
// here): the enumerations and the command bar collection; the other core types are in Office/Indexer.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2,
    }

    public enum MsoDocProperties
    {
        msoPropertyTypeNumber = 1,
        msoPropertyTypeBoolean = 2,
        msoPropertyTypeDate = 3,
        msoPropertyTypeString = 4,
        msoPropertyTypeFloat = 5,
    }

    /// <summary>Bars are made on first use by name and remembered; no bar has controls here.</summary>
    public class CommandBars
    {
        private readonly Dictionary<string, CommandBar> bars = new Dictionary<string, CommandBar>(StringComparer.OrdinalIgnoreCase);
        private readonly Microsoft.Office.Interop.Excel._Application app;
        internal CommandBars(Microsoft.Office.Interop.Excel._Application app) { this.app = app; }

        public CommandBar this[object Index]
        {
            get
            {
                string name = Convert.ToString(Index);
                if (!bars.TryGetValue(name, out CommandBar bar)) bars[name] = bar = new CommandBar();
                return bar;
            }
        }

        /// <summary>Runs a built-in command by its idMso. FileSave and FileSaveAs save the active
        /// workbook through its own Save / SaveAs (a book without a file yet is saved as its name in
        /// the current folder, no dialog here); FilePrint and FilePrintPreview have no printer here
        /// and Undo and Redo no undo history: they do nothing.</summary>
        public void ExecuteMso(string idMso)
        {
            var wb = app.ActiveWorkbook;
            switch (idMso)
            {
                case "FileSave":
                    if (wb == null) return;
                    if (string.IsNullOrEmpty(wb.Path)) wb.SaveAs();
                    else wb.Save();
                    break;
                case "FileSaveAs":
                    wb?.SaveAs();
                    break;
                case "FilePrint":
                case "FilePrintPreview":
                case "Undo":
                case "Redo":
                    break;
                default:
                    throw new System.Runtime.InteropServices.COMException("ExecuteMso: no built-in control '" + idMso + "' here");
            }
        }
    }
}
