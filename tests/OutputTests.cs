using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorriNor.Host;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using static LorriNor.Tests.OpenTests;

namespace LorriNor.Tests
{
    /// <summary>Report, print, export, options, dimension set and units, as a user runs them in the host.</summary>
    public class OutputTests
    {
        /// <summary>
        /// Quoted because the field name holds spaces, so "set" takes it as one argument.
        /// </summary>
        private const string ExportName = "\"(P-101 Cooling water pump(DatasheetID=1001)).xlsm\"";

        private static string NewFile(string name)
        {
            // Each call gets its own random 8-character folder so files from different tests never
            // collide, and deleting that folder also removes the file.
            string path = Path.Combine(Path.GetTempPath(), "lorrinor-out-" + Guid.NewGuid().ToString("N").Substring(0, 8), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>Runs the commands like TestHost.Run, after watch has seen the loaded host.</summary>
        private static string RunWatched(Action<HostSession> watch, params string[] commands)
        {
            TestHost.NewWorkspace();
            StringWriter output = new StringWriter();
            HostSession session = new HostSession(output);
            session.Load();
            // The watch runs after Load and before the first command is queued, so handlers it
            // adds see every event the commands raise.
            watch(session);
            foreach (string command in commands)
            {
                session.Enqueue(command);
            }
            session.EndInput();
            session.Run();
            return output.ToString().Replace("\r", "");
        }

        [Fact]
        public void TheReportListsTheFieldsAddedAndNotRemoved()
        {
            string file = NewFile("report.txt");
            string output = TestHost.Run(Then(OpenP101, "select Process!B5", "click FieldAdd", "select Process!B7", "click FieldAdd",
                "select Process!B14", "click FieldAdd", "select Process!B7", "click FieldRemove",
                "click GenReport", "set AdHocReport " + file, "press Save", "dialog"));
            Assert.Contains("> dialog\nno dialog is open", output.Replace("\r", ""));
            // Cells are split on tabs, empty cells are dropped and the rest are joined with "|";
            // for example "Name\t\tRatedFlow" becomes "Name|RatedFlow".
            string[] lines = File.ReadAllLines(file).Select(l => string.Join("|", l.Split('\t').Where(c => c.Length > 0))).ToArray();
            // B7 was added and then removed, so only the fields of B5 and B14 remain.
            Assert.Equal(new[] { "Name|RatedFlow|DutyHours", "UOM|m3/h", "P-101|120|24" }, lines);
            Directory.Delete(Path.GetDirectoryName(file), true);
        }

        [Fact]
        public void PrintingSendsThePagesChosenWithTheMarginsToExcelsPrintDialog()
        {
            string output = TestHost.Run(Then(OpenP101, "click Print", "dialog", "set topMargin 1", "set leftMargin 0.5",
                "set startPage 2", "set endPage 3", "press ok", "printed", "workbooks"));
            Assert.Contains("endPage: \"3\"", output);
            // Start page 2 and end page 3 select Sheet2 and Sheet3 of the printable workbook.
            Assert.Contains("sheets [Sheet2, Sheet3]; arg12=3; page setup", output);
            // Margins are in points at 72 per inch: left 0.5 gives 36 and top 1 gives 72, while
            // 50.4 and 54 are 0.7 and 0.75 inch.
            Assert.Contains("margins 36/72/50.4/54; printed", output);
            // the printable workbook is closed after printing
            Assert.DoesNotContain("Book2", output.Substring(output.IndexOf("> workbooks")));
        }

        [Fact]
        public void TheCopyForPrintIsAWorkbookOfThePrintablePages()
        {
            string output = TestHost.Run(Then(OpenP101, "select Process!A1", "menu \"Worksheet Menu Bar\" \"Datasheet Editor/Create Copy for Print\"", "workbooks", "show Sheet2", "show Sheet3"));
            Assert.Contains("* Book2: Sheet2, Sheet3, Sheet4", output);
            Assert.Contains("B5=120  C5=m3/h", output);
            Assert.Contains("A8=N4  B8=50", output);
        }

        [Fact]
        public void TheExportIsAnUnprotectedDisconnectedWorkbookOfAllPages()
        {
            string file = NewFile("p101.xlsm");
            string output = TestHost.Run(Then(OpenP101, "click Export", "set " + ExportName + " " + file, "press Save", "dialog", "workbooks"));
            Assert.Contains("no dialog is open", output);
            Assert.Contains("* (P-101 Cooling water pump(DatasheetID=1001)).xlsm: Process, Nozzles, Arrangement", output);
            Excel.Workbook exported = new Excel.ApplicationClass().Workbooks.Open(file);
            Assert.Equal("0", (string)exported.CustomDocumentProperties["Connected"].Value);
            Excel.Worksheet nozzles = (Excel.Worksheet)exported.Worksheets["Nozzles"];
            Assert.Equal("N4", (string)nozzles.Range["A8", Type.Missing].Value2);
            // None of the exported sheets may keep its contents protected.
            Assert.DoesNotContain(exported.Worksheets.Cast<Excel.Worksheet>(), sheet => sheet.ProtectContents);
            Directory.Delete(Path.GetDirectoryName(file), true);
        }

        [Fact]
        public void AnOptionChangedRestylesTheOpenDatasheet()
        {
            // the font colour of the modified field B5 each time the user selects a cell
            List<object> colours = new List<object>();
            string output = RunWatched(session => ((Excel.AppEvents_Event)session.App).SheetSelectionChange +=
                    delegate (object sheet, Excel.Range target) { colours.Add(((Excel.Worksheet)sheet).Range["B5", Type.Missing].Font.Color); },
                Then(OpenP101, "select Process!B3", "click DSOptions", "set modifiedColour 0 128 0", "press ok", "select Process!B3",
                    "click DSOptions", "set modifiedColour 255 0 0", "press ok", "select Process!B3"));
            Assert.DoesNotContain("error", output);
            // Excel colours are R + G*256 + B*65536, so green 128 is 32768 and red 255 is 255; the
            // first entry is the colour before any option was changed.
            Assert.Equal(new object[] { 255.0, 32768.0, 255.0 }, colours.Select(c => (object)Convert.ToDouble(c)).ToArray());
        }

        [Fact]
        public void ADimensionSetShowsTheValuesInItsUnits()
        {
            string output = TestHost.Run(Then(OpenP101, "click SetDimensionSet", "choose list US", "press ok", "show Process", "ribbon"));
            // 120 m3/h is about 528.3 US gpm, and 45 m is 45/0.3048 = 147.64 ft.
            Assert.Contains("B5=528.3  C5=gpm", output);
            Assert.Contains("B6=147.64  C6=ft", output);
            Assert.Equal("US", output.Split('\n').First(l => l.StartsWith("DimensionSet")).Trim().Split(' ').Last());
        }

        [Fact]
        public void AUnitChosenForADimensionConvertsItsValues()
        {
            string output = TestHost.Run(Then(OpenP101, "click SetUnit", "dialog", "choose list Length", "press ok", "choose list mm", "press ok", "show Process"));
            Assert.Contains("list: [VolumeFlowRate* | Length | Power]", output);
            // 45 m in millimetres; B5 is a flow, not a length, so it keeps its value.
            Assert.Contains("B6=45000  C6=mm", output);
            Assert.Contains("B5=120  C5=m3/h", output);
        }
    }
}
