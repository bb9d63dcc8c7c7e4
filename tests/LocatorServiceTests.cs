/*
 * Checks how LocatorService turns a tool's path reference into InstallPath and CommandOption. It
 * uses the path references in the shipped Config\SLMtoolsconfig.xml, and a registry reference
 * whose key does not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using TorroVik.Service;
using Xunit;

namespace TorroVik.Tests
{
    public class LocatorServiceTests
    {
        [Fact]
        public void EachPathRefOfTheShippedToolsConfigResolves()
        {
            // This RENLETO value is the install path the first shipped component is expected to
            // resolve to.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BelneLia\Setup\").SetValue("RENLETO", "/opt/belnelia");
            var xdoc = new XmlDocument();
            xdoc.Load(Path.Combine(Path.GetDirectoryName(typeof(LocatorService).Assembly.Location), "Config", "SLMtoolsconfig.xml"));

            var found = new List<string>();
            foreach (XmlNode component in xdoc.GetElementsByTagName("Component"))
            {
                var locator = new LocatorService();
                // The path reference is the second child node of each Component, and each
                // component gets a new locator, so no result carries over from the previous one.
                locator.GetSoftwareDirectoryLocation(component.ChildNodes[1].InnerText);
                found.Add(locator.InstallPath + "|" + locator.CommandOption);
            }

            string commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The expected results cover three components: one resolving to the RENLETO value, one
            // to the common application data folder, and one giving no install path but the
            // command option ConfigureAlerts.
            Assert.Equal(new[] { "/opt/belnelia|", commonData + "|", "|ConfigureAlerts" }, found);
        }

        [Fact]
        public void MissingRegistryKeyLeavesNoInstallPath()
        {
            var locator = new LocatorService();
            locator.GetSoftwareDirectoryLocation(@"Registry\SOFTWARE\BelneLia\NotInstalled\InstallDir");

            // A missing key leaves InstallPath null while CommandOption is set to an empty string.
            Assert.Null(locator.InstallPath);
            Assert.Equal("", locator.CommandOption);
        }
    }
}
