/*
 * Builds the data the dashboard binds to: a list of launchable tools read from an XML file beside
 * the executing assembly, a list of license servers gathered from the local-machine registry and
 * from a per-user XML file, a serial-to-product-name map, and one registry option. File reads go
 * through JobService so they share its named semaphore. Each tool's location is resolved by a
 * fresh LocatorService. The tool and server lists are fields exposed by reference through
 * ToolItems and ServerList, and the loaders only append to them. LoadServerItems reads the
 * registry before the file, so file entries whose name is already listed are skipped.
 */
using TorroVik.Interfaces;
using TorroVik.Model;
using BelneLia.SLM.SLMDashboardInfo;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace TorroVik.Service
{

    /// <summary>
    /// configurator for slm licensing tool: config.xml
    /// </summary>
    public class Configurator : IConfigurator
    {
        /// <summary>
        /// Relative to the folder of the executing assembly; the leading backslash is what joins it
        /// to that directory path.
        /// </summary>
        private const string TOOL_CONFIG_FILE = @"\Config\SLMtoolsconfig.xml";
        /// <summary>
        /// Appended to the roaming application-data folder, and split on backslashes to create the
        /// missing folders before the file is first written.
        /// </summary>
        private const string SERVER_ITEMS_FILE = @"\AspenTech\SLM\SeverList.xml";
        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE; each value under it holds one server name or a
        /// comma-separated group of redundant servers.
        /// </summary>
        private const string SERVER_ITEMS_KEY = @"SOFTWARE\BelneLia\SLM\Configuration\Servers";
        /// <summary>
        /// Appended to the common application-data folder, which is shared by all users.
        /// </summary>
        private const string PRODUCT_KEYMAP_PATH = @"\AspenTech\SLM\ProductKeyMap.xml";
        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE to read the DisableUserView option.
        /// </summary>
        private const string OPTIONS_ITEMS_KEY = @"SOFTWARE\BelneLia\SLM\TorroVik";
        #region Data bind items

        /// <summary>
        /// Filled by LoadConfiguration with Model.Tool items and returned by reference from
        /// ToolItems.
        /// </summary>
        private List<IModelBase> tools = new List<IModelBase>();
        /// <summary>
        /// Filled by LoadServerItems with Server items, registry entries first; returned by
        /// reference from ServerList and scanned by IsServerExists for duplicates.
        /// </summary>
        private List<IModelBase> servers = new List<IModelBase>();

        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public Configurator()
        {
        }

        /// <summary>
        /// Load configuration setting
        /// </summary>
        public void LoadConfiguration()
        {
            System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
            try
            {
                // The config path is built from the assembly location, not the working directory,
                // so launching from another folder still finds it.
                string executingDirpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                XmlDocument xdoc = new XmlDocument();

                var jobService = new JobService();
                // GetFileData returns an empty string when the read fails, and LoadXml then
                // throws, which lands in the catch below with no tools added.
                xdoc.LoadXml(jobService.GetFileData(executingDirpath + TOOL_CONFIG_FILE));

                // Every Component element anywhere in the document becomes one tool, in document
                // order.
                var toolnodes = xdoc.GetElementsByTagName("Component");

                #region load tools
                for (int i = 0; i < toolnodes.Count; i++)
                {
                    var node = toolnodes.Item(i);
                    var locatorService = new LocatorService();
                    var tool = new Model.Tool();
                    // Child elements are read by position: 0 title, 1 path reference, 2 executable
                    // path relative to the install folder, 4 icon file name, 5 tooltip, 6
                    // description; index 3 is not read. A Component with fewer children throws,
                    // which ends the loop and keeps only the tools already added.
                    tool.Title = node?.ChildNodes[0].InnerText;
                    tool.PathRef = node?.ChildNodes[1].InnerText;
                    tool.ExePath = node?.ChildNodes[2].InnerText;
                    tool.IconInfo = @"Images\" + node?.ChildNodes[4].InnerText;
                    tool.ToolTip = node?.ChildNodes[5].InnerText;
                    tool.ToolDesc = node?.ChildNodes[6].InnerText;
                    // Fills locatorService.InstallPath or CommandOption from the path reference; a
                    // failure there is traced inside LocatorService and leaves CommandOption
                    // empty.
                    locatorService.GetSoftwareDirectoryLocation(tool.PathRef);
                    // First choice is the executable under the resolved install folder, e.g.
                    // install path C:\Tools and ExePath bin\x.exe give C:\Tools\bin\x.exe as the
                    // launch command.
                    if (File.Exists(locatorService.InstallPath + @"\" + tool.ExePath))
                    {
                        tool.ExecutionCommand = locatorService.InstallPath + @"\" + tool.ExePath;
                        tool.Availability = AvailabilityType.Installed;
                    }
                    else
                    {
                        // Second choice is a command option, which LocatorService sets only for
                        // DynamicBinding references; JobService.OpenTool recognises that path
                        // reference and shows the alert configuration dialog instead of starting a
                        // process.
                        if (locatorService.CommandOption != "")
                        {
                            tool.ExecutionCommand = locatorService.CommandOption;
                            tool.Availability = AvailabilityType.Installed;
                        }
                        else
                        {
                            // Mark it as Not Available
                            tool.Availability = AvailabilityType.NotAvailable;
                            tool.IconInfo = @"Images\" + node?.ChildNodes[4].InnerText;
                        }
                    }
                    // Added whatever its availability, so unavailable tools still appear in the
                    // bound list.
                    tools.Add(tool);

                }
                #endregion
            }
            catch (Exception e)
            {
                // Failures are only traced; the caller gets no signal and the tool list keeps
                // whatever was added before the failure.
                System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceError, e, "ERROR");
            }
        }

        /// <summary>
        /// Loads Product key map with serial to productName 
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> LoadProductKeyMapDetails()
        {
            // Returned empty when the map file does not exist.
            Dictionary<string, string> keymap = new Dictionary<string, string>();
            string filepath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + PRODUCT_KEYMAP_PATH;

            if (File.Exists(filepath))
            {
                XmlDocument xdoc = new XmlDocument();
                var jobService = new JobService();
                // Read through JobService so the access is serialised by its named semaphore.
                xdoc.LoadXml(jobService.GetFileData(filepath));
                var keypair = xdoc.GetElementsByTagName("Product");
                for (int i = 0; i < keypair.Count; i++)
                {
                    // Attributes are taken by position, not by name: the first is the key and the
                    // second the value.
                    var kPair = keypair.Item(i)?.Attributes;
                    var key = kPair?[0]?.Value;
                    var val = kPair?[1]?.Value;
                    // Duplicate keys keep the last value: two Product entries with key S1 and
                    // values A then B leave S1 mapped to B.
                    if (!keymap.ContainsKey(key))
                        keymap.Add(key, val);
                    else
                        keymap[key] = val;
                }
            }
            return keymap;
        }
        #region Public properties to bind

        /// <summary>
        /// List of servers that will be used for Data context bind
        /// </summary>
        public List<IModelBase> ServerList
        {
            get
            {
                return this.servers;
            }
        }

        /// <summary>
        /// List of tools that will be used for Data context bind
        /// </summary>
        public List<IModelBase> ToolItems
        {
            get
            {
                return this.tools;
            }
        }

        /// <summary>
        /// Set by LoadOptionsFromRegistry; null when the registry option is missing or is neither 0
        /// nor 1.
        /// </summary>
        public bool? DisableUserView { get; set; }

        #endregion

        /// <summary>
        /// Save server address to user profile
        /// </summary>
        /// <param name="address"></param>
        public void SaveServertoUserConfig(string address)
        {
            // The same per-user file that LoadServerItemsFromFile reads.
            string userFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + SERVER_ITEMS_FILE;
            XDocument xdoc = new XDocument();

            // Nothing is saved when the file does not exist yet; LoadServerItemsFromFile creates
            // it when it finds it missing.
            if (File.Exists(userFile))
            {
                xdoc = XDocument.Load(userFile);
                // Appended without a duplicate check; LoadServerItemsFromFile drops repeated
                // addresses when reading them back.
                XElement server = new XElement("Server",
                                                 new XElement("Address", address));

                xdoc.Root?.Add(server);
                // Saved with XDocument directly, outside the JobService semaphore.
                xdoc.Save(userFile);
            }
        }

        /// <summary>
        /// Load server items
        /// </summary>
        public void LoadServerItems()
        {
            //Load from local registry
            this.LoadServerItemsFromRegistry();

            //Load from %appdata%
            this.LoadServerItemsFromFile();
        }

        private void LoadServerItemsFromFile()
        {
            string userpath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string userFile = userpath + SERVER_ITEMS_FILE;
            // The constant starts with a backslash, so the first element is empty, and the last
            // element is the file name; only the elements in between become folders.
            string[] userDir = SERVER_ITEMS_FILE.Split('\\');

            XDocument xdoc = new XDocument();

            var jobService = new JobService();
            if (!File.Exists(userFile))
            {
                string actualPath = userpath;
                // Creates each missing folder level in turn, since the file cannot be written
                // until its folders exist.
                for (int i = 0; i < userDir.Length - 1; i++)
                {
                    var folderName = userDir[i];
                    if (folderName.Trim().Length > 0)
                    {
                        actualPath = actualPath + "\\" + folderName;
                        if (!Directory.Exists(actualPath))
                            Directory.CreateDirectory(actualPath);
                    }
                }

                // A new file holds only an empty config root, so there are no servers to read and
                // the method returns at once.
                xdoc = new XDocument(
                         new XElement("config")
                   );
                jobService.SaveFile(xdoc.ToString(), userFile);
                return;
            }
            else
            {
                // An empty string from a failed read makes Parse throw out of this method.
                xdoc = XDocument.Parse(jobService.GetFileData(userFile));
            }

            
            // Addresses are collected only when at least one Server element exists, and then every
            // Address element anywhere in the document is taken.
            if (xdoc.Descendants("Server").Any())
            {
                foreach (XElement element in xdoc.Descendants("Address"))
                {
                    // Compared by trimmed, lower-cased name against everything already listed,
                    // including registry servers and the Local License File entry, so a registry
                    // entry keeps precedence over a file entry with the same name.
                    if (!this.IsServerExists(element.Value))
                    {
                        var serverObj = new Server();
                        serverObj.Address = element.Value;
                        serverObj.Name = serverObj.Address;
                        // Tagged so callers can tell these entries came from the per-user file.
                        serverObj.StorageType = StorageLocation.ServerFromAppData;
                        this.servers.Add(serverObj);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one Server per resolvable name found under the registry key, then appends the Local
        /// License File entry whether or not the key exists.
        /// </summary>
        private void LoadServerItemsFromRegistry()
        {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(SERVER_ITEMS_KEY);
            if (registryKey != null)
            {
                string[] serverKeys = registryKey.GetValueNames();
                string[] serverlist = new string[serverKeys.Length];

                for (int i = 0; i < serverKeys.Length; i++)
                {
                    var serverName = serverKeys[i];
                    // Value names are ignored; only the data is used, converted to text whatever
                    // its registry type.
                    var val = registryKey.GetValue(serverName).ToString();
                    serverlist[i] = val;
                }
                // Closed before the slow part: each name below is pinged by GetServerObject.
                registryKey.Close();
                string servername = string.Empty;
                foreach (string server in serverlist)
                {
                    // A comma-separated value is a redundant group: for a,b,c the server built for
                    // a gets RedundantServers holding a, b and c, while b and c are added as
                    // ordinary entries.
                    if (server.Contains(','))
                    {
                        string[] servernames = server.Split(',');

                        for (int index = 0; index < servernames.Length; index++)
                        {
                            servername = servernames[index];
                            // Null when the name cannot be reached, resolves to loopback or is
                            // already listed, so such names are dropped.
                            Server Serverobj = this.GetServerObject(servername);
                            if (Serverobj != null)
                            {

                                if (index == 0)
                                {
                                    // Only the first member of a group carries the group, in its
                                    // own copied array.
                                    Serverobj.RedundantServers = new string[servernames.Length];
                                    Array.Copy(servernames, Serverobj.RedundantServers, servernames.Length);
                                }
                                servers.Add(Serverobj);
                            }
                        }
                    }
                    else
                    {
                        Server Serverobj = this.GetServerObject(server);
                        if (Serverobj != null)
                        {
                            servers.Add(Serverobj);
                        }
                    }
                }
            }

            // Added after the registry entries in every case, tagged WindowsFile instead of a
            // network address.
            var serverObj = new Server();
            serverObj.Address = "Local License File";
            serverObj.Name = serverObj.Address;
            serverObj.StorageType = StorageLocation.WindowsFile;
            this.servers.Add(serverObj);

        }

        /// <summary>
        /// Reads a DWORD under the options key: 1 gives true, 0 gives false, and any other number,
        /// a missing value, a value of another type or a missing key gives null.
        /// </summary>
        public void LoadOptionsFromRegistry()
        {

            bool? disableUserView = null;

            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(OPTIONS_ITEMS_KEY);
            if (registryKey != null)
            {
                try
                {
                    // A missing value returns null and a non-DWORD value fails the cast; either
                    // throws and the empty catch leaves the result null.
                    int value = (int)registryKey.GetValue("DisableUserView");
                    if (value == 1)
                    {
                        disableUserView = true;
                    }
                    else
                    if (value == 0)
                    {
                        disableUserView = false;
                    }
                }
                catch { }
                registryKey.Close();
            }

            // Assigned even when null, so a later call clears an earlier setting.
            DisableUserView = disableUserView;

        }

        /// <summary>
        /// check server is already in the list
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        private bool IsServerExists(string serverName)
        {
            bool IsAlreadyExist = false;
            foreach (Server item in servers)
            {
                // Case and surrounding spaces are ignored, so " Host1" matches "host1".
                if (item.Name.ToLower().Trim().Equals(serverName.ToLower().Trim()))
                {
                    IsAlreadyExist = true;
                    break;
                }
            }
            return IsAlreadyExist;
        }

        /// <summary>
        /// Make sure server name is valid by doing ping
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        public Server GetServerObject(string serverName)
        {
            Server server = null;
            try{
                using (Ping ping = new Ping())
                {
                    // Send throws for a name that cannot be resolved, and the catch below then
                    // rejects the name.
                    var pingReply = ping.Send(serverName);
                    // A host that does not answer is still accepted unless its first resolved
                    // address is the loopback address.
                    if(pingReply!=null && pingReply.Status != IPStatus.Success)
                    {
                        IPAddress[] hostIps = Dns.GetHostAddresses(serverName);
                        // Compared as text with the IPv4 loopback, 127.0.0.1.
                        if (hostIps[0].ToString() == IPAddress.Loopback.ToString())
                            return null;
                    }
                }
            }
                catch
            {
                return null;
            }
            
            // Returns null for a name already listed, so callers treat duplicates like unreachable
            // names.
            if (!IsServerExists(serverName))
            {
                server = new Server();
                server.Address = serverName;
                server.Name = server.Address;
                server.StorageType = StorageLocation.Registry;
            }
            
            return server;
        }
    }
}
