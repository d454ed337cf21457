using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static LorriNor.Tests.OpenTests;

namespace LorriNor.Tests
{
    public class FieldTests
    {
        /// <summary>
        /// The Format command is shared by two tests.
        /// </summary>
        private const string FORMATMENU = "menu \"Worksheet Menu Bar\" \"Datasheet Editor/Fields/Format...\"";

        // a field of the Process page of P-101 as stored in the workspace
        private static XElement Field(string id)
        {
            XElement doc = XElement.Load(Path.Combine(TestHost.Workspace, "documents", "1001.xml"));
            // Only the revision whose Status is "1" is read, and fields are matched by page and
            // field id.
            return doc.Elements("Revision").First(r => (string)r.Attribute("Status") == "1").Elements()
                .First(f => (string)f.Attribute("PageId") == "5011" && (string)f.Attribute("FieldId") == id);
        }

        private static XElement Object(string name)
        {
            return XElement.Load(Path.Combine(TestHost.Workspace, "model.xml")).Elements("Object").First(o => (string)o.Attribute("Name") == name);
        }

        [Fact]
        public void PropertiesChangePrecisionAndPrefixAndTheCellIsReformatted()
        {
            string output = TestHost.Run(Then(OpenP101, "select Process!B5", "click FieldProperties", "dialog",
                "choose format Decimal", "set precision 3", "set descriptiveText on", "set prefix ~", "press ok", "show Process"));
            Assert.Contains("dialog \"Properties - Real\" (PropertyDlgUniformSelection)", output);
            // Precision 3 pads 120 to 120.000, and the prefix is put before the value with a
            // space.
            Assert.Contains("B5=~ 120.000  C5=m3/h", output);
            // With descriptive text on, the stored format is "%*.3f". It was "%.1f" before (see
            // the next test).
            Assert.Equal("%*.3f", (string)Field("Flow").Attribute("Format"));
            Assert.Equal("~", (string)Field("Flow").Attribute("Prefix"));
        }

        [Fact]
        public void APrecisionOutOfRangeIsRefusedAndNothingChanges()
        {
            // "press OK" closes the refusal message and "press cancel" closes the Properties
            // dialog. Both are needed before "show" can run.
            string output = TestHost.Run(Then(OpenP101, "select Process!B5", "click FieldProperties",
                "choose format Decimal", "set precision 20", "press ok", "dialog", "press OK", "press cancel", "show Process"));
            Assert.Contains("message: The precision must be a whole number from 0 to 15.", output);
            Assert.Contains("B5=120  C5=m3/h", output);
            // A refused precision leaves the stored format at its earlier value.
            Assert.Equal("%.1f", (string)Field("Flow").Attribute("Format"));
        }

        [Fact]
        public void ALockedAndHeldFieldIsShownSoAfterReopening()
        {
            string output = TestHost.Run(Then(OpenP101, "select Process!B6", "click FieldProperties", "set lock on", "set hold on", "press ok",
                "dialog", "choose list VENDOR", "press ok", "dialog"));
            Assert.Contains("dialog \"Associate Hold\" (AZCAssocHoldDlg)", output);
            // The last "dialog" finds none open, so both the properties and the hold dialogs were
            // closed.
            Assert.EndsWith("> dialog\nno dialog is open\n> quit\nadd-in unloaded", output.Replace("\r", "").Trim());
            Assert.Equal("5", (string)Field("Head").Attribute("State"));
            // The hold is stored with the id of the list entry chosen in the hold dialog.
            Assert.Equal("1", (string)Field("Head").Attribute("HoldId"));
            // The stored workspace from the first run is kept, so the dialog must read lock and
            // hold from the store.
            output = TestHost.RunAgain(Then(OpenP101, "select Process!B6", "click FieldProperties", "dialog", "press cancel"));
            Assert.Contains("lock: [x] Locked", output);
            Assert.Contains("hold: [x] On hold", output);
        }

        [Fact]
        public void SeveralKindsOfFieldsAreLockedAndSecuredTogether()
        {
            // B5:B8 holds fields of different types, so the non-uniform dialog opens, and button1
            // applies to every selected field.
            string output = TestHost.Run(Then(OpenP101, "select Process!B5:B8", "click FieldProperties", "dialog", "set groupBoxStatusLocked on",
                "set groupBoxStatusSecured on", "set checkBoxApplyToAllSelectedFields on", "press button1"));
            Assert.Contains("dialog \"Properties\" (PropertyDlgNonUniformSelection)", output);
            // Only the two low bits are compared, so bits for other states, such as a hold, do not
            // matter.
            Assert.All(new[] { "Flow", "Head", "Stages", "Spare" }, id => Assert.Equal(3, (int)Field(id).Attribute("State") & 3));
        }

        [Fact]
        public void AMixedStatusLeftUndecidedStaysAsItIs()
        {
            // Head is locked alone first. The shared dialog is then applied without touching the
            // lock status.
            TestHost.Run(Then(OpenP101, "select Process!B6", "click FieldProperties", "set lock on", "press ok", "select Process!B5:B8",
                "click FieldProperties", "set checkBoxApplyToAllSelectedFields on", "press button1"));
            // Head keeps its lock and the other three stay unlocked, so an undecided status
            // changes no field.
            Assert.Equal(1, (int)Field("Head").Attribute("State") & 1);
            Assert.All(new[] { "Flow", "Stages", "Spare" }, id => Assert.Equal(0, (int)Field(id).Attribute("State") & 1));
        }

        [Fact]
        public void TheMarkerOfAHeldFieldIsStyledAndMovedIntoItsCell()
        {
            // the held date's (H) box: added right of B9 (which ends at 189), then styled and moved in to end where the cell ends
            Assert.Contains("textbox 1 at 179,129: (H)", TestHost.Run(Then(OpenP101, "shapes")));
        }

        [Fact]
        public void FormatSetsTheAlignmentToLeft()
        {
            string output = TestHost.Run(Then(OpenP101, "select Process!B5", FORMATMENU, "dialog", "choose alignment Left", "press ok", "dialog"));
            // The dialog shows the field's current alignment and offers "(Unchanged)" for the
            // rest.
            Assert.Contains("alignment: \"Right\" of [(Unchanged) | Left | Right | Center]", output);
            Assert.Contains("no dialog is open", output);
            // Left is stored as 0, and Head, which was not selected, keeps 1.
            Assert.Equal("0", (string)Field("Flow").Attribute("Alignment"));
            Assert.Equal("1", (string)Field("Head").Attribute("Alignment"));
        }

        [Fact]
        public void ClaimingTheObjectOfAFieldClaimsIt()
        {
            // B15 is a field of P-101 itself, so the claim goes to that object.
            string output = TestHost.Run(Then(OpenP101, "select Process!B15", "click FieldClaim", "dialog", "set exclusive on", "press ok"));
            Assert.Contains("dialog \"Claim Object\" (AZCClaimDlg)", output);
            Assert.Equal("1", (string)Object("P-101").Attribute("Claimed"));
            Assert.Equal("1", (string)Object("P-101").Attribute("Exclusive"));
        }

        [Fact]
        public void UnclaimingTheObjectOfAFieldReleasesIt()
        {
            string output = TestHost.Run(Then(OpenP101, "select Process!B15", "click FieldClaim", "press ok", "click FieldUnclaim", "dialog", "press ok"));
            // After the claim, the list shows P-101 with a trailing asterisk.
            Assert.Contains("dialog \"Unclaim Object\" (AZCUnClaimDlg)\n  list: [P-101*]", output.Replace("\r", ""));
            Assert.Equal("0", (string)Object("P-101").Attribute("Claimed"));
        }

        [Fact]
        public void RunningAFieldsMethodComputesItFromTheObjectsValuesInTheFieldsCase()
        {
            string output = TestHost.Run(Then(OpenP101, "click DSCase", "choose list \"P-101: Rated\"", "press ok", "type Process!B5 140",
                "select Process!B15", "click FieldMethod", "dialog", "choose list CalcPower", "press ok", "show Process"));
            Assert.Contains("dialog \"Select Method\" (AZCSelectKBDlg)", output);
            Assert.Contains("B15=24.7  C15=kW", output);   // 140 m3/h and the Rated case's 42 m
            // The first stored Power value keeps 22.5 while the cell shows the Rated case's
            // result.
            Assert.Equal("22.5", (string)Object("P-101").Elements("Value").First(v => (string)v.Attribute("Attribute") == "Power"));
        }

        [Fact]
        public void RunningARuleRunsItsMethodsOnEveryObjectOfItsClass()
        {
            string output = TestHost.Run(Then(OpenP101, "select Process!B5", "menu \"Worksheet Menu Bar\" \"Datasheet Editor/Fields/Run Rule...\"",
                "dialog", "choose list CheckAllPumps", "press ok", "show Process"));
            Assert.Contains("dialog \"Select Rule\" (AZCSelectKBDlg)", output);
            Assert.Contains("B15=22.6  C15=kW", output);
            Assert.Contains("B20=132", output);   // the design flow: 120 m3/h x 1.1
            // The rule also changes P-102 and P-201, which are not on the open datasheet.
            Assert.Equal("40.24615385", (string)Object("P-102").Elements("Value").First(v => (string)v.Attribute("Attribute") == "Power"));
            Assert.Equal("15", (string)Object("P-201").Elements("Value").First(v => (string)v.Attribute("Attribute") == "Power"));
        }

        [Fact]
        public void SelectAllSelectsEveryFieldOfThePage()
        {
            // Cancel leaves the properties unchanged. The Format command then sets Center on every
            // field left selected by SelectAll.
            string output = TestHost.Run(Then(OpenP101, "select Process!B5", "click SelectAll", "click FieldProperties", "dialog", "press cancel",
                FORMATMENU, "choose alignment Center", "press ok"));
            Assert.Contains("(PropertyDlgNonUniformSelection)", output);
            foreach (string id in new[] { "Tag", "Flow", "Head", "Stages", "Spare", "DesignDate", "Power" })
            {
                // Center is stored as 2.
                Assert.Equal("2", (string)Field(id).Attribute("Alignment"));
            }
        }

        [Fact]
        public void CreatingAnObjectAddsItToTheWorkspace()
        {
            // The object is created, then opened by object, choosing the Centrifugal pump template
            // for it.
            string output = TestHost.Run("click OpenWorkspace", "menu \"Worksheet Menu Bar\" \"Datasheet Editor/Create Object...\"", "dialog",
                "choose list ReciprocatingPump", "press ok", "dialog", "press OK", "click OpenByObject", "dialog", "choose list ReciprocatingPump",
                "press ok", "press ok", "choose listBox1 Centrifugal", "press OK", "workbooks");
            Assert.Contains("dialog \"Select Class\" (AZCSelectClassDlg)", output);
            Assert.Contains("message: Created the object ReciprocatingPump-", output);
            // The new object is appended last. Its name carries a generated suffix, so it is read
            // back rather than fixed.
            XElement created = XElement.Load(Path.Combine(TestHost.Workspace, "model.xml")).Elements("Object").Last();
            Assert.Equal("ReciprocatingPump", (string)created.Attribute("Class"));
            Assert.Contains((string)created.Attribute("Name") + " (Reciprocating pump)", output);
            Assert.Contains("* (" + (string)created.Attribute("Name") + " Centrifugal pump datasheet(DatasheetID=1007)).xlsm: Process", output);
        }
    }
}
