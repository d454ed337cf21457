using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace LorriNor.Tests
{
    // Help, about and online documents; the framework (TEF) jobs.
    public class HelpTests : IDisposable
    {
        private const string Menu = "menu \"Worksheet Menu Bar\" \"Datasheet Editor/";

        /// <summary>
        /// xUnit builds a new instance for every test, so the constructor and Dispose bracket each
        /// test of this class.
        /// </summary>
        public HelpTests()
        {
            // documents and addresses are shown instead of started
            Environment.SetEnvironmentVariable(CommonUtil.SHOWINSTEADOFOPEN, "1");
        }

        public void Dispose()
        {
            // Setting null removes the variable, so later tests start documents for real again.
            Environment.SetEnvironmentVariable(CommonUtil.SHOWINSTEADOFOPEN, null);
        }

        private static string Shown(params string[] commands)
        {
            // "dialog" lists the message that names the address, and "press OK" closes it so the
            // run can end.
            return TestHost.Run(OpenTests.Then(commands, "dialog", "press OK"));
        }

        [Fact]
        public void ProductHelpShowsTheHelpFromTheRibbonAndTheMenu()
        {
            Assert.Contains("message: Open: " + CommonUtil.DEFAULT_HELP_PRODUCT, Shown("click Help"));
            // The menu entry is expected to reach the same help address as the ribbon button.
            Assert.Contains("message: Open: https://docs.northwind-process.example/abe/V12/datasheet-editor/help.html", Shown(Menu + "Help/Help\""));
        }

        [Fact]
        public void DatasheetHelpOpensTheHelpFileTheTemplateNames()
        {
            string output = TestHost.Run(OpenTests.Then(OpenTests.OpenP101, "ribbon", "click DatasheetHelp", "dialog", "press OK",
                "call OpenWorksheetByWorkspaceType LIST $moniker", "ribbon"));
            Assert.Contains("DatasheetHelp    enabled", output);
            Assert.Contains("message: Open: https://help.lorrinor.example/datasheets/pump.html", output);
            // Only the last ribbon listing is checked. With a LIST worksheet active, the
            // template's help is no longer offered.
            Assert.Contains("DatasheetHelp    disabled", output.Substring(output.LastIndexOf("> ribbon")));
        }

        [Fact]
        public void OnlineDocsShowsTheDocumentationAndReportsWhereItIsMissing()
        {
            Assert.Contains("message: Open: https://docs.northwind-process.example/abe/V12/datasheet-editor/", Shown("click OnlineDocs"));
            // The registry value replaces the documentation address, and CreateSubKey creates the
            // key if it is missing.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(CommonUtil.HELPKEY))
            {
                key.SetValue(CommonUtil.HELP_ONLINEDOCS, "file:///nonexistent/lorrinor-docs/index.html");
            }
            try
            {
                string output = Shown("click OnlineDocs");
                Assert.Contains("dialog \"Error accessing online documentation\"", output);
                Assert.Contains("cannot be found at \"file:///nonexistent/lorrinor-docs/index.html\"", output);
            }
            finally
            {
                // Passing false means a missing key does not throw. Removing the key gives later
                // runs the default address again.
                Registry.CurrentUser.DeleteSubKey(CommonUtil.HELPKEY, false);
            }
        }

        [Fact]
        public void AboutShowsTheServersAboutDialogWithTheVersion()
        {
            string output = TestHost.Run(Menu + "Help/About\"", "dialog", "press ok");
            Assert.Contains("dialog \"About AZ Data Server\"", output);
            Assert.Contains("product: Northwind Basic Engineering V12 version 380.0.0.320", output);
        }

        // ---------- the framework ----------

        /// <summary>Runs the commands in a workspace that is a framework pre-project; what the framework was asked.</summary>
        private static string InFramework(params string[] commands)
        {
            TestHost.NewWorkspace();
            string file = Path.Combine(TestHost.Workspace, "workspace.xml");
            // The status is changed after NewWorkspace and before the run, so the add-in opens a
            // workspace with the changed status.
            File.WriteAllText(file, File.ReadAllText(file).Replace("ProjectStatus=\"1\"", "ProjectStatus=\"2\""));
            TestHost.RunAgain(OpenTests.Then(new[] { "click OpenWorkspace" }, commands));
            // The workspace file is returned because it is where the framework requests are
            // recorded.
            return File.ReadAllText(file);
        }

        [Fact]
        public void PublishRecordsTheOpenDatasheetsOnlyInAFrameworkProject()
        {
            string output = TestHost.Run("click OpenWorkspace", "ribbon", "menus");
            // With the unchanged status, Publish is disabled both on the ribbon and in the menu.
            Assert.Contains("SPPublish        disabled", output);
            Assert.Contains("Publish (disabled)", output);
            string store = InFramework("call OpenDatasheets 1001,1006 $moniker 1", "click SPPublish", Menu + "Framework/Publish\"");
            Assert.Contains("<Request Kind=\"Publish\" Oids=\"1001,1006\"", store);
            // Splitting yields one more piece than there are matches. Two requests are expected,
            // one from the ribbon and one from the menu.
            Assert.Equal(2, store.Split(new[] { "Oids=\"1001,1006\"" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void FindDocumentsToPublishAsksTheFramework()
        {
            Assert.Contains("<Request Kind=\"FindDocsToPublish\"", InFramework(Menu + "Framework/Find Documents to Publish\""));
        }
    }
}
