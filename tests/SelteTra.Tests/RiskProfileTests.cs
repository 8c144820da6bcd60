/*
 * Drives the add-in's risk profile behaviour through a live Excel host. RiskProfileBook builds a
 * VRA workbook with ClosedXML, and each test opens it through AddinTestEnv.WithHost. The tests act
 * on it with host.Run commands such as select, click, dblclick and type, then read the result back
 * through Excel interop. Sheet, Cell and Rows all read the active sheet, so switching sheets
 * changes what they see. Rows flattens columns A and D into one string, so a single assertion
 * checks the order and level of every row after an insert or a delete.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra.Tests
{
    /// <summary>
    /// Risk profile (VRA) workbooks: the Inherent Risk Profile sheet's events and the risk-profile tab.
    /// </summary>
    public class RiskProfileTests
    {
        /// <summary>
        /// A risk profile: sheet "Inherent Risk Profile" with the level in A from row 5 (5 category,
        /// 6-7 items, 8 a detail row of item 7, 9 category, 10 item), tags in B, text in D, the
        /// answers in E (category) and F (rows), risk levels G:J named RiskLevels; a sheet Notes;
        /// SelteTraType VRA.
        /// </summary>
        internal static string RiskProfileBook()
        {
            var file = Path.Combine(AddinTestEnv.NewFolder("book"), "Risk Profile.xlsx");
            using (var wb = new XLWorkbook())
            {
                var sheet = wb.AddWorksheet("Inherent Risk Profile");
                sheet.Cell("A1").Value = "Inherent Risk Profile";
                string[] header = { "Level", "Tags", "No", "Category / Item", "Applicable", "Answer", "Low", "Medium", "High", "Very High" };
                // Headers go on row 4 in columns A to J. Low to Very High land in G4:J4, the cells
                // that RiskLevels names below.
                for (int c = 0; c < header.Length; c++) sheet.Cell(4, c + 1).Value = header[c];
                // Each entry holds the level, the text, the category answer (column E) and the row
                // answer (column F). Entry r is written to sheet row r + 5, so entry 0 is row 5
                // and entry 5 is row 10.
                object[,] rows =
                {
                    { 1, "Category 1", "Yes", null }, { 2, "Item 1.1", null, "Yes" }, { 2, "Item 1.2", null, "No" },
                    { 3, "Detail 1.2.1", null, "?" }, { 1, "Category 2", "Yes", null }, { 2, "Item 2.1", null, "N/A" },
                };
                for (int r = 0; r < rows.GetLength(0); r++)
                {
                    sheet.Cell(r + 5, 1).Value = rows[r, 0];
                    sheet.Cell(r + 5, 4).Value = rows[r, 1];
                    // A null answer is skipped rather than written. Category rows therefore have
                    // an empty F and item rows an empty E.
                    if (rows[r, 2] != null) sheet.Cell(r + 5, 5).Value = rows[r, 2];
                    if (rows[r, 3] != null) sheet.Cell(r + 5, 6).Value = rows[r, 3];
                }
                wb.NamedRanges.Add("RiskLevels", sheet.Range("G4:J4"));
                wb.AddWorksheet("Notes");
                // The custom property marks the book as a VRA workbook, which the opening test
                // expects to bring up the risk profile tab.
                wb.CustomProperties.Add("SelteTraType", "VRA");
                wb.SaveAs(file);
            }
            return file;
        }

        /// <summary>
        /// These are ribbon control ids, used with host.Run("click ...") and to find a control's
        /// line in the "ribbon" dump.
        /// </summary>
        const string AddCategory = "adxRibbonSplitButton_05398f3279df461fa8ffc5871c99954a";
        const string AddCategoryBelow = "adxRibbonButton_d5d5eb70a9a74319b405157c121e167f";
        const string AddItem = "adxRibbonSplitButton_e8de800002d045c89b7d14f4f2ae9d46";
        const string AddItemAbove = "adxRibbonButton_c256ea953f01422a935a089950171c0a";
        const string AddItemBelow = "adxRibbonButton_0c2de3f8f7734543abdd50a109249704";
        const string Delete = "adxRibbonButton_bf2c1a18024c41c6ae1843436c3c3612";
        const string RiskProfileTab = "adxRibbonTab_3de6bef3de9a4ac28ccceaf7dd17b9dd";

        static Excel.Worksheet Sheet(ExcelHost.Host host) => (Excel.Worksheet)host.App.ActiveSheet;

        /// <summary>
        /// The cast to object avoids dynamic dispatch, and Convert.ToString turns an empty cell's
        /// null into "". This is why cleared cells are asserted as "".
        /// </summary>
        static string Cell(ExcelHost.Host host, string address) => Convert.ToString((object)Sheet(host).Range[address].Value);

        /// <summary>Column A (levels) and D (texts) from row 5 to the last level, as "level:text".</summary>
        static string Rows(ExcelHost.Host host)
        {
            var sheet = Sheet(host);
            // Reads a fixed window of rows 5 to 24, each as "A:D", so an empty row becomes ":".
            // Rows below 24 are never seen.
            var rows = Enumerable.Range(5, 20).Select(r => Convert.ToString(sheet.Range["A" + r].Value) + ":" + Convert.ToString(sheet.Range["D" + r].Value)).ToList();
            while (rows.Count > 0 && rows[rows.Count - 1] == ":") rows.RemoveAt(rows.Count - 1);
            return string.Join(" ", rows);
        }

        [Fact]
        public void OpeningShowsTheRiskProfileTabAndProtectsTheSheet()
        {
            AddinTestEnv.WithHost(new[] { RiskProfileBook() }, host =>
            {
                var ribbon = host.Run("ribbon");
                // The risk profile tab must be visible and the Assessment tab hidden for a VRA
                // book.
                Assert.Contains("Tab " + RiskProfileTab + " \"GRC Playbook\" visible=True", ribbon);
                Assert.Contains("\"Assessment\" visible=False", ribbon);
                Assert.True(Sheet(host).ProtectionMode);

                bool refreshed = false;
                // Opening a second profile while this handler is attached must invalidate the tab
                // so the ribbon refreshes.
                host.Module.RibbonTabs.First(t => t.Id == RiskProfileTab).Invalidated += (s, e) => refreshed = true;
                host.App.Workbooks.Open(RiskProfileBook());
                Assert.True(refreshed);
            });
        }

        [Fact]
        public void AProfileSavedProtectedIsProtectedAgainOnOpen()
        {
            var book = RiskProfileBook();
            // After the add-in's save, the file on disk must carry password protection, and a
            // fresh host reopening it must see the sheet protected again.
            AddinTestEnv.WithHost(new[] { book }, host => host.Run("save"));
            using (var saved = new XLWorkbook(book))
                Assert.True(saved.Worksheet("Inherent Risk Profile").Protection.IsPasswordProtected);
            AddinTestEnv.WithHost(new[] { book }, host => Assert.True(Sheet(host).ProtectionMode));
        }

        [Fact]
        public void DoubleClickOnARiskLevelTogglesItsTag()
        {
            AddinTestEnv.WithHost(new[] { RiskProfileBook() }, host =>
            {
                // The tag number is the column number, so H6 gives "#8", I6 gives "#9", and J
                // gives "#10". "cancelled" shows the double-click was cancelled, so Excel does not
                // start editing the cell. Double-clicking the same column again clears the tag.
                Assert.Equal("cancelled\n", host.Run("dblclick H6"));
                Assert.Equal("#8", Cell(host, "B6"));
                host.Run("dblclick I6");
                Assert.Equal("#9", Cell(host, "B6"));
                host.Run("dblclick I6");
                Assert.Equal("", Cell(host, "B6"));
            });
        }

        [Fact]
        public void DoubleClickRules()
        {
            AddinTestEnv.WithHost(new[] { RiskProfileBook() }, host =>
            {
                // An "#F" tag stays when the level changes.
                Sheet(host).Range["B7"].Value = "#F2#8";
                // Only the level part of the tag is replaced: "#F2#8" becomes "#F2#10" after a
                // double-click in column J.
                host.Run("dblclick J7");
                Assert.Equal("#F2#10", Cell(host, "B7"));
                // A category row and a cell outside the risk levels are Excel's own.
                Assert.Equal("", host.Run("dblclick H5"));
                Assert.Equal("", host.Run("dblclick D6"));
                Assert.Null(Sheet(host).Range["B5"].Value);
                // An N/A row keeps its tags, and Excel does not edit the cell.
                Assert.Equal("cancelled\n", host.Run("dblclick H10"));
                Assert.Null(Sheet(host).Range["B10"].Value);
            });
        }

        [Fact]
        public void EditingAnswersGreysRowsAndKeepsTheChildAnswers()
        {
            AddinTestEnv.WithHost(new[] { RiskProfileBook() }, host =>
            {
                host.Run("type F6 N/A");
                // The test expects the text in D to change to this font colour when the row's
                // answer is N/A, and back to 0 when it is Yes.
                Assert.Equal(12566463.0, Convert.ToDouble(Sheet(host).Range["D6"].Font.Color));
                host.Run("type F6 Yes");
                Assert.Equal(0.0, Convert.ToDouble(Sheet(host).Range["D6"].Font.Color));

                host.Run("dblclick H6");
                // B6 holds "#8" at this point. The category's N/A turns F6 to F8 into N/A and
                // saves each old answer as an "#F" tag in front of any level tag. Yes becomes #F2,
                // No becomes #F3 and ? becomes #F4. F10 belongs to category 2 and was already N/A.
                host.Run("type E5 N/A");
                Assert.Equal(new[] { "#F2#8", "#F3", "#F4" }, new[] { Cell(host, "B6"), Cell(host, "B7"), Cell(host, "B8") });
                Assert.Equal(new[] { "N/A", "N/A", "N/A", "N/A" }, new[] { "F6", "F7", "F8", "F10" }.Select(a => Cell(host, a)));
                Assert.Null(Sheet(host).Range["B10"].Value);
                // A second N/A keeps the saved answers.
                host.Run("type E5 N/A");
                Assert.Equal(new[] { "#F2#8", "#F3", "#F4" }, new[] { Cell(host, "B6"), Cell(host, "B7"), Cell(host, "B8") });

                // Any other answer, on the category or one of its rows, gives the answers back.
                host.Run("type E7 Yes");
                Assert.Equal(new[] { "Yes", "No", "?" }, new[] { "F6", "F7", "F8" }.Select(a => Cell(host, a)));
                Assert.Equal(new[] { "#8", "", "" }, new[] { Cell(host, "B6"), Cell(host, "B7"), Cell(host, "B8") });
            });
        }

        [Fact]
        public void EditingERestoresYesWithoutATag()
        {
            AddinTestEnv.WithHost(new[] { RiskProfileBook() }, host =>
            {
                // F10 starts as N/A with no saved tag, so giving its category an answer sets it to
                // Yes.
                host.Run("type E9 Yes");
                Assert.Equal("Yes", Cell(host, "F10"));
            });
        }

        [Fact]
        public void CategoryAndItemRowsAreAddedAboveAndBelow()
        {
            AddinTestEnv.WithHost(new[] { RiskProfileBook() }, host =>
            {
                host.Run("select D6");
                // From Item 1.1, Add Category inserts a new category and a spacer above the
                // current category at rows 5 and 6, and selects row 5. The new category copies the
                // name "Category 1".
                host.Run("click " + AddCategory);
                Assert.Equal("1:Category 1 : 1:Category 1 2:Item 1.1 2:Item 1.2 3:Detail 1.2.1 1:Category 2 2:Item 2.1", Rows(host));
                Assert.Equal(5, host.App.ActiveCell.Row);

                host.Run("select D8");
                // D8 is now Item 1.1. Add Category Below goes after the category's last row, the
                // detail row at 10, putting a spacer at 11 and the new category at 12.
                host.Run("click " + AddCategoryBelow);
                Assert.Equal("1:Category 1 : 1:Category 1 2:Item 1.1 2:Item 1.2 3:Detail 1.2.1 : 1:Category 1 1:Category 2 2:Item 2.1", Rows(host));
                Assert.Equal(12, host.App.ActiveCell.Row);
            });
        }

        [Fact]
        public void ItemRowsAreAddedAboveAndBelow()
        {
            AddinTestEnv.WithHost(new[] { RiskProfileBook() }, host =>
            {
                host.Run("select D7");
                // Add Item on Item 1.2 (row 7) inserts an empty item above it. Row 10 is then
                // Category 2, where Add Item Above puts the item directly under the category at
                // row 11. Add Item Below on Item 2.1 (row 12) adds row 13.
                host.Run("click " + AddItem);
                host.Run("select D10");
                host.Run("click " + AddItemAbove);
                host.Run("select D12");
                host.Run("click " + AddItemBelow);
                Assert.Equal("1:Category 1 2:Item 1.1 2: 2:Item 1.2 3:Detail 1.2.1 1:Category 2 2: 2:Item 2.1 2:", Rows(host));
                Assert.Null(Sheet(host).Range["F7"].Value);

                // Below a category, or an item, whose last row is a detail row: after that detail row.
                host.Run("select D5");
                // From Category 1 the new item goes after the detail row at 9, landing at row 10.
                // Item 1.2, now on row 8, also ends at that detail row, so its new item also lands
                // at row 10 and pushes the first one down.
                host.Run("click " + AddItemBelow);
                host.Run("select D8");
                host.Run("click " + AddItemBelow);
                Assert.Equal("1:Category 1 2:Item 1.1 2: 2:Item 1.2 3:Detail 1.2.1 2: 2: 1:Category 2 2: 2:Item 2.1 2:", Rows(host));
            });
        }

        [Fact]
        public void DeletingACategoryAsksFirst()
        {
            // Categories apart by a spacer row, as Add Category makes them.
            var book = RiskProfileBook();
            using (var wb = new XLWorkbook(book))
            {
                // Inserts an empty spacer row at 9, between the detail row and Category 2.
                wb.Worksheet(1).Row(9).InsertRowsAbove(1);
                wb.Save();
            }
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                host.Run("select D5");
                var text = AddinTestEnv.AnswerDialog(host, "Cancel", () => host.Run("click " + Delete));
                Assert.Contains("Are you sure you want to delete the category and all its contents?", text);
                Assert.Equal("1:Category 1 2:Item 1.1 2:Item 1.2 3:Detail 1.2.1 : 1:Category 2 2:Item 2.1", Rows(host));

                AddinTestEnv.AnswerDialog(host, "OK", () => host.Run("click " + Delete));
                // After OK, Category 2 sits at row 5, so the category's rows and the spacer after
                // it are all gone.
                Assert.Equal("1:Category 2 2:Item 2.1", Rows(host));

                // A row is deleted without a question.
                host.Run("select D6");
                // D6 is now Item 2.1, and deleting it asks nothing.
                host.Run("click " + Delete);
                Assert.Equal("1:Category 2", Rows(host));
            });
        }

        [Fact]
        public void DeletingACategoryThatTheNextFollowsDirectlyKeepsTheNext()
        {
            AddinTestEnv.WithHost(new[] { RiskProfileBook() }, host =>
            {
                host.Run("select D5");
                // With no spacer, only rows 5 to 8 go, and Category 2 directly after them stays.
                AddinTestEnv.AnswerDialog(host, "OK", () => host.Run("click " + Delete));
                Assert.Equal("1:Category 2 2:Item 2.1", Rows(host));
            });
        }

        [Fact]
        public void CategoryButtonsWorkOnlyOnTheRiskProfileSheet()
        {
            AddinTestEnv.WithHost(new[] { RiskProfileBook() }, host =>
            {
                // Takes the first line of the ribbon dump that mentions the id and checks that it
                // reports enabled=True.
                bool Enabled(string id) => host.Run("ribbon").Split('\n').First(l => l.Contains(id)).Contains("enabled=True");
                Assert.All(new[] { AddCategory, AddItem, Delete }, id => Assert.True(Enabled(id)));
                host.Run("sheet Notes");
                Assert.All(new[] { AddCategory, AddItem, Delete }, id => Assert.False(Enabled(id)));
            });
            // Without a workbook window the ribbon still refreshes.
            AddinTestEnv.WithHost(new string[0], host => Assert.Contains(AddCategory, host.Run("ribbon")));
        }

        [Fact]
        public void FileAndAboutButtonsOfTheRiskProfileTab()
        {
            AddinTestEnv.WithHost(new[] { RiskProfileBook() }, host =>
            {
                host.Run("type D6 Renamed");
                // The test expects this button to write the workbook to its own path, where
                // ClosedXML reads back the edited D6.
                host.Run("click adxRibbonButton_79e9ab7f6c6a48be8f49fc8e3d43b4aa");
                using (var saved = new XLWorkbook(host.App.ActiveWorkbook.FullName))
                    Assert.Equal("Renamed", saved.Worksheet("Inherent Risk Profile").Cell("D6").GetString());

                // The test expects this button to show a dialog with the assessment's purpose
                // text, closed here with OK.
                var about = AddinTestEnv.AnswerDialog(host, "OK", () => host.Run("click adxRibbonButton_3efa75b1cb0a49c6beffe69931a310e7"));
                Assert.Contains("The purpose of this Assessment", about);
            });
        }
    }
}
