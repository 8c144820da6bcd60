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

    /// <summary>
    /// Only the Open XML formats are declared here; Excel's XlFileFormat also has older and text
    /// formats, such as xlCSV (6) and xlWorkbookNormal (-4143), which callers cannot name against
    /// this stub.
    /// </summary>
    public enum XlFileFormat
    {
        xlOpenXMLWorkbook = 51,
        xlOpenXMLWorkbookMacroEnabled = 52,
        xlOpenXMLTemplate = 54,
        xlWorkbookDefault = 51,
    }

    public enum XlColorIndex
    {
        xlColorIndexAutomatic = -4105,
        xlColorIndexNone = -4142,
    }

    public enum XlReferenceStyle
    {
        xlA1 = 1,
        xlR1C1 = -4150,
    }

    public enum XlInsertShiftDirection
    {
        xlShiftDown = -4121,
        xlShiftToRight = -4161,
    }

    public enum XlDeleteShiftDirection
    {
        xlShiftToLeft = -4159,
        xlShiftUp = -4162,
    }

    public enum XlPasteType
    {
        xlPasteAll = -4104,
        xlPasteAllUsingSourceTheme = 13,
        xlPasteAllMergingConditionalFormats = 14,
        xlPasteAllExceptBorders = 7,
        xlPasteFormats = -4122,
        xlPasteFormulas = -4123,
        xlPasteComments = -4144,
        xlPasteValues = -4163,
        xlPasteColumnWidths = 8,
        xlPasteValidation = 6,
        xlPasteFormulasAndNumberFormats = 11,
        xlPasteValuesAndNumberFormats = 12,
    }

    public enum XlPasteSpecialOperation
    {
        xlPasteSpecialOperationAdd = 2,
        xlPasteSpecialOperationDivide = 5,
        xlPasteSpecialOperationMultiply = 4,
        xlPasteSpecialOperationNone = -4142,
        xlPasteSpecialOperationSubtract = 3,
    }

    public enum XlCutCopyMode
    {
        xlCopy = 1,
        xlCut = 2,
    }

    public enum XlAutoFillType
    {
        xlFillDefault = 0,
        xlFillCopy = 1,
        xlFillSeries = 2,
        xlFillFormats = 3,
        xlFillValues = 4,
        xlFillDays = 5,
        xlFillWeekdays = 6,
        xlFillMonths = 7,
        xlFillYears = 8,
        xlLinearTrend = 9,
        xlGrowthTrend = 10,
        xlFlashFill = 11,
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlShared = 2,
        xlExclusive = 3,
    }

    public enum XlHAlign
    {
        xlHAlignCenter = -4108,
        xlHAlignCenterAcrossSelection = 7,
        xlHAlignDistributed = -4117,
        xlHAlignFill = 5,
        xlHAlignGeneral = 1,
        xlHAlignJustify = -4130,
        xlHAlignLeft = -4131,
        xlHAlignRight = -4152,
    }

    public enum XlVAlign
    {
        xlVAlignBottom = -4107,
        xlVAlignCenter = -4108,
        xlVAlignDistributed = -4117,
        xlVAlignJustify = -4130,
        xlVAlignTop = -4160,
    }

    public enum XlLineStyle
    {
        xlContinuous = 1,
        xlDash = -4115,
        xlDashDot = 4,
        xlDashDotDot = 5,
        xlDot = -4118,
        xlDouble = -4119,
        xlSlantDashDot = 13,
        xlLineStyleNone = -4142,
    }

    public enum XlBorderWeight
    {
        xlHairline = 1,
        xlThin = 2,
        xlMedium = -4138,
        xlThick = 4,
    }

    public enum XlBordersIndex
    {
        xlDiagonalDown = 5,
        xlDiagonalUp = 6,
        xlEdgeLeft = 7,
        xlEdgeTop = 8,
        xlEdgeBottom = 9,
        xlEdgeRight = 10,
        xlInsideVertical = 11,
        xlInsideHorizontal = 12,
    }

    public enum XlPattern
    {
        xlPatternAutomatic = -4105,
        xlPatternChecker = 9,
        xlPatternCrissCross = 16,
        xlPatternDown = -4121,
        xlPatternGray16 = 17,
        xlPatternGray25 = -4124,
        xlPatternGray50 = -4125,
        xlPatternGray75 = -4126,
        xlPatternGray8 = 18,
        xlPatternGrid = 15,
        xlPatternHorizontal = -4128,
        xlPatternLightDown = 13,
        xlPatternLightHorizontal = 11,
        xlPatternLightUp = 14,
        xlPatternLightVertical = 12,
        xlPatternNone = -4142,
        xlPatternSemiGray75 = 10,
        xlPatternSolid = 1,
        xlPatternUp = -4162,
        xlPatternVertical = -4166,
    }

    public enum XlUnderlineStyle
    {
        xlUnderlineStyleNone = -4142,
        xlUnderlineStyleSingle = 2,
        xlUnderlineStyleDouble = -4119,
        xlUnderlineStyleSingleAccounting = 4,
        xlUnderlineStyleDoubleAccounting = 5,
    }

    public enum XlSummaryRow
    {
        xlSummaryAbove = 0,
        xlSummaryBelow = 1,
    }

    public enum XlSummaryColumn
    {
        xlSummaryOnLeft = -4131,
        xlSummaryOnRight = -4152,
    }

    public enum XlFormatConditionType
    {
        xlCellValue = 1,
        xlExpression = 2,
        xlColorScale = 3,
        xlDatabar = 4,
        xlTop10 = 5,
        xlIconSets = 6,
        xlUniqueValues = 8,
        xlTextString = 9,
        xlBlanksCondition = 10,
        xlTimePeriod = 11,
        xlAboveAverageCondition = 12,
        xlNoBlanksCondition = 13,
        xlErrorsCondition = 16,
        xlNoErrorsCondition = 17,
    }

    public enum XlFormatConditionOperator
    {
        xlBetween = 1,
        xlNotBetween = 2,
        xlEqual = 3,
        xlNotEqual = 4,
        xlGreater = 5,
        xlLess = 6,
        xlGreaterEqual = 7,
        xlLessEqual = 8,
    }

    public enum XlDVType
    {
        xlValidateInputOnly = 0,
        xlValidateWholeNumber = 1,
        xlValidateDecimal = 2,
        xlValidateList = 3,
        xlValidateDate = 4,
        xlValidateTime = 5,
        xlValidateTextLength = 6,
        xlValidateCustom = 7,
    }

    public enum XlDVAlertStyle
    {
        xlValidAlertStop = 1,
        xlValidAlertWarning = 2,
        xlValidAlertInformation = 3,
    }

    public enum XlCalculation
    {
        xlCalculationAutomatic = -4105,
        xlCalculationManual = -4135,
        xlCalculationSemiautomatic = 2,
    }

    public enum XlApplicationInternational
    {
        xlCountryCode = 1,
        xlCountrySetting = 2,
        xlDecimalSeparator = 3,
        xlThousandsSeparator = 4,
        xlListSeparator = 5,
        xlUpperCaseRowLetter = 6,
        xlUpperCaseColumnLetter = 7,
        xlLowerCaseRowLetter = 8,
        xlLowerCaseColumnLetter = 9,
        xlLeftBracket = 10,
        xlRightBracket = 11,
        xlLeftBrace = 12,
        xlRightBrace = 13,
        xlColumnSeparator = 14,
        xlRowSeparator = 15,
        xlAlternateArraySeparator = 16,
        xlDateSeparator = 17,
        xlTimeSeparator = 18,
        xlYearCode = 19,
        xlMonthCode = 20,
        xlDayCode = 21,
        xlHourCode = 22,
        xlMinuteCode = 23,
        xlSecondCode = 24,
        xlCurrencyCode = 25,
        xlGeneralFormatName = 26,
        xlCurrencyDigits = 27,
        xlCurrencyNegative = 28,
        xlNoncurrencyDigits = 29,
        xlMonthNameChars = 30,
        xlWeekdayNameChars = 31,
        xlDateOrder = 32,
        xl24HourClock = 33,
        xlNonEnglishFunctions = 34,
        xlMetric = 35,
        xlCurrencySpaceBefore = 36,
        xlCurrencyBefore = 37,
        xlCurrencyMinusSign = 38,
        xlCurrencyTrailingZeros = 39,
        xlCurrencyLeadingZeros = 40,
        xlMonthLeadingZero = 41,
        xlDayLeadingZero = 42,
        xl4DigitYears = 43,
        xlMDY = 44,
        xlTimeLeadingZero = 45,
    }

    /// <summary>
    /// Only ten chart types are declared in this stub; Excel's XlChartType has many more, such as
    /// xlArea (1) and xlXYScatter (-4169).
    /// </summary>
    public enum XlChartType
    {
        xlLine = 4,
        xlPie = 5,
        xlColumnClustered = 51,
        xlColumnStacked = 52,
        xlBarClustered = 57,
        xlBarStacked = 58,
        xlPieExploded = 69,
        xl3DPieExploded = 70,
        xl3DPie = -4102,
        xlDoughnut = -4120,
    }

    public enum XlDataLabelsType
    {
        xlDataLabelsShowNone = -4142,
        xlDataLabelsShowValue = 2,
        xlDataLabelsShowPercent = 3,
        xlDataLabelsShowLabel = 4,
        xlDataLabelsShowLabelAndPercent = 5,
        xlDataLabelsShowBubbleSizes = 6,
    }

    public enum XlDataLabelPosition
    {
        xlLabelPositionCenter = -4108,
        xlLabelPositionAbove = 0,
        xlLabelPositionBelow = 1,
        xlLabelPositionLeft = -4131,
        xlLabelPositionRight = -4152,
        xlLabelPositionOutsideEnd = 2,
        xlLabelPositionInsideEnd = 3,
        xlLabelPositionInsideBase = 4,
        xlLabelPositionBestFit = 5,
        xlLabelPositionMixed = 6,
        xlLabelPositionCustom = 7,
    }
}
