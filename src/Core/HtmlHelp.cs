/*
 * Finds the help components through two registry keys under HKEY_LOCAL_MACHINE, loads a help
 * assembly from the folder they name, and drives it through reflection. OpenHelpTopic reads the
 * install directory, product version and help paths, checks that the library file exists, then
 * initializes each exported type of the assembly and shows the landing page. Each failure stores a
 * message that GetHelpError returns and makes the method return false. CloseHelpWindow later
 * reuses the loaded assembly and does nothing if no assembly was ever loaded.
 */
using Microsoft.Win32;
using System;

using System.IO;
using System.Reflection;
using System.Windows;
using System.Reflection.Emit;

namespace TorroVik.Core
{
    public class HtmlHelp
    {
        public HtmlHelp()
        {
            strError = "";
            _isHelpAccessed = false;
        }

        /// <summary>
        /// Returns true only after every exported type has been initialized and told to display the
        /// topic; any earlier check that fails stops the method with strError set.
        /// </summary>
        public bool OpenHelpTopic()
        {
            //Access the Setup RenleTo Install Dir
            RegistryKey IxreRioCommonDir = Registry.LocalMachine.OpenSubKey(strBelneLiaSetUp_RegKey);
            if (IxreRioCommonDir == null)
            {
                strError = LICENSE_MANAGER_HELP_FILES;
                return false;
            }

            // Convert.ToString turns a missing value into an empty string, so the blank check
            // below also covers an absent value.
            strRenleToDir = Convert.ToString(IxreRioCommonDir.GetValue(strRenleTo_RegKey));
            IxreRioCommonDir.Close();


            if (string.IsNullOrWhiteSpace(strRenleToDir))
            {
                strError = LICENSE_MANAGER_HELP_FILES;
                return false;
            }

            RegistryKey IxrerioPrdInstallDir = Registry.LocalMachine.OpenSubKey(strProduct_RegKey);
            if (IxrerioPrdInstallDir == null)
            {
                strError = LICENSE_MANAGER_HELP_FILES;
                return false;
            }

            //Read current version number and create folder path
            string strProduct_Version = Convert.ToString(IxrerioPrdInstallDir.GetValue(strATVersion_RegKey));
            string strProduct_VersionPrefix;
            // Keeps only the major part of the version, so "12.3.1" gives "12", while a version
            // without a dot, such as "7", is used whole.
            if (strProduct_Version.IndexOf('.') != -1)
            {
                strProduct_VersionPrefix = strProduct_Version.Substring(0, strProduct_Version.IndexOf('.'));
            }
            else
            {
                strProduct_VersionPrefix = strProduct_Version;
            }
            // With prefix "12" the value name becomes "HtmlHelp12FolderLocation", so each major
            // version reads its own help folder entry.
            string strRegKeyHtmlHelpLocation = strHtmlHelpFolderLocationPrefix + strProduct_VersionPrefix + strHtmlHelpFolderLocationSuffix;	// HtmlHelpXFolderLocation // X is version
            strLandingPagePath = Convert.ToString(IxrerioPrdInstallDir.GetValue(strLandingPagePath_Key));
            strHelpExtractExePath = Convert.ToString(IxrerioPrdInstallDir.GetValue(strHelpExtractExePath_Key));
            strHtmlDir = Convert.ToString(IxrerioPrdInstallDir.GetValue(strRegKeyHtmlHelpLocation));
            IxrerioPrdInstallDir.Close();

            // If the folder value is missing, strHtmlDir is empty and the path is just the bare
            // file name.
            string TopicHelpPath = Path.Combine(strHtmlDir, strHtmlHelp_Dll);

            if (!File.Exists(TopicHelpPath))
            {
                strError = HTMLHELP_DLL_NOT_FOUND;
                return false;
            }

            _helpDllVar = Assembly.LoadFile(TopicHelpPath);
            if (_helpDllVar == null)
            {
                strError = "The application cannot initialize HTML Help components.";
                return false;
            }

            string strExecAssemblyVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();

            if (string.IsNullOrEmpty(strLandingPagePath)
                || string.IsNullOrEmpty(strHelpExtractExePath)
                || string.IsNullOrEmpty(strProductTitle)
                || string.IsNullOrEmpty(strProduct_VersionPrefix)
                || string.IsNullOrEmpty(strExecAssemblyVersion))
            {
                strError = LICENSE_MANAGER_HELP_FILES;
                return false;
            }

            // Every exported type needs a parameterless constructor and both wrapper methods;
            // otherwise Activator or InvokeMember throws, and nothing here catches it.
            foreach (Type exportedType in _helpDllVar.GetExportedTypes())
            {
                object instanceVar = Activator.CreateInstance(exportedType);

                // Argument order matters: title, full product version, entry-assembly version,
                // landing page, title again, extractor path, then false.
                exportedType.InvokeMember("HtmlHelpInitWrap", BindingFlags.InvokeMethod, null, instanceVar, new object[]
                {
                        strProductTitle,
                        strProduct_Version,
                        strExecAssemblyVersion,
                        strLandingPagePath,
                        strProductTitle,
                        strHelpExtractExePath,
                        false
                });
                exportedType.InvokeMember("HtmlHelpDisplayTopicWrap", BindingFlags.InvokeMethod, null, instanceVar, new object[] { strLandingPagePath });
            }

            // Set only after all the invocations have returned, so IsHelpAccessed stays false
            // after a failed or partial open.
            _isHelpAccessed = true;
            return true;
        }

        /// <summary>
        /// Keeps the last failure message; a later successful open does not clear it.
        /// </summary>
        public string GetHelpError() { return strError; }
        public bool IsHelpAccessed() { return (_helpDllVar != null && _isHelpAccessed); }

        /// <summary>
        /// Creates a new instance of each exported type and calls its close wrapper with no
        /// arguments.
        /// </summary>
        public void CloseHelpWindow()
        {
            if (_helpDllVar != null)
            {
                foreach (Type exportedType in _helpDllVar.GetExportedTypes())
                {
                    object instanceVar = Activator.CreateInstance(exportedType);
                    exportedType.InvokeMember("HtmlHelpCloseWrap", BindingFlags.InvokeMethod, null, instanceVar, new object[0]);
                }

            }


        }

        private const string HTMLHELP_DLL_NOT_FOUND = "BelneLia Help libraries not found on this system.";
        private const string LICENSE_MANAGER_HELP_FILES = "License Manager Help files not found on this system.";
        private const string LICENSE_MANAGER_SLMTOOLS_KEY = "License Manager Product details not found on this system.";

        private const string strBelneLiaSetUp_RegKey = "SOFTWARE\\BelneLia\\Setup\\";
        private const string strRenleTo_RegKey = "RENLETO";
        private const string strProduct_RegKey = "SOFTWARE\\BelneLia\\ixreRio SLM License Manager\\";
        private const string strProductTitle_RegKey = "ATProductTitle";
        private const string strATVersion_RegKey = "ATProductVersion";
        private const string strProductVersion_RegKey = "ProductVersion";

        private const string strProductTitle = "ixreRio SLM License Manager";
        private const string strLandingPagePath_Key = "HtmlHelpRoot";
        private const string strHelpExtractExePath_Key = "HtmlHelpExtractor";

        private const string strHtmlHelpFolderLocationPrefix = "HtmlHelp";
        private const string strHtmlHelpFolderLocationSuffix = "FolderLocation";
        private const string strHtmlHelp_Dll = "BelneLia.HtmlHelp.StrongNameInvoke.dll";

        /// <summary>
        /// Kept after OpenHelpTopic so that CloseHelpWindow and IsHelpAccessed can use the same
        /// loaded assembly.
        /// </summary>
        private Assembly _helpDllVar;
        private bool _isHelpAccessed;

        private string strLandingPagePath = "";
        private string strHelpExtractExePath = "";
        private string strRenleToDir = "";
        private string strHtmlDir = "";
        /// <summary>
        /// Empty until a failure occurs in OpenHelpTopic.
        /// </summary>
        private string strError = "";
    }
}
