/*
 * Defines the shared vocabulary of the add-in: sheet abbreviations with their display names and
 * work-mode captions, workbook custom property names, choice-list cell ranges, option values, and
 * user-facing message texts, some with format placeholders. It also declares the small enums, the
 * delegate and the interfaces for list box items, progress dialogs and DPI-aware forms. Nothing
 * here holds state or runs code: every value is a compile-time const, so it is copied into each
 * compiled caller, and changing a value requires rebuilding all code that references it.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra
{
    /// <summary>
    /// The handler takes one untyped parameter and returns nothing, so each handler must cast param
    /// itself and no result flows back through the delegate.
    /// </summary>
    public delegate void AsyncHandler(object param);

    /// <summary>
    /// Unified Framework Work Mode sheet abbreviation
    /// </summary>
    static class ARQ
    {
        /// <summary>
        /// ARQ carries only an abbreviation, while CPT, DRQ, RBA and RCM also define a Name, and
        /// all of those except RCM's siblings define a Mode.
        /// </summary>
        public const string Abbrev = "ARQ";
    }

    /// <summary>
    /// Comparing Preliminary (ICFR) and Tested (ICFR) Results sheet abbreviation
    /// </summary>
    static class CPT
    {
        public const string Abbrev = "CPT";
        /// <summary>
        /// Name and Mode hold identical text, so a comparison against either one matches the same
        /// string; editing one without the other makes them differ.
        /// </summary>
        public const string Name = "Comparison of Preliminary and Tested Assessment Results";
        public const string Mode = "Comparison of Preliminary and Tested Assessment Results";
    }

    /// <summary>
    /// The explicit numbers keep each member's integer value fixed even if the members are
    /// reordered; for example, an int 2 cast to this enum is ApplyChanges.
    /// </summary>
    enum CheckIntegrityLevel
    {
        Ok = 0,
        NeedFix = 1,
        ApplyChanges = 2,
    }

    /// <summary>
    /// Each range is an A1-style address of five cells, rows 3 to 7, in a single column (AJ, AH,
    /// AF). None includes a sheet name, so it resolves against whichever worksheet it is applied
    /// to.
    /// </summary>
    static class ChoiseLists
    {
        public const string ResponseL3 = "AJ3:AJ7";
        public const string ResponseL4 = "AH3:AH7";
        public const string ResponseL5 = "AF3:AF7";
    }

    /// <summary>
    /// Windows Forms control states
    /// </summary>
    public enum ControlState
    {
        /// <summary>
        /// Only isUp is numbered explicitly; isFocused and isPressed take 1 and 2 implicitly, so
        /// inserting a member between them shifts their values.
        /// </summary>
        isUp = 0,
        isFocused,
        isPressed
    }

    /// <summary>
    /// SelteTra and Work Mode custom properties names
    /// </summary>
    static class CustomProperty
    {
        /// <summary>
        /// The member named SelteTra holds the text "SelteTraType", so the stored property name
        /// differs from the member name.
        /// </summary>
        public const string SelteTra = "SelteTraType";
        public const string GroupMode = "GroupMode";
        public const string ToggleFreeze = "ToggleFreeze";
        public const string IntegrityFlag = "IntegrityFlag";
    }

    /// <summary>
    /// Mode here is "ControlSCAN (Gap Analysis)", a different text from Name, so a lookup by Mode
    /// will not match a lookup by Name.
    /// </summary>
    static class DRQ
    {
        public const string Abbrev = "DRQ";
        public const string Name = "Diagnostic Review Questionnaire";
        public const string Mode = "ControlSCAN (Gap Analysis)";
    }

    /// <summary>
    /// These are exact caption texts. A string equality test on any of them fails on a single
    /// changed character or space.
    /// </summary>
    static class FM
    {
        public const string InScope = "In-scope";
        public const string KeyControls = "Key Controls";
        public const string ControlProcessMaturity = "Control Process Maturity";
        public const string ControlQuestionResponse = "Control Question Response";
        public const string AssessedRating = "Assessed Rating";
        public const string ValidationMethodology = "Validation Methodology";
        public const string ResidualRiskRating = "Residual Risk Rating";
        public const string InherentRiskRating = "Inherent Risk Rating";
        public const string ControlFailureRisk = "Control Failure Risk";
        public const string ControlFrequency = "Control Frequency";
        public const string ControlType = "Control Type";
        public const string ControlCategory = "Control Category";
        public const string DesignAndImplementationTestResults = "Design and Implementation Test Results";
        public const string OperatingEffectivenessTestSelection = "Operating Effectiveness Test Selection Method";
        public const string OperatingEffectivenessTestResults = "Operating Effectiveness Test Results";
        public const string OperatingEffectivenessValidationMethod = "Operating Effectiveness Validation Method";
        public const string AssessedRemediationPriority = "Assessed Remediation Priority";
        /// <summary>
        /// TestOfDesignImplementation and DesignAndImplementationTestResults are separate strings,
        /// so each matches only its own text.
        /// </summary>
        public const string TestOfDesignImplementation = "Test of Design Implementation";
        public const string TestOfOperationalEffectiveness = "Test of Operational Effectiveness";
    }

    /// <summary>
    /// Several constant values
    /// </summary>
    static class FO
    {
        /// <summary>
        /// FO mixes a command caption (UnhideAllRows) with answer, rating, frequency, control-type
        /// and sampling values in one flat set of strings.
        /// </summary>
        public const string UnhideAllRows = "Unhide all rows";
        public const string Yes = "Yes";
        public const string No = "No";
        public const string NA = "N/A";
        public const string Question = "?";
        /// <summary>
        /// Question is the bare "?" while NotAssesed is the longer "Not yet assessed (?)". A value
        /// equal to one is never equal to the other, though the second contains the first.
        /// </summary>
        public const string NotAssesed = "Not yet assessed (?)";
        public const string Effective = "Effective";
        public const string Exception = "Exception";
        public const string Deficiency = "Deficiency";
        /// <summary>
        /// Significant is a prefix of SignificantDeficiency, and Material is a prefix of
        /// MaterialWeakness. A StartsWith test with the short form matches both texts, while an
        /// equality test matches only one.
        /// </summary>
        public const string Significant = "Significant";
        public const string SignificantDeficiency = "Significant Deficiency";
        public const string MaterialWeakness = "Material Weakness";
        public const string Material = "Material";
        public const string Inquiry = "Inquiry";
        public const string Observation = "Observation";
        public const string Inspection = "Inspection";
        public const string Referformance = "Referformance";
        public const string CAAT = "CAAT";
        /// <summary>
        /// These five ratings hold the same texts as the InherentRisk constants, but they are
        /// separate constants, so changing one set does not change the other.
        /// </summary>
        public const string VeryHigh = "Very High";
        public const string High = "High";
        public const string Moderate = "Moderate";
        public const string VeryLow = "Very Low";
        public const string Low = "Low";
        public const string Annual = "Annual";
        public const string Quarterly = "Quarterly";
        public const string Monthly = "Monthly";
        public const string Weekly = "Weekly";
        public const string Daily = "Daily";
        public const string Recurring = "Recurring";
        public const string EventBased = "Event Based";
        public const string Transactional = "Transactional";
        public const string Manual = "Manual";
        public const string ITDependent = "IT Dependent";
        public const string Automated = "Automated";
        public const string NotTested = "Not Tested";
        public const string Strategic = "Strategic";
        public const string Operational = "Operational";
        public const string Financial = "Financial";
        public const string Compliance = "Compliance";
        public const string Judgmental = "Judgmental";
        public const string Systematic = "Systematic";
        public const string Random = "Random";
        public const string MUS = "MUS";
    }

    /// <summary>
    /// Filter operator values
    /// </summary>
    enum FilterOperator
    {
        /// <summary>
        /// The values are explicit, so Or is 0, And is 1 and Not is 2 whatever the member order is;
        /// casting an int 1 gives And.
        /// </summary>
        Or = 0,
        And = 1,
        Not = 2,
    }

    // -- make compatible to windows forms control drawing.
    [ComVisible(false)]
    public interface IListboxItem
    {
        /// <summary>
        /// Highlighted is settable from outside while Tagged is read-only. DocumentListboxItem, for
        /// example, returns -1 from HitTest and returns either its trash element or null from
        /// FindElement.
        /// </summary>
        bool Highlighted { get; set; }
        bool Tagged { get; }
        int HitTest(Point pt);
        void DrawItem(DrawItemEventArgs e);
        StateElement FindElement(Point pt);
    }

    /// <summary>
    /// Progress control interface
    /// </summary>
    public interface IProgressInfo
    {
        void SetTitle(string title);
        void SetMessage(string msg);
        /// <summary>
        /// maximum and value default to 0, so a call with only the visible flag passes 0 for both.
        /// </summary>
        void SetProgess(bool visible, int maximum = 0, int value = 0);
        void SetButtonsMode(string btnID);
        DialogResult ShowDialog(string title, string msg);
        /// <summary>
        /// If a caller omits the last two arguments, this overload passes progressMax 0 and
        /// progressPos -1.
        /// </summary>
        DialogResult ShowDialog(string title, string msg, string buttons, int progressMax = 0, int progressPos = -1);
        DialogResult ShowMessage(string title, string msg);
        void Close(DialogResult result);
        void SetNextAction(Action action);
        void SetAlwaysActive(bool active);
    }

    /// <summary>
    /// Inherent Risk sheet column names. All values are not case sensitive.
    /// </summary>
    static class IR
    {
        /// <summary>
        /// Only the two axis captions are defined here; the row captions are in InherentRisk.
        /// </summary>
        public const string Impact = "Impact";
        public const string Likelihood = "Likelihood";
    }

    /// <summary>
    /// Forms and Panel interface for DPI
    /// </summary>
    public interface ISupportDPI
    {
        /// <summary>
        /// DocumentListboxItem reads its owner's DPI and passes it to Utils.GetDPISize for every
        /// offset and size it draws.
        /// </summary>
        void SetDPI(int dpi);
    }

    /// <summary>
    /// Inherent Risk sheet row names. All values are not case sensitive.
    /// </summary>
    static class InherentRisk
    {
        /// <summary>
        /// Because these are separate string constants, not enum members, their declaration order
        /// carries no ranking at run time; any ordering of ratings needs explicit code.
        /// </summary>
        public const string VeryLow = "Very Low";
        public const string Low = "Low";
        public const string Moderate = "Moderate";
        public const string High = "High";
        public const string VeryHigh = "Very High";
    }

    static class RBA
    {
        public const string Abbrev = "RBA";
        public const string Name = "Risk Based Assessment";
        /// <summary>
        /// Mode is "DiagnosticREVIEW", and the three variants below all begin with that text. A
        /// StartsWith test on Mode matches all four, while an equality test matches only the plain
        /// mode.
        /// </summary>
        public const string Mode = "DiagnosticREVIEW";
        public const string DReviewWithResidualRisk = "DiagnosticREVIEW with Residual Risk Assessment";
        public const string DReviewWithGap = "DiagnosticREVIEW with Gap/Deficiency Summary";
        public const string DReviewWithResidualRiskAndGap = "DiagnosticREVIEW with Residual Risk and Gap/Deficiency Summary";
    }

    static class RCM
    {
        public const string Abbrev = "RCM";
        public const string Name = "Risk and Control Matrix";
        public const string Mode = "Risk and Control Matrix Assessment";
        /// <summary>
        /// Every RCM caption below except Abbrev, Name and Mode begins with "RCM ".
        /// </summary>
        public const string WithoutICFRorCOSOMapping = "RCM Assessment and Testing";
        public const string ExecutiveSummary = "RCM Executive Summary";
        public const string RiskAssessmentSummary = "RCM Risk Assessment Summary";
        /// <summary>
        /// The caption contains literal double quotes, written with escapes, around the word
        /// Walkthrough.
        /// </summary>
        public const string TestOfDesignAndImplementation = "RCM Test of Design and Implementation \"Walkthrough\" Summary";
        public const string TestOfOperatingEffectiveness = "RCM Test of Operating Effectiveness Summary";
        public const string GapSummary = "RCM Deficiency (Gap) Summary";
        public const string RemediationSummary = "RCM Remediation Summary";
        public const string COSOMappingSummary = "RCM COSO Mapping Summary";
        public const string WithICFRandCOSOMapping = "RCM with ICFR and COSO Mapping";
        public const string WithICFRwithoutCOSOMapping = "RCM with ICFR Mapping without COSO Mapping";
    }

    /// <summary>
    /// Working sheet names in SelteTra
    /// </summary>
    static class SheetNames
    {
        /// <summary>
        /// The member SelteTra names the sheet "Assessment", so the sheet name and the member name
        /// differ.
        /// </summary>
        public const string SelteTra = "Assessment";
        public const string InherentRiskProfile = "Inherent Risk Profile";
        public const string Analysis = "Analysis";
        public const string ChoiceLists = "Choice Lists";
        public const string PivotTable = "PivotTable";
        public const string Heatmap = "Heatmap";
        public const string Temp = "Temp";
        public const string ProgramData = "ProgramData";
        public const string Revisions = "Revisions";
    }

    /// <summary>
    /// Workbook names (defined ranges) the add-in looks up.
    /// </summary>
    static class Names
    {
        /// <summary>
        /// The risk level columns of the "Inherent Risk Profile" sheet.
        /// </summary>
        public const string RiskLevels = "RiskLevels";
    }

    /// <summary>
    /// All text messages and captions of texts
    /// </summary>
    static class Strings
    {
        /// <summary>
        /// The pieces are string literals joined with +, so the compiler folds them into one
        /// constant.
        /// </summary>
        public const string AboutText = "The purpose of this Assessment is to facilitate a ControlSCAN (Gap Analysis), a more in-depth DiagnosticREVIEW, or " +
            "a full scale Risk and Control Matrix Assessment. Select the mode view that you wish to work in from " +
            "the Select Work Mode icon on the Assessment ribbon above.";

        public const string ResponseWillGreyOut = "An N/A response will grey out this item row and reset any inputs you may have made to their default setting. " +
            "Do you want to continue?";

        /// <summary>
        /// {0} is a composite-format placeholder; string.Format with 12 produces "... See row =
        /// 12". Shown without formatting, the text keeps the literal "{0}".
        /// </summary>
        public const string YouMustFirstResetYourInherentRisk = "You must first reset your Inherent Risk and Risk of Control Failure. See row = {0}";
        public const string ItemIsNotInDropDownList = "The {0} item is not in its drop down list.";
        public const string OperationalEffectivenessTestingIsFutile = "Until the Design and Implementation of this control has been effectively remediated and retested, " +
            "Operational Effectiveness testing (Columns BR to BY) is futile.";
        public const string WouldYouLikeToSavePlaybook = "Would you like to save your Assessment?";
        public const string DoesNotSupportExcel2007 = "Sorry, Assessment Runtime Engine does not support Excel 2007";
        /// <summary>
        /// The embedded \r\n splits the message into two lines, so "Invalid Worksheet." appears on
        /// its own line; the same pattern is used in the other copy and delete messages.
        /// </summary>
        public const string CopyRowsInSelteTraOnly = "Copy row objects applies to Assessment Worksheets only.\r\n" +
            "Invalid Worksheet.";
        public const string DeleteRowsInSelteTraOnly = "Delete row objects applies to KB/Asessment Worksheets only.\r\n" +
            "Invalid Worksheet.";
        public const string CanCopyOnly = "You may only copy Process, Sub-process and Control rows.\r\n" +
            "Invalid Row.";
        public const string CanDeleteOnly = "You may only delete Process, Sub-process and Control rows.\r\n" +
            "Invalid Row.";
        public const string CannotDeleteSingleLevel = "You cannot delete the only remaining object in the data set structure.\r\n" +
            "Data Set Structure Integrity.";
        public const string CreateOutlineForSelteTraOnly = "Create outline applies to Assessment Worksheets only.";
        public const string NewItem = "<New Item>";
        public const string SelectPlaybookToImport = "Select Assessment to import reports";
        public const string ReportsNotFound = "No new reports were found in the selected Assessment.";
        /// <summary>
        /// string.Format with 3 produces "3 new reports were imported. Please check and save
        /// changes."
        /// </summary>
        public const string ReportsWereImported = "{0} new reports were imported. Please check and save changes.";
        public const string IsNotSelteTra = "The selected assessment is not an Assessment.";
        public const string AreaDisallowed = "You have selected 'No' to indicate that the Area is not in-scope. Therefore, all Topics and Controls related to this Area are also, by definition, out-of-scope.";
        public const string SelectFilterOption = "Select a Filter Option";
        public const string YouHaveNotSelectedFilterOption = "You have not selected a filter option.";
        public const string ResidualRiskHeatmap = "Residual Risk Heatmap";
        /// <summary>
        /// {0} receives the version text, and the \r\n breaks the sentence before "for download".
        /// </summary>
        public const string NewAddinVersionIsAvailable = "A new version {0} of Assessment Runtime Engine is available\r\nfor download from our secure website.";
        public const string NoUpdateAvailable = "You are using the latest version of Assessment Runtime Engine.";
        public const string NoNewRevisionAvailable = "You are using the latest version of this Assessment.";
        public const string NewPlaybookRevisionIsAvailable = "A new version of this Assessment is available.";
        public const string InstallNewPlaybook = "Click 'OK' to download and append the update to this Assessment.";
        /// <summary>
        /// {0} is followed by a literal "th", so string.Format with 25 produces "starting 25th
        /// row."
        /// </summary>
        public const string NewPlaybookUpdateSuccess = "This Assessment successfully updated.\r\nNew rows were added starting {0}th row."; 
        public const string NetworkErrorOccured = "An error occured while getting new updates.\r\nPlease try again later or contact your administrator to correct this issue.";
        public const string CheckingForNewRevision = "Check for a new Assessment revision.";
        public const string CheckingForNewAddinVersion = "Check for a new Assessment Runtime Engine version.";
        public const string RevisionsInfoNotFound = "No revisions info detected.";
        public const string Copyright = "Copyright © {0}. All rights reserved.";
        public const string LimitRowsExceeded = "Rows limit exceeded.";
        /// <summary>
        /// The {0} after "Contact" on the last line is filled in when the message is formatted.
        /// </summary>
        public const string LimitRowsWarning = "The number of rows in this Assessment has reached the maximum allowed for in the report " +
            "formulas and the Conditional Formatting rule.\r\n" +
            "Contact {0}.";
        public const string IntegrityWarning = "Integrity Warning";
        public const string PlaybookIntegrityWarning = "If you add or delete rows in this Assessment without using the 'Add Item(s)' or 'Delete Item(s)' on the Assessment ribbon, \r\n" +
            "or you add or delete a column, you will have destroyed its integrity and you will have corrupted this Assessment.";
        public const string PlaybookIntegrityCorrupt = "By adding or deleting a row(s) without using the 'Add Item(s)' or 'Delete Item(s)' on the Assessment ribbon, \r\n" +
            "or by adding or deleting a column, you have destroyed its integrity and have corrupted this Assessment.";
        public const string PlaybookAgregationTitle = "ASSESSMENT AGGREGATION IDENTIFICATION";
        /// <summary>
        /// The text requires Location as three comma-separated parts, and it shows an example in
        /// that form.
        /// </summary>
        public const string EmptyLocationWarning = "The Assessment fields Entity and Location must be completed. Please note that the Location field requires three (3) pieces of information separated by a comma (e.g., US, New York, Manhattan Branch).";
        public const string WorkbookOfTheSameNameAlreadyOpen = "A workbook with the same name is already open. Please close or rename it and run Export again.";

        public const string DocumentaryEvidence = "Documentary Evidence";
        public const string LinkHasAlreadyAdded = "The document has already been added to this line.";
        public const string DeleteLinks = "Remove documents.";
        public const string DeleteLinkWarning = "All selected links will be deleted permanently.\r\nAre you sure you want to continue?";
        public const string DeleteItemsContainsLink = "The row(s) you are intending to delete contain linked documents.\r\nDelete the linked documents in the Document Evidence side panel before continuing the delete process.";
        public const string DeleteCategoryWarning = "Are you sure you want to delete the category and all its contents?";
    }

    /// <summary>
    /// TD validation status modes
    /// </summary>
    static class TD
    {
        /// <summary>
        /// The TOD and TOE values are short codes, while Ineffective and AwaitingTOD are full
        /// phrases.
        /// </summary>
        public const string TOD = "TOD";
        public const string TOE = "TOE";
        public const string Ineffective = "Ineffective";
        public const string AwaitingTOD = "Awaiting TOD Remediation";
    }

    static class VRA
    {
        /// <summary>
        /// VRA defines an abbreviation and a name but no Mode.
        /// </summary>
        public const string Abbrev = "VRA";
        public const string Name = "Visual Risk Assessment";
    }

    /// <summary>
    /// Work mode editions
    /// </summary>
    static class VersionType
    {
        /// <summary>
        /// Std and Pre are abbreviated member names, but their values are the full words "Standard"
        /// and "Premium".
        /// </summary>
        public const string Basic = "Basic";
        public const string Std = "Standard";
        public const string Pre = "Premium";
    }

}
