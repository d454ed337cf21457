using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static LorriNor.Tests.OpenTests;

namespace LorriNor.Tests
{
    public class WorkflowTests
    {
        // the working revision (Status < 4) of a stored datasheet, or the latest one
        private static XElement Revision(int id)
        {
            // Revision statuses used here are 1 current, 2 submitted, 3 checked and 4 issued.
            XElement doc = XElement.Load(Path.Combine(TestHost.Workspace, "documents", id + ".xml"));
            // Takes the first revision not yet issued, or the last one when all are issued; the
            // int cast throws if a revision has no Status attribute.
            return doc.Elements("Revision").FirstOrDefault(r => (int)r.Attribute("Status") < 4) ?? doc.Elements("Revision").Last();
        }

        private static string Pages(int id)
        {
            return string.Join(", ", Revision(id).Elements("Page").Select(p => (string)p.Attribute("Name")));
        }

        private static string[] Open(string tag, params string[] more)
        {
            // Opens the workspace and then the datasheet with the given tag; Then appends the
            // further commands after these.
            return Then(new[] { "click OpenWorkspace", "click OpenByObject", "choose list " + tag, "press ok", "press ok" }, more);
        }

        [Fact]
        public void SubmittingShowsTheDatasheetSubmittedAndReadOnly()
        {
            string output = TestHost.Run(Then(OpenP101, "click Submit", "dialog", "press yes", "press ok", "ribbon"));
            Assert.Contains("message: Submit the current datasheet P-101", output);
            Assert.Contains("Submit           disabled", output);
            Assert.Contains("Check            enabled", output);
            Assert.Contains("Rename           disabled", output);
            Assert.Equal("2", (string)Revision(1001).Attribute("Status"));
        }

        [Fact]
        public void CheckingASubmittedDatasheetMakesItChecked()
        {
            string output = TestHost.Run(Open("P-102", "click Check", "dialog", "press ok", "ribbon"));
            Assert.Contains("is checked now", output);
            Assert.Contains("Issue            enabled", output);
            Assert.Equal("3", (string)Revision(1002).Attribute("Status"));
        }

        [Fact]
        public void IssuingRecordsTheRevisionAndShowsIt()
        {
            string output = TestHost.Run(Open("P-103", "click Issue", "set revision B", "set reason For construction", "press ok", "press ok", "show Process", "ribbon"));
            Assert.Contains("B2=B", output);
            Assert.Contains("Withdraw         disabled", output);
            XElement rev = Revision(1003);
            Assert.Equal(new[] { "4", "B", "For construction" }, new[] { "Status", "Revision", "Reason" }.Select(a => (string)rev.Attribute(a)));
        }

        [Fact]
        public void IssuingInAFrameworkProjectClosesTheDatasheetAndRevisesIt()
        {
            TestHost.NewWorkspace();
            string workspace = Path.Combine(TestHost.Workspace, "workspace.xml");
            // The file is edited before RunAgain so the host loads the changed project; if the
            // text does not match, Replace leaves the file unchanged and the assertions below
            // fail.
            File.WriteAllText(workspace, File.ReadAllText(workspace).Replace("ProjectStatus=\"1\" Revise=\"0\"", "ProjectStatus=\"4\" Revise=\"1\""));
            string output = TestHost.RunAgain(Open("P-103", "click Issue", "workbooks"));
            Assert.DoesNotContain("DatasheetID=1003", output.Substring(output.IndexOf("> workbooks")));
            Assert.Contains("<Request Kind=\"Revise\" Oids=\"1003\"", File.ReadAllText(workspace));
            // The status stays 3 because issuing in this project sends a Revise request and does
            // not mark the revision issued.
            Assert.Equal("3", (string)Revision(1003).Attribute("Status"));
        }

        [Fact]
        public void WithdrawingASubmittedDatasheetMakesItCurrentAgain()
        {
            string output = TestHost.Run(Open("P-102", "click Withdraw", "press yes", "press ok", "ribbon"));
            Assert.Contains("Submit           enabled", output);
            Assert.Contains("Rename           enabled", output);
            Assert.Equal("1", (string)Revision(1002).Attribute("Status"));
        }

        [Fact]
        public void RenamingTheDatasheetRenamesItsWorkbook()
        {
            string output = TestHost.Run(Then(OpenP101, "click Rename", "set name P-101X", "press ok", "workbooks"));
            Assert.Contains("* (P-101X Cooling water pump(DatasheetID=1001)).xlsm: Process, Nozzles, Arrangement", output);
            Assert.Contains("Name=\"P-101X\"", File.ReadAllText(Path.Combine(TestHost.Workspace, "documents", "1001.xml")));
        }

        [Fact]
        public void InsertingAPageAfterTheCurrentOneBuildsItFromItsTemplatePage()
        {
            string output = TestHost.Run(Then(OpenP101, "click PageInsert", "choose list Arrangement", "press ok", "workbooks"));
            // The copy goes after the current page, Process, and gets " (2)" because Arrangement
            // already exists.
            Assert.Contains(".xlsm: Process, Arrangement (2), Nozzles, Arrangement", output);
            Assert.Equal("Process, Arrangement (2), Nozzles, Arrangement", Pages(1001));
        }

        [Fact]
        public void DeletingAPageRemovesItsSheet()
        {
            string output = TestHost.Run(Then(OpenP101, "activate Nozzles", "click PageDelete", "dialog", "press yes", "workbooks"));
            Assert.Contains("message: Are you sure you want to delete Nozzles?", output);
            Assert.Contains(".xlsm: Process, Arrangement\n", output.Replace("\r", ""));
            Assert.Equal("Process, Arrangement", Pages(1001));
        }

        [Fact]
        public void RenamingAPageRenamesItsSheet()
        {
            string output = TestHost.Run(Then(OpenP101, "activate Nozzles", "click PageRename", "set name Pipe ends %d", "press ok", "workbooks"));
            // "%d" becomes the page's position: Nozzles is page 2.
            Assert.Contains(".xlsm: Process, Pipe ends 2, Arrangement", output);
            Assert.Equal("Process, Pipe ends 2, Arrangement", Pages(1001));
        }

        [Fact]
        public void RenamingAPageSendsTheNameItChecked()
        {
            string output = TestHost.Run(Then(OpenP101, "activate Nozzles", "click PageRename", "set name Pipe 50% ends %d", "press ok", "workbooks"));
            // A "%" not followed by "d" is dropped, so "50% ends" becomes "50 ends", while "%d"
            // still becomes 2.
            Assert.Contains(".xlsm: Process, Pipe 50 ends 2, Arrangement", output);
            Assert.Equal("Process, Pipe 50 ends 2, Arrangement", Pages(1001));
        }

        [Fact]
        public void RenamingAPageToANameTakenIsRefused()
        {
            // The current page is Process, and "nozzles" is refused against "Nozzles", so names
            // are compared without regard to case.
            string output = TestHost.Run(Then(OpenP101, "click PageRename", "set name nozzles", "press ok", "dialog", "press ok", "workbooks"));
            Assert.Contains("message: This name conflicts with the exist Worksheet!", output);
            Assert.Contains(".xlsm: Process, Nozzles, Arrangement", output);
            Assert.Equal("Process, Nozzles, Arrangement", Pages(1001));
        }

        [Fact]
        public void MovingAPageMovesItsSheetAndRenumbersIt()
        {
            // Choosing Arrangement moves the current page, Process, after it, which is the end.
            string output = TestHost.Run(Then(OpenP101, "click PageMove", "choose list Arrangement", "press ok", "workbooks", "show Process"));
            Assert.Contains(".xlsm: Nozzles, Arrangement, Process", output);
            // The page footer cells now read 3 of 3 for Process.
            Assert.Contains("G1=3  H1=of  I1=3", output);
            Assert.Equal("Nozzles, Arrangement, Process", Pages(1001));
        }
    }
}
