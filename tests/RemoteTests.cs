using System;
using System.IO;
using System.Linq;
using LorriNor.Host;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.Tests
{
    // Other ways to open datasheets, and the COM calls of other programs.
    public class RemoteTests
    {
        // a fresh workspace, and its moniker as another program passes it
        private static string NewMoniker()
        {
            TestHost.NewWorkspace();
            // The moniker is "lorrinor:" followed by the workspace folder, and getWorkspaceMoniker
            // must return it unchanged.
            return "lorrinor:" + TestHost.Workspace;
        }

        private static string After(string output, string command)
        {
            // LastIndexOf takes the last run of a repeated command, and the result runs to the end
            // of the output.
            return output.Substring(output.LastIndexOf("> " + command));
        }

        [Fact]
        public void OpenByTypeOpensTheWorkspacesDatasheetOfTheTypeOrCreatesIt()
        {
            string output = TestHost.Run("click OpenWorkspace", "click OpenByType", "dialog", "choose listBox1 \"Pump summary\"", "press OK",
                "click OpenByType", "choose listBox1 Centrifugal", "press OK", "workbooks");
            Assert.Contains("listBox1: [Centrifugal pump datasheet | Pump summary]", output);
            Assert.Contains("(Unit 100 pump summary(DatasheetID=1005)).xlsm: Summary", output);
            Assert.Contains("(PUMP-7 Centrifugal pump datasheet(DatasheetID=1007)).xlsm: Process, Nozzles, Arrangement", output);
            // The datasheet created for the "Centrifugal" choice is stored with the PUMP template.
            Assert.Contains("TemplateId=\"PUMP\"", File.ReadAllText(Path.Combine(TestHost.Workspace, "documents", "1007.xml")));
        }

        [Fact]
        public void StoredRevisionsOpenReadOnlyInTheirStatus()
        {
            string output = TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "click OpenSubmitted", "choose list P-102", "press ok", "ribbon",
                "click OpenChecked", "choose list P-103", "press ok", "click OpenChecked", "choose list P-101", "press ok", "dialog", "press OK",
                "click OpenIssued", "choose list P-101", "press ok", "ribbon", "show Process", "workbooks"));
            // This slice covers only the ribbon printed while the submitted P-102 was active,
            // before the first OpenChecked.
            string submitted = output.Substring(output.IndexOf("> ribbon"), output.IndexOf("> click OpenChecked") - output.IndexOf("> ribbon"));
            Assert.Contains("Submit           disabled", submitted);
            Assert.Contains("Check            enabled", submitted);
            Assert.Contains("Rename           disabled", submitted);
            // P-101 has no checked revision, so a message appears; the "press OK" after "dialog"
            // dismisses it.
            Assert.Contains("message: The datasheet P-101 has no checked revision.", output);
            Assert.Contains("Withdraw         disabled", After(output, "ribbon"));
            Assert.Contains("A2=Revision  B2=A", After(output, "show Process"));
            string books = After(output, "workbooks");
            Assert.Contains("(P-102 Boiler feed pump Submitted(DatasheetID=1002))", books);
            Assert.Contains("(P-103 Condensate pump Checked(DatasheetID=1003))", books);
            // The working P-101 stays open but is not active (two spaces in place of "*"), while
            // its issued copy is active with "Issued" in its name.
            Assert.Contains("  (P-101 Cooling water pump(DatasheetID=1001)).xlsm", books);
            Assert.Contains("* (P-101 Cooling water pump Issued(DatasheetID=1001)).xlsm", books);
        }

        [Fact]
        public void OpenWorksheetConnectsByMonikerAndOpensOrPrints()
        {
            string m = NewMoniker();
            // RunAgain keeps the workspace NewMoniker just prepared; Run would prepare another
            // one, and the moniker would name a different folder.
            string output = TestHost.RunAgain("call OpenWorksheet 1001 " + m + " 1 0", "workbooks", "call getWorkspaceMoniker",
                "call OpenWorksheet 1004 " + m + " 4 " + Connect.FUNC_PRINT_ALL, "press ok", "printed", "workbooks");
            Assert.Contains("* (P-101 Cooling water pump(DatasheetID=1001)).xlsm: Process, Nozzles, Arrangement", output);
            Assert.Contains("returned: " + m, output);
            Assert.Contains("print Book", After(output, "printed"));
            // The workbook printed for 1004 is not left open.
            Assert.DoesNotContain("DatasheetID=1004", After(output, "workbooks"));
        }

        [Fact]
        public void LoadWorksheetAndOpenDatasheetsOpenEveryDatasheetNamed()
        {
            string m = NewMoniker();
            string output = TestHost.RunAgain("call OpenDatasheets 1002,1006 " + m + " 0", "call LoadWorksheet 1004 4", "workbooks");
            Assert.Contains("(P-102 Boiler feed pump Submitted(DatasheetID=1002)).xlsm", output);
            Assert.Contains("(P-201 Reciprocating boiler feed pump(DatasheetID=1006)).xlsm", output);
            Assert.Contains("* (P-104 Crude oil pump Issued(DatasheetID=1004)).xlsm", output);
        }

        [Fact]
        public void OpenWorksheetByWorkspaceTypeOpensTheDatasheetOfTheType()
        {
            string output = TestHost.RunAgain("call OpenWorksheetByWorkspaceType LIST " + NewMoniker(), "workbooks");
            Assert.Contains("* (Unit 100 pump summary(DatasheetID=1005)).xlsm: Summary", output);
        }

        [Fact]
        public void CompareDatasheetsMarksTheValuesThatDiffer()
        {
            string m = NewMoniker();
            // A session is driven directly so the test can reach App and read cell fonts after the
            // call.
            HostSession session = new HostSession(new StringWriter());
            session.Load();
            try
            {
                // The number after each datasheet id is a revision status; as the tests below
                // show, 3 asks for the checked revision and 4 for the issued one.
                session.Execute("call CompareDatasheets " + m + " 1001 1 1006 1");
                Excel.Worksheet sheet = (Excel.Worksheet)session.App.ActiveWorkbook.Worksheets["Process"];
                Assert.Equal("P-101", sheet.Range["B3"].Value2);
                Assert.Equal(true, (bool)sheet.Range["B3"].Font.Italic);   // P-201 has another tag
                Assert.Equal(true, (bool)sheet.Range["B6"].Font.Italic);   // and another head
                Assert.Equal(false, (bool)sheet.Range["B12"].Font.Italic); // the same (no) fuel
            }
            finally
            {
                // Unloaded in finally so the session ends even when an assertion fails.
                session.Unload();
            }
        }

        [Fact]
        public void CompareDatasheetsRefusesARevisionTheComparedDatasheetDoesNotHave()
        {
            string output = TestHost.RunAgain("call CompareDatasheets " + NewMoniker() + " 1001 1 1003 4", "dialog", "press OK", "dialog");
            Assert.Contains("message: The datasheet P-103 has no issued revision.", output);
            Assert.Contains("no dialog is open", After(output, "dialog"));
        }

        [Fact]
        public void SaveDataheetAndSaveDataheetsWriteDisconnectedWorkbooks()
        {
            string m = NewMoniker();
            string folder = Path.Combine(TestHost.Workspace, "saved");
            Directory.CreateDirectory(folder);
            string output = TestHost.RunAgain("call SaveDataheet 1003 " + m + " 3 " + folder, "call SaveDataheets 1001,1006 " + m + " 1 " + folder, "workbooks");
            // Sorted so the comparison does not depend on the order in which the directory lists
            // its files.
            string[] files = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Contains("returned: " + Path.Combine(folder, "(P-103 Condensate pump(DatasheetID=1003)).xlsm"), output);
            Assert.Equal(new[] { "(P-101 Cooling water pump(DatasheetID=1001)).xlsm", "(P-103 Condensate pump(DatasheetID=1003)).xlsm",
                "(P-201 Reciprocating boiler feed pump(DatasheetID=1006)).xlsm" }, files);
            // Saved workbooks are closed afterwards, so no datasheet is left open.
            Assert.DoesNotContain("DatasheetID", After(output, "workbooks"));
        }

        [Fact]
        public void PrintDatasheetsPrintsThemTogether()
        {
            string output = TestHost.RunAgain("call PrintDatasheets 1001,1006 " + NewMoniker() + " 1", "dialog", "press ok", "printed", "workbooks");
            // 1001 has three pages, so 1006 adds two, giving five pages in one print job.
            Assert.Contains("totalPages: of 5", output);
            Assert.Contains("sheets [Sheet2, Sheet3, Sheet4, Sheet5, Sheet6]", After(output, "printed"));
            Assert.DoesNotContain("DatasheetID", After(output, "workbooks"));
        }

        [Fact]
        public void ADatasheetOrRevisionTheWorkspaceDoesNotHoldIsReportedOnce()
        {
            string output = TestHost.RunAgain("call OpenWorksheet 9999 " + NewMoniker() + " 1 0", "dialog", "press OK",
                "call LoadWorksheet 1004 3", "dialog", "press OK", "dialog", "workbooks");
            Assert.Contains("message: There is no datasheet 9999.", output);
            Assert.Contains("message: The datasheet P-104 has no checked revision.", output);
            // Each error is reported once: the specific message must not be followed by a general
            // failure message.
            Assert.DoesNotContain("Failed to open the datasheet", output);
            Assert.DoesNotContain("DatasheetID", After(output, "workbooks"));
        }
    }
}
