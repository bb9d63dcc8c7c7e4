/*
 * Tests that HtmlHelp opens and closes help, and the error text it reports when it cannot open.
 * SetHelpKeys first writes the registry values HtmlHelp reads. The success case points the help
 * folder at the test assembly's own directory, where the help library is expected to lie. The
 * failure cases point it at the temp directory instead. Test parallelism is turned off for the
 * whole assembly because these tests and others write the same registry keys.
 */
using System.IO;
using Microsoft.Win32;
using TorroVik.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorroVik.Tests
{
    public class HtmlHelpTests
    {
        // Mono's registry serves a key left open from what it held when opened under that name:
        // each test sets every value it needs, under the names HtmlHelp opens.
        private static void SetHelpKeys(string renleToDir, string helpFolder)
        {
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BelneLia\Setup\").SetValue("RENLETO", renleToDir);
            RegistryKey product = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BelneLia\ixreRio SLM License Manager\");
            product.SetValue("ATProductVersion", "14.2");
            product.SetValue("HtmlHelpRoot", "SLM_LicenseManager.htm");
            product.SetValue("HtmlHelpExtractor", "HelpExtractor.exe");
            product.SetValue("HtmlHelp14FolderLocation", helpFolder);
        }

        [Fact]
        public void OpenHelpTopicShowsTheLandingPageAndCloses()
        {
            // The help folder is the directory of the assembly holding HtmlHelp, so OpenHelpTopic
            // only succeeds if the help library sits beside it; on failure GetHelpError's text
            // becomes the assertion message.
            SetHelpKeys("/opt/belnelia", Path.GetDirectoryName(typeof(HtmlHelp).Assembly.Location));
            var help = new HtmlHelp();

            Assert.True(help.OpenHelpTopic(), help.GetHelpError());
            Assert.True(help.IsHelpAccessed());
            help.CloseHelpWindow();
        }

        [Fact]
        public void OpenHelpTopicFailsWithoutHelpFilesOrLibrary()
        {
            var help = new HtmlHelp();
            // An empty RENLETO value gives the help-files error. A set value with no library in
            // the folder gives the libraries error. Each message replaces the previous one on the
            // same instance.
            SetHelpKeys("", Path.GetTempPath());
            Assert.False(help.OpenHelpTopic());
            Assert.Equal("License Manager Help files not found on this system.", help.GetHelpError());

            SetHelpKeys("/opt/belnelia", Path.GetTempPath());
            Assert.False(help.OpenHelpTopic());
            Assert.Equal("BelneLia Help libraries not found on this system.", help.GetHelpError());
            // After the failed opens, IsHelpAccessed stays false.
            Assert.False(help.IsHelpAccessed());
        }
    }
}
