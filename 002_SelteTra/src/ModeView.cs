/*
 * Switches the "Assessment" sheet of an Excel workbook between named view modes by showing and
 * hiding column ranges, limited by a product tier. Init takes the tier, picks the tier's default
 * mode and reads the mode stored in the workbook's ProgramData sheet, then hands it to
 * SetWorkMode. SetWorkMode checks the mode with IsModeEnabled, hides the columns for that mode,
 * writes a family code to a document property, stores the full mode name back in ProgramData and
 * labels cell O9. The stored name is what the next Init reads, so the mode survives closing and
 * reopening the workbook.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;

namespace SelteTra
{
    class ModeView
    {
        /// <summary>
        /// There is one shared instance, so calling Init for another workbook replaces the tier,
        /// the default and the current mode; the mode each workbook is in is kept apart.
        /// </summary>
        public static readonly ModeView Instance = new ModeView();
        
        /// <summary>
        /// Set only by Init, and only for the tiers "Basic", "Standard" and "Premium"; any other
        /// tier leaves it at its earlier value, which is null until a known tier is seen.
        /// </summary>
        public string WorkModeDefault { get; private set; }
        public string LimitedVersion { get; private set; }
        /// <summary>
        /// Mode last asked for through SetWorkMode or read by Init, whichever workbook it came
        /// from; the per-workbook record is in bookModes.
        /// </summary>
        public string WorkMode { get; private set; }

        /// <summary>
        /// The mode each open workbook is in, by its full name.
        /// </summary>
        private readonly Dictionary<string, string> bookModes = new Dictionary<string, string>();

        /// <summary>
        /// WorkModeDefault is still null here, so WorkMode starts out null.
        /// </summary>
        private ModeView() 
        {
            WorkMode = WorkModeDefault;
        }

        /// <summary>
        /// Must run before SetWorkMode for a workbook, because IsModeEnabled and the fallback mode
        /// both depend on the tier and default set here.
        /// </summary>
        public void Init(_Workbook wb, string limitedVersion)
        {
            LimitedVersion = limitedVersion;

            // Example: "Standard" makes "DiagnosticREVIEW" the default, so a stored mode that tier
            // does not allow falls back to it.
            switch (limitedVersion)
            {
                case "Basic": WorkModeDefault = "ControlSCAN (Gap Analysis)"; break;
                case "Standard": WorkModeDefault = "DiagnosticREVIEW"; break;
                case "Premium": WorkModeDefault = "Risk and Control Matrix Assessment"; break;
            }

            ExcelHelper.GetWorkSheet(wb, "ProgramData", (sheet) =>
            {
                // The stored mode is applied to the just opened workbook; a mode not allowed for
                // this tier is replaced by the tier default and written back.
                WorkMode = ExcelHelper.GetCellValue<string>(sheet, ProgramData.ViewMode);
                // Removing the entry forces SetWorkMode to apply the columns even when the stored
                // mode matches the last one recorded for this workbook name.
                bookModes.Remove(wb.FullName);
                SetWorkMode(wb, WorkMode);
            });
        }

        /// <summary>
        /// The mode is first checked against the tier; the sheet is changed only when this
        /// workbook's recorded mode differs or none is recorded yet.
        /// </summary>
        internal void SetWorkMode(_Workbook wb, string mode)
        {
            // A null mode is not in any allowed list, so it is also replaced by the default; if
            // the default is null too, the switch below falls to its default case.
            if (!IsModeEnabled(mode)) mode = WorkModeDefault;

            // Asking for the workbook's current mode again changes nothing: no columns are
            // touched and nothing is written to the workbook.
            bookModes.TryGetValue(wb.FullName, out string bookMode);
            // WorkMode is updated even when nothing else happens, because the switch below reads
            // WorkMode, not the parameter.
            WorkMode = mode;
            if (bookMode != mode || !bookModes.ContainsKey(wb.FullName))
            {
                // Recorded before any sheet work, so a second call with the same mode is skipped
                // from here on.
                bookModes[wb.FullName] = mode;

                ExcelHelper.GetWorkSheet(wb, "Assessment", (sheet) =>
                {
                    GRCTools.SetQuietMode(wb.Application, () =>
                    {
                        string GRCtype = null;
                        string GRCview = null;

                        // Each of the seventeen modes IsModeEnabled can allow has its own label
                        // here, and two RCM names share one.
                        switch (WorkMode)
                        {
                            case "ControlSCAN (Gap Analysis)":
                                // Unhiding every column first keeps ranges hidden by the previous
                                // mode from staying hidden; without it the hidden sets of
                                // successive modes would add up.
                                ExcelHelper.ShowAllColumns(sheet);
                                // Ranges are sheet column letters; "Y:CZ" hides everything from Y
                                // through CZ.
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "S:T", "Y:CZ" }, true);
                                GRCtype = "DRQ";
                                GRCview = "ControlSCAN (Gap Analysis)";
                                break;

                            // Example: Standard tier with a stored "RCM Executive Summary" falls
                            // back to this case, hides A, L and Y:CZ, writes "RBA" as the type and
                            // labels O9 "Mode: DiagnosticREVIEW".
                            case "DiagnosticREVIEW":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "Y:CZ" }, true);
                                GRCtype = "RBA";
                                GRCview = "DiagnosticREVIEW";
                                break;

                            // The DiagnosticREVIEW variants differ only in the ranges kept
                            // visible; all share the "RBA" type and the short "DiagnosticREVIEW"
                            // label.
                            case "DiagnosticREVIEW with Residual Risk Assessment":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "Y:AP", "AV:CW" }, true);
                                GRCtype = "RBA";
                                GRCview = "DiagnosticREVIEW";
                                break;

                            case "DiagnosticREVIEW with Gap/Deficiency Summary":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "Y:BL", "BN:BZ", "CH:CZ" }, true);
                                GRCtype = "RBA";
                                GRCview = "DiagnosticREVIEW";
                                break;

                            case "DiagnosticREVIEW with Residual Risk and Gap/Deficiency Summary":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "Y:AP", "AV:BL", "BN:BZ", "CH:CZ" }, true);
                                GRCtype = "RBA";
                                GRCview = "DiagnosticREVIEW";
                                break;

                            // Both names hide the same columns; the full name passed in still goes
                            // into ProgramData, so Init later sees which one was chosen.
                            case "RCM Assessment and Testing":
                            case "Risk and Control Matrix Assessment":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "S:U", "CO:CP", "CT:CU", "Z:AP", "AV:BM", "CY:CZ" }, true);
                                GRCtype = "RCM";
                                GRCview = "Risk and Control Matrix Assessment";
                                break;

                            case "RCM Executive Summary":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "CO:CP", "CT:CU", "S:U", "W:CM", "CY:CZ" }, true);
                                GRCtype = "RCM";
                                GRCview = "Risk and Control Matrix Assessment";
                                break;

                            case "RCM Risk Assessment Summary":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "S:U", "W:AP", "AV:CW" }, true);
                                GRCtype = "RCM";
                                GRCview = "Risk and Control Matrix Assessment";
                                break;

                            case "RCM Test of Design and Implementation \"Walkthrough\" Summary":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "S:U", "W:BL", "BR:CZ" }, true);
                                GRCtype = "RCM";
                                GRCview = "Risk and Control Matrix Assessment";
                                break;

                            case "RCM Test of Operating Effectiveness Summary":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "S:U", "W:BQ", "CA:CZ" }, true);
                                GRCtype = "RCM";
                                GRCview = "Risk and Control Matrix Assessment";
                                break;

                            case "RCM Deficiency (Gap) Summary":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "S:U", "W:BZ", "CI:CZ" }, true);
                                GRCtype = "RCM";
                                GRCview = "Risk and Control Matrix Assessment";
                                break;

                            case "RCM Remediation Summary":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "S:U", "W:CG", "CO:CZ" }, true);
                                GRCtype = "RCM";
                                GRCview = "Risk and Control Matrix Assessment";
                                break;

                            case "RCM COSO Mapping Summary":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "S:U", "W:X", "AR:CZ" }, true);
                                GRCtype = "RCM";
                                GRCview = "Risk and Control Matrix Assessment";
                                break;

                            case "RCM with ICFR and COSO Mapping":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "S:U", "CO:CP", "CT:CU", "CY:CZ" }, true);
                                GRCtype = "RCM";
                                GRCview = "Risk and Control Matrix Assessment";
                                break;

                            case "RCM with ICFR Mapping without COSO Mapping":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "S:U", "CO:CP", "CT:CU", "W:Y", "Z:AQ", "CY:CZ" }, true);
                                GRCtype = "RCM";
                                GRCview = "Risk and Control Matrix Assessment";
                                break;

                            case "Comparison of Preliminary and Tested Assessment Results":
                                ExcelHelper.ShowAllColumns(sheet);
                                ExcelHelper.HideSheetColumns(sheet, new string[] { "A:A", "L:L", "U:U", "W:BO", "BR:BX", "CA:CF", "CH:CZ" }, true);
                                GRCtype = "CPT";
                                GRCview = "Comparison of Preliminary and Tested Assessment Results";
                                break;

                            // Reached for a null or unknown WorkMode: no columns change, the type
                            // property is set to null and O9 reads just "Mode: ".
                            default: break;
                        }

                        // Passes WorkMode, not GRCview, so ProgramData keeps the full mode name
                        // while the cell label shows the shorter family view.
                        WriteCustomProperty(wb, GRCtype, WorkMode);
                        SetFormattedCellValue(sheet, 9, 15, $"Mode: {GRCview}");
                    }, true, true, false);

                    // Selects E10 after the mode change, outside the quiet-mode block.
                    ExcelHelper.GetRange(sheet, "E10", (range) =>
                    {
                        range.Select();
                        range.Activate();
                    });
                });
            }
        }

        /// <summary>
        /// Row and column are one-based, so row 9, column 15 is cell O9.
        /// </summary>
        private static void SetFormattedCellValue(_Worksheet sheet, int row, int col, string value)
        {
            ExcelHelper.GetCell(sheet, row, col, (cell) =>
            {
                // Clearing bold over all characters first stops bold left from earlier text from
                // spreading over the new value.
                cell.Characters[Type.Missing, Type.Missing].Font.Bold = false;
                cell.Value = value;
                // Characters[1, 5] bolds the first five characters, which in "Mode:
                // DiagnosticREVIEW" are exactly "Mode:".
                cell.Characters[1, 5].Font.Bold = true;
            });
        }

        /// <summary>
        /// Stores the family code in the "SelteTraType" document property and the full mode name in
        /// the ProgramData view-mode cell.
        /// </summary>
        private static void WriteCustomProperty(_Workbook wb, string GRCtype, string GRCview)
        {
            ExcelHelper.GetCustomProperty(wb, "SelteTraType", (prop) =>
            {
                prop.Value = GRCtype;
            });

            ExcelHelper.GetWorkSheet(wb, "ProgramData", (sheet) =>
            {
                // The sheet is unprotected only for the single cell write and protected again
                // right after.
                sheet.Unprotect();

                ExcelHelper.GetCell(sheet, ProgramData.ViewMode, (cell) =>
                {
                    cell.Value = GRCview;
                });

                sheet.Protect();
            });
        }

        /// <summary>
        /// Tiers are checked cumulatively: Basic allows only ControlSCAN, Standard adds the four
        /// DiagnosticREVIEW variants, and any other tier value, null included, allows all seventeen
        /// modes.
        /// </summary>
        public bool IsModeEnabled(string viewMode)
        {
            if (LimitedVersion == "Basic")
            {
                return viewMode == "ControlSCAN (Gap Analysis)";
            }
            else if (LimitedVersion == "Standard")
            {
                return viewMode == "ControlSCAN (Gap Analysis)"
                    || viewMode == "DiagnosticREVIEW"
                    || viewMode == "DiagnosticREVIEW with Gap/Deficiency Summary"
                    || viewMode == "DiagnosticREVIEW with Residual Risk Assessment"
                    || viewMode == "DiagnosticREVIEW with Residual Risk and Gap/Deficiency Summary";
            }
            else
            {
                // Any mode the switch in SetWorkMode handles is listed here; a name outside this
                // list is never applied and falls back to the default.
                return viewMode == "ControlSCAN (Gap Analysis)"
                    || viewMode == "DiagnosticREVIEW"
                    || viewMode == "DiagnosticREVIEW with Gap/Deficiency Summary"
                    || viewMode == "DiagnosticREVIEW with Residual Risk Assessment"
                    || viewMode == "DiagnosticREVIEW with Residual Risk and Gap/Deficiency Summary"
                    || viewMode == "Risk and Control Matrix Assessment"
                    || viewMode == "RCM COSO Mapping Summary"
                    || viewMode == "RCM Executive Summary"
                    || viewMode == "RCM Deficiency (Gap) Summary"
                    || viewMode == "RCM Remediation Summary"
                    || viewMode == "RCM Risk Assessment Summary"
                    || viewMode == "RCM Test of Design and Implementation \"Walkthrough\" Summary"
                    || viewMode == "RCM Test of Operating Effectiveness Summary"
                    || viewMode == "RCM with ICFR and COSO Mapping"
                    || viewMode == "RCM with ICFR Mapping without COSO Mapping"
                    || viewMode == "RCM Assessment and Testing"
                    || viewMode == "Comparison of Preliminary and Tested Assessment Results";
            }
        }
    }
}
