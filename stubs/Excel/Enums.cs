// Stand-in for the Excel object model on a machine without Excel (no COM here), backed by ClosedXML:
// the Excel enumerations that the callers name, with the values of Excel's type library.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlCellType
    {
        xlCellTypeConstants = 2,
        xlCellTypeBlanks = 4,
        xlCellTypeLastCell = 11,
        xlCellTypeVisible = 12,
        xlCellTypeFormulas = -4123,
        xlCellTypeComments = -4144,
        xlCellTypeAllFormatConditions = -4172,
        xlCellTypeSameFormatConditions = -4173,
        xlCellTypeAllValidation = -4174,
        xlCellTypeSameValidation = -4175,
    }

    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetHidden = 0,
        xlSheetVeryHidden = 2,
    }

    public enum XlDirection
    {
        xlDown = -4121,
        xlToLeft = -4159,
        xlToRight = -4161,
        xlUp = -4162,
    }

    public enum XlFindLookIn
    {
        xlFormulas = -4123,
        xlComments = -4144,
        xlValues = -4163,
    }

    public enum XlLookAt
    {
        xlWhole = 1,
        xlPart = 2,
    }

    public enum XlSearchOrder
    {
        xlByRows = 1,
        xlByColumns = 2,
    }

    public enum XlSearchDirection
    {
        xlNext = 1,
        xlPrevious = 2,
    }
}
