using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LorriNor.Tests
{
    public class ClipboardTests
    {
        private static string Document(string id = "1001")
        {
            return File.ReadAllText(Path.Combine(TestHost.Workspace, "documents", id + ".xml"));
        }

        [Fact]
        public void FieldsCopiedWithCtrlCArePastedWithCtrlVOnAnotherPage()
        {
            // Copying three fields from Process and pasting them on Nozzles must also write the
            // model: the pasted 45 shows up as the Size value in model.xml. The two spaces after
            // B7=2 keep the check from passing on a longer value such as 20.
            string output = TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "select Process!B5:B7", "key ctrl+c",
                "activate Nozzles", "select Nozzles!B5", "key ctrl+v", "show Nozzles"));
            Assert.Contains("A5=N1  B5=120", output);
            Assert.Contains("A6=N2  B6=45", output);
            Assert.Contains("A7=N3  B7=2  ", output);
            Assert.Contains("<Value Attribute=\"Size\">45</Value>", File.ReadAllText(Path.Combine(TestHost.Workspace, "model.xml")));
        }

        [Fact]
        public void PastingARowBelowAContinuousListAddsARecordAndARow()
        {
            // Pasting a copied row just below the list adds a row, so the end line moves down to
            // row 12. The new record is found in the saved document by its Index of 4.
            string output = TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "activate Nozzles", "select Nozzles!A6:C6", "key ctrl+c",
                "select Nozzles!A9", "key ctrl+v", "show Nozzles"));
            Assert.Contains("A9=N2  B9=100  C9=300", output);
            Assert.Contains("A12=End of nozzle schedule", output);
            Assert.Contains("FieldId=\"NozSize\" Value=\"100\"", Document().Split('\n').First(l => l.Contains("Index=\"4\"") && l.Contains("NozSize")));
        }

        [Fact]
        public void CopyValueAndPasteValueOfTheCellMenuReachAnotherDatasheet()
        {
            // Only the output of the last show counts, so the Process sheet checked is the one of
            // P-201 after the paste. Line endings are normalised before the menu text is matched.
            string output = TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "select Process!B6", "menu Cell \"Copy Value\"",
                "click OpenByObject", "choose list P-201", "press ok", "press ok", "rclick Process!B6", "menu Cell \"Paste Value\"", "show Process"));
            Assert.Contains("  Paste Value\n", output.Replace("\r", ""));
            Assert.Contains("B6=45  C6=", output.Substring(output.LastIndexOf("> show")));
        }

        [Fact]
        public void TextFromOutsideIsPastedUnmergedOrMerged()
        {
            // The two clipboard lines fill B5 and B6 when the merged-cell prompt is answered No,
            // and B14 and B15 when it is answered Yes. The unit cells in column C must stay as
            // they were.
            string output = TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "clipboard 31\\n41", "select Process!B5", "key ctrl+v", "dialog", "press No",
                "select Process!B14:B15", "key ctrl+v", "press Yes", "show Process"));
            Assert.Contains("merged cell format", output);
            Assert.Contains("B5=31  C5=m3/h", output);
            Assert.Contains("B6=41  C6=m", output);
            Assert.Contains("B14=31", output);
            Assert.Contains("B15=41  C15=kW", output);
        }

        [Fact]
        public void TextPastedIntoTheBlankRecordAsksForTheClass()
        {
            // Two new lines in the blank record move the end line one row further than a single
            // row does (A13 instead of A12). With apply-to-all set, both new objects get the
            // Nozzle class. They are named after the datasheet and their tag.
            string output = TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "clipboard N9\\t80\\t600\\nN10\\t90\\t900", "activate Nozzles", "select Nozzles!A9", "key ctrl+v", "press No",
                "dialog", "choose list Nozzle", "set applyToAll on", "press ok", "dialog", "show Nozzles"));
            Assert.Contains("list: [Nozzle*]", output);
            Assert.Contains("A9=N9  B9=80  C9=600", output);
            Assert.Contains("A10=N10  B10=90  C10=900", output);
            Assert.Contains("A13=End of nozzle schedule", output);
            Assert.Contains("Class=\"Nozzle\" Name=\"P-101/N10\"", File.ReadAllText(Path.Combine(TestHost.Workspace, "model.xml")));
        }

        [Fact]
        public void TextWithMoreValuesThanTheRowHasFieldsPastesTheFieldsAndDropsTheRest()
        {
            // Seven values meet five fields (A to E). The extra two are dropped without a mismatch
            // message, and row 6 keeps its value.
            string output = TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "clipboard N1x\\t160\\t151\\tFF\\tYes\\t7\\t8", "activate Nozzles",
                "select Nozzles!A5", "key ctrl+v", "press No", "dialog", "show Nozzles"));
            Assert.DoesNotContain("does not match", output);
            Assert.Contains("A5=N1x  B5=160  C5=151  D5=FF  E5=Yes", output);
            Assert.Contains("A6=N2  B6=100", output);
        }

        [Fact]
        public void TextWithMoreLinesThanThePageHasRowsDropsTheLinesBelow()
        {
            string output = TestHost.Run("click OpenWorkspace", "click OpenByType", "choose listBox1 \"Pump summary\"", "press button1", "activate Standby",
                "clipboard P-102\\tBoiler feed\\nP-103\\tCondensate\\nP-104\\tCrude oil", "select Standby!B5", "key ctrl+v", "press No", "show Standby");
            Assert.Contains("A5=2  B5=P-102  C5=Boiler feed", output);
            Assert.Contains("A6=3  B6=P-103  C6=Condensate", output);
        }

        [Fact]
        public void KeysOutsideADatasheetGoToExcel()
        {
            // With nothing selected in a datasheet, and then in a plain workbook, the add-in must
            // let the keys go through and report that it did not take them.
            string output = TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "key delete", "key ctrl+a", "workbook Book1", "key ctrl+c"));
            Assert.DoesNotContain("error", output);
            Assert.Contains("> key delete\nthe add-in did not take delete", output.Replace("\r", ""));
            Assert.Contains("the add-in did not take ctrl+c", output);
        }

        /// <summary>
        /// Reads the saved document line by line, so an annotation counts only when its node sits
        /// on one line. Gives null when there is none.
        /// </summary>
        private static string Annotation(string having)
        {
            return Document().Split('\n').FirstOrDefault(l => l.Contains("<ShowAnnotationField") && l.Contains(having));
        }

        /// <summary>
        /// The leading space keeps a short name from matching the end of a longer attribute name. A
        /// missing attribute throws.
        /// </summary>
        private static string Attribute(string node, string name)
        {
            return node.Split(new[] { " " + name + "=\"" }, StringSplitOptions.None)[1].Split('"')[0];
        }

        [Fact]
        public void AnAnnotationIsAddedEditedMovedAndDeleted()
        {
            // RunAgain reuses the workspace from the first run. Moving textbox 3 by 50,0 must
            // change X but keep Y and the FieldId. Deleting textbox 2 removes the annotation saved
            // with FieldId 9001.
            TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "select Process!A17", "click Annotate", "textbox last text Check seal flush",
                "select Process!B3", "textbox last text Check seal flush weekly", "select Process!B4"));
            string added = Annotation("Value=\"Check seal flush weekly\"");
            Assert.NotNull(added);
            string output = TestHost.RunAgain(OpenTests.Then(OpenTests.OpenP101, "shapes", "textbox 3 move 50 0", "select Process!B3",
                "textbox 2 delete", "select Process!B4"));
            Assert.Contains("textbox 2 at", output);
            Assert.Null(Annotation("FieldId=\"9001\""));
            string moved = Annotation("Value=\"Check seal flush weekly\"");
            Assert.Equal(Attribute(added, "FieldId"), Attribute(moved, "FieldId"));
            Assert.NotEqual(Attribute(added, "X"), Attribute(moved, "X"));
            Assert.Equal(Attribute(added, "Y"), Attribute(moved, "Y"));
        }

        [Fact]
        public void TwoAnnotationsTypedBeforeLeavingTheCellAreBothSaved()
        {
            string output = TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "select Process!A17", "click Annotate", "textbox last text First note",
                "click Annotate", "textbox last text Second note", "select Process!B3", "select Process!B4"));
            Assert.DoesNotContain("error", output);
            Assert.NotNull(Annotation("Value=\"First note\""));
            Assert.NotNull(Annotation("Value=\"Second note\""));
        }

        [Fact]
        public void AMarkupIsAddedToASubmittedDatasheetButNoAnnotation()
        {
            // On a submitted datasheet Annotate is disabled, but a markup is still saved in
            // document 1002.
            string output = TestHost.Run("click OpenWorkspace", "click OpenSubmitted", "choose list P-102", "press ok", "select Process!A17",
                "click Annotate", "click Markup", "textbox last text Reviewer: check head", "select Process!B3");
            Assert.Contains("Annotate is disabled", output);
            Assert.Contains("Markup=\"1\"", Document("1002"));
            Assert.Contains("Value=\"Reviewer: check head\"", Document("1002"));
        }

        // a small picture file of this name in the workspace
        private static string NewPicture(string name)
        {
            string picture = Path.Combine(TestHost.Workspace, name);
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(40, 20))
            {
                bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            return picture;
        }

        [Fact]
        public void APictureSketchIsInsertedSavedShownAgainAndCleared()
        {
            // A fresh workspace keeps sketch values saved by other tests out of document 1001.
            TestHost.NewWorkspace();
            string picture = NewPicture("pump.bmp");
            string inserted = TestHost.RunAgain(OpenTests.Then(OpenTests.OpenP101, "activate Arrangement", "dblclick B3", "set preview " + picture,
                "press ok", "shapes", "rclick B3", "menu Cell \"Save Sketch\"", "close (P-101"));
            Assert.Contains("FieldId=\"GA\" Value=\"!R8:pump.bmp", Document());
            string output = TestHost.RunAgain(OpenTests.Then(OpenTests.OpenP101, "activate Arrangement", "shapes", "select B3", "key delete",
                "dialog", "set previewImage on", "press ok", "shapes"));
            Assert.Contains("picture ", inserted);
            Assert.Contains("oleObject: [ ] OLE object (disabled)", output);
            // Splitting on the word picture gives 2 parts, so exactly one picture was listed, and
            // only before the delete.
            Assert.Equal(2, output.Split(new[] { "picture " }, System.StringSplitOptions.None).Length);
            Assert.Contains("FieldId=\"GA\" Value=\"\"", Document());
        }

        [Fact]
        public void APictureWhoseNameHoldsAnExclamationMarkIsSavedAndShownAgain()
        {
            TestHost.NewWorkspace();
            string picture = NewPicture("pump!v2.bmp");
            string inserted = TestHost.RunAgain(OpenTests.Then(OpenTests.OpenP101, "activate Arrangement", "dblclick B3", "set preview " + picture,
                "press ok", "shapes", "close (P-101"));
            // The exclamation mark in the file name must survive in the stored value and when the
            // sketch is opened again.
            Assert.Contains("FieldId=\"GA\" Value=\"!R11:pump!v2.bmp", Document());
            string output = TestHost.RunAgain(OpenTests.Then(OpenTests.OpenP101, "activate Arrangement", "shapes", "dblclick B3", "dialog"));
            Assert.DoesNotContain("error", inserted + output);
            Assert.Contains("picture ", inserted);
            Assert.Contains("picture ", output);
            // Checks the preview line of the sketch dialog only, not earlier output.
            Assert.Contains("preview: \"", output.Substring(output.IndexOf("EditSketchFieldForm")));
            Assert.DoesNotContain("preview: \"\"", output);
        }

        [Fact]
        public void InsertingAnOleObjectClearsThePictureAndTheAttachmentOfTheField()
        {
            TestHost.NewWorkspace();
            string picture = NewPicture("pump.bmp"), attachment = Path.Combine(TestHost.Workspace, "spec.txt");
            File.WriteAllText(attachment, "spec sheet");
            string output = TestHost.RunAgain(OpenTests.Then(OpenTests.OpenP101, "activate Arrangement", "dblclick B3", "set preview " + picture,
                "set attachment " + attachment, "press ok", "shapes", "dblclick B3", "press insertOle", "shapes", "close (P-101"));
            Assert.DoesNotContain("error", output);
            // A single picture listing means the second shapes call found none after the OLE
            // insert.
            Assert.Equal(2, output.Split(new[] { "picture " }, System.StringSplitOptions.None).Length);
            Assert.Contains("FieldId=\"GA\" Value=\"\"", Document());
        }
    }
}
