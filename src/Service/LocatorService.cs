/*
 * Turns a tool's path reference of the form Type\rest into an install folder or a command option,
 * which Configurator reads through InstallPath and CommandOption after calling
 * GetSoftwareDirectoryLocation. Registry reads a value under HKEY_LOCAL_MACHINE,
 * EnvironmentVariable maps the common application-data name to that folder, and DynamicBinding
 * sets the command option ConfigureAlerts. Results live in fields, and each call overwrites only
 * the fields its branch touches.
 */
using TorroVik.Interfaces;
using BelneLia.SLM.SLMDashboardInfo;
using Microsoft.Win32;
using System;

namespace TorroVik.Service
{
    public class LocatorService : IFileIO
    {
        private string _type;
        private string _key;
        private string _location;
        private string _installPath = null;
        private string _commandOption;

        /// <summary>
        /// get installpath of registry key
        /// </summary>
        /// <param name="pathref"></param>
        public void GetSoftwareDirectoryLocation(string pathref)
        {
            System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
            try
            {
                // Cleared on every call so only a DynamicBinding reference leaves a command option
                // behind.
                _commandOption="";
                if (pathref != "")
                {
                    // A reference with no backslash throws here; the catch traces it and
                    // CommandOption stays empty.
                    _type = pathref.Substring(0, pathref.IndexOf('\\'));
                    if (_type == "Registry")
                    {
                        // For Registry\SOFTWARE\Vendor\InstallDir the key is SOFTWARE\Vendor\,
                        // since the length runs from after the first backslash up to and including
                        // the last, and the value name is InstallDir.
                        _key = pathref.Substring(pathref.IndexOf('\\') + 1, pathref.LastIndexOf('\\') - pathref.IndexOf('\\'));
                        _location = pathref.Substring(pathref.LastIndexOf("\\") + 1);
                        // A missing key makes OpenSubKey return null, and the call that follows
                        // throws into the catch below.
                        RegistryKey regkey = Registry.LocalMachine.OpenSubKey(_key);
                        // A missing value gives a null install path.
                        _installPath = regkey.GetValue(_location)?.ToString();
                        regkey.Close();
                    }
                    else if (_type == "EnvironmentVariable")
                    {
                        _key = "";
                        _location = pathref.Substring(pathref.IndexOf('\\') + 1);
                        // Only this one folder name is understood; any other name leaves the
                        // install path unchanged.
                        if (_location == "Environment.SpecialFolder.CommonApplicationData")
                            _installPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    }
                    else if (_type == "DynamicBinding")
                    {
                        _key = "";
                        // The install path is left unchanged, and CommandOption becomes the launch
                        // command in Configurator.
                        _commandOption = "ConfigureAlerts";
                    }

                }
                else
                {
                    // An empty reference resets every field except the command option, which was
                    // already cleared above.
                    _type = "";
                    _key = "";
                    _location = "";
                    _installPath = "";
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceError, e, "ERROR");
            }
        }

        /// <summary>
        /// installpath of tool
        /// </summary>
        public string InstallPath
        {
            get { return _installPath; }
            set { _installPath = value; }
        }

        /// <summary>
        /// A command line option that would be used to launch the tool.
        /// This only has a value if the tool needs a special command in order to launch. 
        /// </summary>
        public string CommandOption
        {
            get { return _commandOption; }
            set { _commandOption = value; }
        }
    }
}
