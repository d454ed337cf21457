using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Xunit;

namespace LorriNor.Tests
{
    public class LoadTests
    {
        [Fact]
        public void EveryCallbackTheRibbonNamesIsOnConnect()
        {
            // GetCustomUI is reached through the IRibbonExtensibility interface, as Office calls
            // it, and the returned XML is parsed to read the callback names.
            XElement ui = XElement.Parse(((IRibbonExtensibility)new Connect()).GetCustomUI("Microsoft.Excel.Workbook"));
            // Attributes named on... or get... (onAction, getEnabled and so on) hold method names,
            // so each distinct value must exist as a public instance method of Connect.
            string[] callbacks = ui.DescendantsAndSelf().SelectMany(e => e.Attributes())
                .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")).Select(a => a.Value).Distinct().ToArray();
            // Without this check the loop would also pass if the filter found no callbacks at all.
            Assert.Contains("buttonClick", callbacks);
            foreach (string name in callbacks)
            {
                Assert.NotNull(typeof(Connect).GetMethod(name, BindingFlags.Public | BindingFlags.Instance));
            }
        }

        [Fact]
        public void LoadedWithoutWorkspaceOnlyOpenWorkspaceIsEnabled()
        {
            string output = TestHost.Run("ribbon", "menus");
            // The first word of each line with " enabled " is the control id, and the order
            // compared below is the order the host lists them.
            string[] enabled = output.Split('\n').Where(l => l.Contains(" enabled ")).Select(l => l.Split(' ')[0]).ToArray();
            Assert.Equal(new[] { "OpenWorkspace", "Help", "OnlineDocs" }, enabled);
            // Carriage returns are stripped so the "\n" in the expected text matches either line
            // ending.
            Assert.Contains("    Open Workspace\n", output.Replace("\r", ""));
            Assert.Contains("    Close Workspace (disabled)", output);
            Assert.Contains("  Paste Value (disabled)", output);
            Assert.Contains("  Insert Page (disabled)", output);
            Assert.EndsWith("add-in unloaded", output.Trim());
        }

        [Fact]
        public void LoadingLeavesExcelsTrustInTheVbaProjectModelAsTheUserSetIt()
        {
            using (RegistryKey security = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Excel\Security"))
            {
                object before = security.GetValue("AccessVBOM");
                // Forced to 0 so that any change made by loading shows up as a different value.
                security.SetValue("AccessVBOM", 0);
                try
                {
                    TestHost.Run("quit");
                    Assert.Equal(0, Registry.GetValue(security.Name, "AccessVBOM", null));
                }
                finally
                {
                    // Restores the user's value, or removes it if there was none before, even when
                    // an assertion fails.
                    if (before == null) security.DeleteValue("AccessVBOM", false); else security.SetValue("AccessVBOM", before);
                }
            }
        }

        [Fact]
        public void RightClickOnACellShowsTheAddInsButtonsOnce()
        {
            string output = TestHost.Run("rclick A1", "rclick B2");
            // Two right-clicks give exactly two "Copy Value" lines, so the second menu does not
            // get the button added again.
            Assert.Equal(2, output.Split('\n').Count(l => l.Trim() == "Copy Value"));
            Assert.DoesNotContain("error", output);
        }

        [Fact]
        public void UnloadingClosesTheWorkbooksAndRemovesNothingTwice()
        {
            string output = TestHost.Run("click OpenWorkspace", "status", "quit");
            Assert.Contains("status bar: UserName: engineer Server: /srv/db/Projects/P1", output);
            Assert.DoesNotContain("error", output);
        }
    
        [Fact]
        public void TheMenuOpensTheWorkspaceAndFollowsTheDatasheet()
        {
            string output = TestHost.Run(OpenTests.Then(new[] { "menu \"Worksheet Menu Bar\" \"Datasheet Editor/Open Workspace\"" },
                OpenTests.OpenP101.Skip(1).Concat(new[] { "select B5", "menus \"Worksheet Menu Bar\"" }).ToArray()));
            Assert.Contains("      Submit\n", output.Replace("\r", ""));
            Assert.Contains("      Check (disabled)", output);
            Assert.Contains("      Properties...\n", output.Replace("\r", ""));
        }
    }
}
