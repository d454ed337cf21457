using System.IO;
using System.Linq;
using Xunit;

namespace LorriNor.Tests
{
    public class FieldEditTests
    {
        // the stored field node of document 1001, as the workspace keeps it
        private static string Stored(string field)
        {
            // The file is read again on each call, so only what reached the workspace counts. The
            // first line holding both ids is taken, which relies on each field node sitting on one
            // line.
            return File.ReadAllLines(Path.Combine(TestHost.Workspace, "documents", "1001.xml"))
                .First(l => l.Contains("Id=\"" + field + "\"") && l.Contains("PageId=\"5011\""));
        }

        private static string Edit(params string[] commands)
        {
            // "show Process" comes last, so the output always ends with the cells of the Process
            // page.
            return TestHost.Run(OpenTests.Then(OpenTests.OpenP101, commands.Concat(new[] { "show Process" }).ToArray()));
        }

        [Fact]
        public void AStringFieldIsStored()
        {
            Assert.Contains("B3=P-101A", Edit("type B3 P-101A"));
            Assert.Contains("Value=\"P-101A\" State=\"256\"", Stored("Tag"));
        }

        [Fact]
        public void AnEnumerationFieldAndAUnitTakeOnlyTheServersOptions()
        {
            // Excel refuses what the cell's list (the server's options) does not hold, and the cell stays as it was
            string output = Edit("type B4 Boiler feed", "type B4 Fire water", "type C5 furlong/h");
            Assert.Contains("error: COMException: Entered value is not part of option list.", output);
            Assert.Contains("error: COMException: Entered unit of measure does not agree with defined quantity type.", output);
            // "Fire water" was refused, so B4 keeps the value typed before it.
            Assert.Contains("B4=Boiler feed", output);
            // The refused furlong/h leaves both the value and the unit cell as they were.
            Assert.Contains("B5=120  C5=m3/h", output);
            Assert.Contains("Value=\"Boiler feed\"", Stored("Service"));
        }

        [Fact]
        public void ARealFieldIsStoredAndTextIsRefused()
        {
            // "abc" raises a message box. "dialog" and "press OK" close it, and 130 must remain.
            string output = Edit("type B5 130", "type B5 abc", "dialog", "press OK");
            Assert.Contains("message: Invalid descriptive text!", output);
            Assert.Contains("B5=130  C5=m3/h", output);
            Assert.Contains("Value=\"130\"", Stored("Flow"));
        }

        [Fact]
        public void ALockedFieldIsRefusedOnceAndKeepsItsValue()
        {
            string output = Edit("select Process!B6", "click FieldProperties", "set lock on", "press ok", "type B6 77", "dialog", "press OK");
            // The locked message must come exactly once for a single edit.
            Assert.Single(output.Split('\n'), l => l.Contains("The field Head is locked or read-only."));
            Assert.Contains("B6=45", output);
        }

        [Fact]
        public void UpdatesFromTheServerLeaveTheUserOnTheirWorkbookAndSheet()
        {
            string output = Edit("activate Nozzles", "activate Process", "call LoadWorksheet 1005 1", "workbook (P-101",
                "type B3 P-101Z", "type B5 100", "call UpdateCheckBox 1001 FieldWitness 0");
            // Only the final listing counts. After loading another worksheet and switching
            // workbooks, the add-in must come back to document 1001's Process sheet.
            output = output.Substring(output.LastIndexOf("> show"));
            Assert.Contains("(DatasheetID=1001)).xlsm]Process:", output);
            Assert.Contains("B3=P-101Z", output);
            Assert.Contains("B5=100", output);
            Assert.Contains("B10=[ ]", output);
        }

        [Fact]
        public void AnIntegerFieldRefusesAFraction()
        {
            string output = Edit("type B7 3", "type B7 2.5", "dialog", "press OK");
            Assert.Contains("B7=3", output);
            Assert.Contains("Value=\"3\"", Stored("Stages"));
        }

        [Fact]
        public void ABoolAndADateFieldAreStored()
        {
            Edit("type B8 No", "type B9 2026-04-01");
            Assert.Contains("Value=\"0\"", Stored("Spare"));
            // A date is stored as its Excel serial day number. 2026-01-01 is 46023, and January to
            // March add 31 + 28 + 31 = 90 days, giving 46113. "No" is stored as 0.
            Assert.Contains("Value=\"46113\"", Stored("DesignDate"));
        }

        [Fact]
        public void AClearedDateIsStoredEmpty()
        {
            // The line ends straight after the label, so B9 is no longer listed. "\r" is removed
            // so the check holds with either line ending.
            Assert.Contains("A9=Design date\n", Edit("type B9").Replace("\r", ""));
            Assert.Contains("Value=\"\"", Stored("DesignDate"));
        }

        [Fact]
        public void ClearingALockedNumberGivesItsValueBack()
        {
            string output = Edit("select Process!B6", "click FieldProperties", "set lock on", "press ok", "type B6", "press OK",
                "select Process!B7", "click FieldProperties", "set lock on", "press ok", "type B7", "press OK");
            Assert.DoesNotContain("Failed to update field", output);
            // Clearing a locked number brings back its stored value instead of storing an empty
            // one.
            Assert.Contains("B6=45", output);
            Assert.Contains("B7=2", output);
        }

        [Fact]
        public void ClearingAUnitKeepsTheStoredUnit()
        {
            string output = Edit("type C5");
            Assert.DoesNotContain("Failed to update field", output);
            // An emptied unit cell leaves the stored unit unchanged.
            Assert.Contains("Value=\"m3/h\"", Stored("U_Flow"));
        }

        [Fact]
        public void ChangingAUnitShowsTheValueInIt()
        {
            // 120 m3/h is 120000 l over 3600 s, which is 33.33 l/s, shown with one decimal.
            Assert.Contains("B5=33.3  C5=l/s", Edit("type C5 l/s"));
        }

        [Fact]
        public void TheTemplatesControlsSetCheckBoxRadioAndQualifier()
        {
            string output = Edit("call UpdateCheckBox 1001 FieldWitness 0", "call UpdateRadioGroup 1001 Driver Engine",
                "call UpdateQualifierRadioGroup 1001 Duty Intermittent", "type B12 Diesel");
            Assert.Contains("B10=[ ]", output);
            // The radio group spans B11:D11, and only the chosen option is marked.
            Assert.Contains("B11=( ) Motor  C11=( ) Turbine  D11=(o) Engine", output);
            Assert.Contains("B12=Diesel", output);
            Assert.Contains("Value=\"Intermittent\"", Stored("Duty"));
        }

        [Fact]
        public void AnUpdateForAPageNotShownYetIsThereWhenItIs()
        {
            string output = Edit("type B3 P-101X", "activate Nozzles", "show Nozzles");
            // The tag typed on Process must show on Nozzles, which is first displayed after the
            // edit.
            Assert.Contains("A2=Pump tag  B2=P-101X", output);
        }

        [Fact]
        public void ValuesAreKeptWhenTheDatasheetIsOpenedAgain()
        {
            string output = Edit("type B7 4", "close (P-101", "click OpenByObject", "choose list P-101", "press ok", "press ok");
            // Only the listing after reopening is checked, so the value must have been written to
            // the workspace.
            Assert.Contains("B7=4", output.Substring(output.LastIndexOf("> show Process")));
        }
    
        [Fact]
        public void AValueInTheBlankListRowMakesAnObjectOfTheConfirmedClass()
        {
            // Edit is not used here because it would end on the Process page.
            string output = TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "activate Nozzles", "type A9 N5", "type B10 80", "show Nozzles"));
            Assert.Contains("A9=N5\n", output.Replace("\r", ""));
            Assert.Contains("B10=80", output);
            // The new row makes a model object named after the datasheet's object and the mark
            // typed in A9.
            Assert.Contains("Class=\"Nozzle\" Name=\"P-101/N5\"", File.ReadAllText(Path.Combine(TestHost.Workspace, "model.xml")));
        }
    }
}
