using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static LorriNor.Tests.OpenTests;

namespace LorriNor.Tests
{
    // Objects and cases on a datasheet; sort, filter and overspill of the Nozzles list of P-101; the summary datasheet and the pack of its
    // standby pumps.
    public class ListTests
    {
        private static string[] Nozzles(params string[] more)
        {
            // Then is nested so the Nozzles page is active before the extra commands run.
            return Then(Then(OpenP101, "activate Nozzles"), more);
        }

        private static XElement Store(string file)
        {
            return XElement.Load(Path.Combine(TestHost.Workspace, file));
        }

        // the stored working revision of P-101
        private static XElement P101
        {
            get { return Store("documents/1001.xml").Elements("Revision").First(); }
        }

        // the objects of the stored Nozzles rows, in row order
        private static string Rows(string pageId = "5012")
        {
            // Rows are ordered by Index, not file order. A row without an object gives an empty
            // entry, for example "7101,7102,,7104".
            return string.Join(",", P101.Elements().Where(f => (string)f.Attribute("PageId") == pageId && (string)f.Attribute("FieldId") == "NozMark")
                .OrderBy(f => (int)f.Attribute("Index")).Select(f => (string)f.Attribute("ObjectId")));
        }

        // the summary datasheet, opened by its type; P-102 claimed and a pump P-105 that it does not list yet
        private static string Summary(params string[] more)
        {
            TestHost.NewWorkspace();
            XElement model = Store("model.xml");
            // P-102 is claimed, and P-105 is added unlisted, before the add-in runs. The model is
            // saved before RunAgain.
            model.Elements("Object").First(o => (string)o.Attribute("Name") == "P-102").SetAttributeValue("Claimed", "1");
            model.Add(XElement.Parse("<Object ObjectId='7006' Class='CentrifugalPump' Name='P-105' Claimed='0'><Value Attribute='Tag'>P-105</Value></Object>"));
            model.Save(Path.Combine(TestHost.Workspace, "model.xml"));
            return TestHost.RunAgain(Then(new[] { "click OpenWorkspace", "click OpenByType", "choose listBox1 \"Pump summary\"", "press button1" }, more));
        }

        // on or off for Sort, CLA, Filter, Pack and Overspill in a ribbon listing
        private static string ListCommands(string[] ribbon)
        {
            // Each id carries a trailing space so it matches only its own ribbon line. First
            // throws if a command is missing from the listing.
            return string.Join(" ", new[] { "Sort ", "CLA ", "Filter ", "Pack ", "Overspill " }.Select(id => ribbon.First(l => l.StartsWith(id)).Contains(" enabled") ? "on" : "off"));
        }

        [Fact]
        public void PackIsOfferedOnObjectPagesAndFilterOnListPages()
        {
            string output = TestHost.Run(Then(OpenP101, "ribbon", "activate Nozzles", "ribbon"));
            // The output is split at the first "> activate" into the Process ribbon and the
            // Nozzles ribbon.
            string[] process = output.Substring(0, output.IndexOf("> activate")).Split('\n'), nozzles = output.Substring(output.IndexOf("> activate")).Split('\n');
            // The order is Sort, CLA, Filter, Pack, Overspill.
            Assert.Equal("on off off on on", ListCommands(process));
            Assert.Equal("on on on off on", ListCommands(nozzles));
            Assert.Contains(nozzles, l => l.StartsWith("WrkSpaceWide") && l.Contains("disabled"));
            Assert.Contains(process, l => l.StartsWith("ObjectShow") && l.Contains(" enabled"));
        }

        [Fact]
        public void ShowingTwoObjectsAddsTheirRows()
        {
            string output = TestHost.Run(Nozzles("select Nozzles!A9", "click ObjectShow", "choose list P-102/N1", "press ok",
                "select Nozzles!A10", "click ObjectShow", "choose list P-102/N2", "press ok", "show Nozzles"));
            Assert.Contains("A9=N1  B9=150", output);
            Assert.Contains("A10=N2  B10=100", output);
            Assert.Contains("A13=End of nozzle schedule", output);
            // The two new rows push the end line from A11 to A13, leaving row 12 empty.
            Assert.DoesNotContain("A12=", output);
            // New objects are stored after the existing rows.
            Assert.Equal("7101,7102,7103,7104,7111,7112", Rows());
        }

        [Fact]
        public void ShowingAnObjectInAFieldWithoutOneListsTheCandidates()
        {
            // B3's object is hidden first, so the field has none and ObjectShow lists candidates.
            string output = TestHost.Run(Then(OpenP101, "select Process!B3", "click ObjectHide", "press Yes", "click ObjectShow", "dialog", "choose list P-102", "press ok", "show Process"));
            Assert.Contains("(SelectObjDlg)", output);
            Assert.Contains("B3=P-102", output);
        }

        [Fact]
        public void HidingAnObjectEmptiesItsRow()
        {
            string output = TestHost.Run(Nozzles("select Nozzles!B7", "click ObjectHide", "dialog", "press Yes", "show Nozzles"));
            Assert.Contains("message: Hide P-101/N3 on this page?", output);
            // Row 7 of N3 is emptied: E6 is followed directly by A8. The object itself stays in
            // the model.
            Assert.Contains("E6=No\nA8=N4", output.Replace("\r", ""));
            Assert.Equal("7101,7102,,7104", Rows());
            Assert.Contains(Store("model.xml").Elements("Object"), o => (string)o.Attribute("ObjectId") == "7103");
        }

        [Fact]
        public void DeletingAnObjectRemovesItFromTheWorkspace()
        {
            string output = TestHost.Run(Nozzles("select Nozzles!A6", "click ObjectDelete", "press Yes", "show Nozzles"));
            // Row 6 of N2 is emptied, and unlike hiding, the object leaves the model.
            Assert.Contains("E5=No\nA7=N3", output.Replace("\r", ""));
            Assert.DoesNotContain(Store("model.xml").Elements("Object"), o => (string)o.Attribute("ObjectId") == "7102");
        }

        [Fact]
        public void SettingTheDatasheetCaseShowsItsValues()
        {
            string output = TestHost.Run(Then(OpenP101, "click DSCase", "choose list \"P-101: Rated\"", "press ok", "show Process"));
            Assert.Contains("B5=135", output);
            Assert.Contains("B15=25.1", output);
            Assert.All(P101.Elements("Page"), p => Assert.Equal("2", (string)p.Attribute("CaseId")));
        }

        [Fact]
        public void SettingThePageCaseChangesThatPageOnly()
        {
            string output = TestHost.Run(Then(OpenP101, "click PGCase", "choose list \"P-101: Rated\"", "press ok", "show Process"));
            Assert.Contains("B6=42", output);
            // Only the first page takes case 2. The others keep case 1 in page order.
            Assert.Equal("2,1,1", string.Join(",", P101.Elements("Page").Select(p => (string)p.Attribute("CaseId"))));
        }

        [Fact]
        public void ShowingAFieldsCaseShowsThatCaseInTheFieldOnly()
        {
            string output = TestHost.Run(Then(OpenP101, "select Process!B5", "click FieldShow", "choose list \"P-101: Rated\"", "press ok", "show Process"));
            Assert.Contains("B5=135", output);
            // B6 keeps the page case value while B5 shows the field's own case.
            Assert.Contains("B6=45", output);
            Assert.Equal("2", (string)P101.Elements().First(f => (string)f.Attribute("FieldId") == "Flow").Attribute("CaseId"));
        }

        [Fact]
        public void HidingAFieldsCaseShowsThePageCaseAgain()
        {
            string output = TestHost.Run(Then(OpenP101, "select Process!B5", "click FieldShow", "choose list \"P-101: Rated\"", "press ok",
                "click FieldHide", "show Process", "click FieldHide", "dialog", "press OK"));
            Assert.Contains("B5=120", output);
            Assert.Contains("message: The field Flow shows no case of its own.", output);
            Assert.Null(P101.Elements().First(f => (string)f.Attribute("FieldId") == "Flow").Attribute("CaseId"));
        }

        [Fact]
        public void CopyingAFieldsCaseWritesItsValueIntoThatCase()
        {
            TestHost.Run(Then(OpenP101, "type Process!B5 150", "select Process!B5", "click FieldCopy", "choose list \"P-101: Rated\"", "press ok"));
            XElement pump = Store("model.xml").Elements("Object").First(o => (string)o.Attribute("ObjectId") == "7001");
            // The value is written into case 2's RatedFlow of the object, not into the field.
            Assert.Equal("150", pump.Elements("Value").First(v => (string)v.Attribute("Attribute") == "RatedFlow" && (string)v.Attribute("CaseId") == "2").Value);
        }

        [Fact]
        public void SortingWithTheSortDialog()
        {
            string output = TestHost.Run(Nozzles("select Nozzles!B5", "click Sort", "choose listBox1 \"Nozzle size descending\"", "press button1", "show Nozzles"));
            Assert.Contains("A7=N4  B7=50", output);
            Assert.Contains("A8=N3  B8=25", output);
            // Descending size moves N3 (25) below N4 (50), and the stored row order follows.
            Assert.Equal("7101,7102,7104,7103", Rows());
        }

        [Fact]
        public void SortingTheListByNameBothWays()
        {
            string output = TestHost.Run(Nozzles("select Nozzles!A5", "click CLD", "show Nozzles", "click CLA", "show Nozzles"));
            string[] shown = output.Replace("\r", "").Split('\n').Where(l => l.StartsWith("A5=")).ToArray();
            // Only the first five characters are compared. CLD puts N4 on top and CLA then N1.
            Assert.Equal(new[] { "A5=N4", "A5=N1" }, shown.Select(l => l.Substring(0, 5)));
            // Sorting by name leaves the stored row order unchanged, unlike the Sort dialog.
            Assert.Equal("7101,7102,7103,7104", Rows());
        }

        [Fact]
        public void SelectAllAfterAFilterRemovedRowsSelectsTheFieldsLeft()
        {
            string output = TestHost.Run(Nozzles("select Nozzles!B5", "click Filter", "choose listBox1 \"Nozzles of 100 mm and more\"",
                "press button1", "click SelectAll", "show Nozzles"));
            Assert.DoesNotContain("error", output);
            Assert.Contains("A9=End of nozzle schedule", output);
        }

        [Fact]
        public void AFilterAttachedPermanentlyStaysAfterClosing()
        {
            string output = TestHost.Run(Nozzles("select Nozzles!B5", "click Filter", "choose listBox1 \"Nozzles of 100 mm and more\"", "set checkBox1 true",
                "press button1", "show Nozzles", "close (P-101"));
            Assert.Contains("A6=N2  B6=100", output);
            Assert.Contains("A9=End of nozzle schedule", output);
            Assert.Equal("7101,7102", Rows());
            XElement page = P101.Elements("Page").First(p => (string)p.Attribute("PageId") == "5012");
            // The filter name and its permanent flag are stored on the Nozzles page.
            Assert.Equal(new[] { "Large", "1" }, new[] { "Filter", "FilterPermanent" }.Select(a => (string)page.Attribute(a)));
        }

        [Fact]
        public void PackingClosesUpTheEmptyObjectRows()
        {
            string output = Summary("activate Standby", "select Standby!B6", "click Pack", "dialog", "press OK", "show Standby");
            Assert.Contains("message: 1 empty row(s) closed up.", output);
            // The row numbered 2 now holds P-103, and the row numbered 3 is left empty.
            Assert.Contains("A5=2  B5=P-103  C5=Condensate\nA6=3\n", output.Replace("\r", ""));
            // SbTag2 now refers to the object moved up by Pack.
            Assert.Equal("7003", (string)Store("documents/1005.xml").Descendants().First(f => (string)f.Attribute("FieldId") == "SbTag2").Attribute("ObjectId"));
        }

        [Fact]
        public void OverspillMovesTheRowsThatDoNotFitToANewPage()
        {
            // The new page is inserted right after Nozzles, and N4, which no longer fits, opens
            // it.
            string output = TestHost.Run(Nozzles("click Overspill", "workbooks", "activate \"Nozzles (2)\"", "show \"Nozzles (2)\""));
            Assert.Contains("Process, Nozzles, Nozzles (2), Arrangement", output);
            Assert.Contains("A5=N4  B5=50", output);
            // The first Nozzles page keeps only the rows that fit.
            Assert.Equal("7101,7102,7103", Rows());
        }

        [Fact]
        public void MakingTheSummaryWorkspaceWideListsEveryPump()
        {
            string output = Summary("ribbon", "click WrkSpaceWide", "show Summary");
            Assert.Contains("WrkSpaceWide     enabled", output);
            // P-105 is listed only after the summary is made workspace-wide.
            Assert.Contains("A12=P-105", output);
            Assert.Contains(Store("documents/1005.xml").Descendants(), f => (string)f.Attribute("FieldId") == "STag" && (string)f.Attribute("ObjectId") == "7006");
        }

        [Fact]
        public void ShowingAndHidingTheClaimedObjects()
        {
            string output = Summary("click ShowClaimed", "press OK", "click ShowClaimed", "dialog", "press OK", "show Summary");
            Assert.Contains("message: Claimed objects are hidden on 1 list page(s).", output);
            // P-101 is followed directly by P-103, so the claimed P-102 is hidden.
            Assert.Contains("A7=P-101  B7=Cooling water  C7=120  D7=22.5  E7=Yes\nA8=P-103", output.Replace("\r", ""));
            // Hiding claimed objects is stored on the document as ShowClaimed = 0.
            Assert.Equal("0", (string)Store("documents/1005.xml").Attribute("ShowClaimed"));
        }
    }
}
