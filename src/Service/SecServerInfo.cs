/*
 * Wraps a COM server object that is created lazily from a class ID and exposes server-discovery
 * queries through its commute interface. Before creating the object, the getter temporarily
 * rewrites machine-wide registry values under the configuration key: it suppresses broadcasts,
 * enables searching all buckets, sets the ignore-local flag and optionally replaces the Servers
 * list with one forced server. A finally block then restores the recorded values.
 * GetRedundantServerList stores its argument as the forced server before touching the COM object,
 * so the forced list takes effect when that call is the first access. Release and the finalizer
 * both free the COM references and null them.
 */
using BelneLia.SLM.SLMDashboardInfo;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace TorroVik.Service
{
    public class SecServerInfo
    {
        /// <summary>
        /// The DWORD helpers open this path relative to HKLM, while the Registry.SetValue fallbacks
        /// and the Servers subkey code spell the same path out literally.
        /// </summary>
        private const string m_SlmConfigKey = @"SOFTWARE\BELNELIA\SLM\Configuration";
        private const string m_SuppressBroadcasts = @"SuppressBroadcasts";
        private const string m_SearchAllBuckets = @"SearchAllBuckets";
        private const string m_IgnoreLocal = @"IgnoreLocal";

        /// <summary>
        /// This stays null until creation succeeds, and Release and the finalizer set it back to
        /// null, so the next getter access repeats the whole registry rewrite and restore.
        /// </summary>
        private volatile Interop.SECSERVEROBJECTLib.SecServer _mySecServer;

        protected Interop.SECSERVEROBJECTLib.SecServer MySecServer
        {
            get
            {
                // While the field is null, every access retries: a failed creation is swallowed,
                // this access returns null, and the next access starts the registry steps again.
                if (_mySecServer == null)
                {
                    bool bDisable = false, bEnableSearchAll = false;
                    // These defaults are what the finally block uses if an exception occurs before
                    // the reads: IgnoreLocal is then written as 0 and Servers is rebuilt from the
                    // empty list.
                    int iOriginalBroadcastValue = 0, iOriginalSearchAllBucketsValue = 0, iOriginalIgnoreLocalValue = 0;
                    List<string> originalServers = new List<string>();

                    try
                    {
                        // Originals are captured before any write so the finally block can put
                        // them back; only values are kept, and names are renumbered on rollback.
                        originalServers = GetOriginalServers();

                        // -1 marks a value that is missing or unreadable; rolling back -1 deletes
                        // the value rather than writing it.
                        iOriginalBroadcastValue = GetOriginalDWORDKeyValue(m_SuppressBroadcasts);
                        iOriginalSearchAllBucketsValue = GetOriginalDWORDKeyValue(m_SearchAllBuckets);
                        iOriginalIgnoreLocalValue = GetOriginalDWORDKeyValue(m_IgnoreLocal);

                        // The flag records whether this getter actually wrote, so the finally
                        // block restores only what it changed. An original of 1 means no write and
                        // no rollback; an absent value (-1) means 1 is written, and the value is
                        // deleted afterwards.
                        if (iOriginalBroadcastValue != 1) // We want the userserver program to suppress broadcasts while we're using it so user isn't forced on another machine while in this tool.
                        {
                            bDisable = DisableServerBroadcasts();
                        }

                        if (iOriginalSearchAllBucketsValue != 1) // We want the userserver program to not halt a search at the first slm.setup it encounters.
                        {
                            bEnableSearchAll = EnableSearchAllBuckets();
                        }

                        //set force server only if its not empty
                        if (!string.IsNullOrEmpty(m_ForceServer))
                        {
                            SetForceServer(m_ForceServer);
                        }

                        // Unlike the two flags above, IgnoreLocal is written unconditionally, its
                        // result is ignored, and its rollback below is unconditional.
                        EnableIgnoreLocalKey();

                        //Changes we made to the registry will have an affect on the userserver program upon next initialization.
                        _mySecServer = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("1460FDB4-752B-11D4-B067-0090271CF383"))) as Interop.SECSERVEROBJECTLib.SecServer;
                    }

                    catch (Exception)
                    {
                    }

                    finally
                    {
                        // Restoration runs whether or not creation succeeded, because it sits in
                        // finally.
                        if (bDisable)
                        {
                            RollbackOriginalDWORDKeyValue(m_SuppressBroadcasts, iOriginalBroadcastValue);
                        }

                        if (bEnableSearchAll)
                        {
                            RollbackOriginalDWORDKeyValue(m_SearchAllBuckets, iOriginalSearchAllBucketsValue);
                        }
                        // This runs even when nothing was written, so an original of -1 deletes
                        // the value and any other original is rewritten as read.
                        RollbackOriginalDWORDKeyValue(m_IgnoreLocal, iOriginalIgnoreLocalValue);
                        // Servers is rebuilt from the saved list even when no forced server was
                        // set, so original value names are replaced by "1".."n".
                        RollbackOriginalServers(originalServers);
                    }
                }
                return _mySecServer;
            }
        }

        private string m_ForceServer = "";
        private Interop.SECSERVEROBJECTLib.ICSSCommute _iCommute;

        public SecServerInfo()
        {
        }

        /// <summary>
        /// The finalizer releases the runtime callable wrappers if Release was never called;
        /// because Release nulls both fields, the finalizer does nothing after it.
        /// </summary>
        ~SecServerInfo()
        {
            if (_mySecServer != null)
            {
                Marshal.ReleaseComObject(_mySecServer);
                _mySecServer = null;
            }
            

            if (_iCommute != null)
            {
                Marshal.ReleaseComObject(_iCommute);
                _iCommute = null;
            }
            
        }

        /// <summary>
        /// After this, the next use of MySecServer or ICommute creates a new COM object, which
        /// includes the registry rewrite and restore.
        /// </summary>
        public void Release()
        {
            if (_mySecServer != null)
            {
                Marshal.ReleaseComObject(_mySecServer);
                _mySecServer = null;
            }
            
            if (_iCommute != null)
            {
                Marshal.ReleaseComObject(_iCommute);
                _iCommute = null;
            }
        }

        /// <summary>
        /// This is a cached cast of the same COM object to the commute interface. It is null if
        /// creation failed or the interface is unsupported, and the query methods then hit a
        /// NullReferenceException that their catch blocks log.
        /// </summary>
        protected Interop.SECSERVEROBJECTLib.ICSSCommute ICommute
        {
            get
            {
                if (_iCommute == null)
                {
                    _iCommute = MySecServer as Interop.SECSERVEROBJECTLib.ICSSCommute;
                }
                return _iCommute;
            }
        }

        /// <summary>
        /// There is no catch here, so a failed creation surfaces to the caller as a
        /// NullReferenceException.
        /// </summary>
        public void InitStandaloneSystem(string licName, string licVer, ref string errstr)
        {
            MySecServer.InitStandaloneSystem(licName, licVer, ref errstr);
        }
        /// <summary>
        /// Results come back through ref parameters, and isRedund is reset to false first. The
        /// caller's redundServer list is replaced only when both the leader and the list text are
        /// non-empty; otherwise the caller's list is kept and decides isRedund. For example, "a,b"
        /// becomes ["a","b"] and sets isRedund to true.
        /// </summary>
        public void GetRedundantServerList(string server, ref bool isRedund, ref string leaderServer, ref List<string> redundServer, ref string error)
        {
            Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
            m_ForceServer = server;            
            string outputRedundantServer = "";
            isRedund = false;
            try
            {
                error = ICommute.GetRedunServers(server, out leaderServer, out outputRedundantServer);

                if (!string.IsNullOrEmpty(leaderServer) && !string.IsNullOrEmpty(outputRedundantServer))
                {
                    redundServer = outputRedundantServer.Split(',').ToList();
                }
                if (redundServer.Count() > 0)
                {
                    isRedund = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceError, "ERROR" + ex.Message, "ERROR");
            }
        }
        /// <summary>
        /// Returns the comma-separated list split into an array and discards err. An empty string
        /// yields one empty element; a null result or any failure is caught, and the method returns
        /// an empty array.
        /// </summary>
        public string[] GetConfiguredServers()
        {
            Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
            string err = "";
            try
            {
                string configservers = this.ICommute.GetConfiguredServerList(out err);
                Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceInfo, "configservers:" + configservers, "INFO");
                Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
                return configservers.Split(',');
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceError, "ERROR" + ex.Message, "ERROR");
            }
            return new string[] { };
        }

        /// <summary>
        /// Unlike GetConfiguredServers, this returns null both for an empty or null list and on
        /// failure, so callers must check for null.
        /// </summary>
        public string[] GetBroadcastServers()
        {
            Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
            try
            {
                string broadcastservers = this.ICommute.GetBroadcastServerList();
                if (!string.IsNullOrEmpty(broadcastservers))
                {
                    Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceInfo, "broadcastservers:" + broadcastservers, "INFO");
                    Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
                    return broadcastservers.Split(',');
                }
                return null;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceError, "ERROR" + ex.Message, "ERROR");
            }
            return null;
        }

        /// <summary>
        /// Returns the value parsed as an int. A missing value makes GetValue return null, so
        /// ToString throws; that exception, like a parse failure, is caught and gives -1. A missing
        /// key also gives -1.
        /// </summary>
        private int GetOriginalDWORDKeyValue(string originalKey)
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine)
                {
                    RegistryKey subKey = rk.OpenSubKey(m_SlmConfigKey, RegistryKeyPermissionCheck.Default);

                    if (subKey != null)
                    {
                        string originalValue = subKey.GetValue(originalKey).ToString();
                        if (null != originalValue)
                        {
                            return Int32.Parse(originalValue);
                        }
                        subKey.Close();
                    }
                }
            }
            catch (Exception)
            {
                return -1;
            }
            return -1;
        }

        /// <summary>
        /// Does the same as RollbackOriginalDWORDKeyValue, fixed to SuppressBroadcasts: -1 deletes
        /// the value, and any other number is written back.
        /// </summary>
        private void RollbackServerBroadcastKeyValue(int originalValue)
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine)
                {
                    RegistryKey subKey = rk.OpenSubKey(m_SlmConfigKey, true);

                    if (subKey != null)
                    {
                        if (originalValue != -1)
                        {
                            subKey.SetValue(m_SuppressBroadcasts, originalValue, RegistryValueKind.DWord);
                        }
                        else
                        {
                            subKey.DeleteValue(m_SuppressBroadcasts);
                            subKey.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the key writable; if the key is absent, nothing happens. Deleting a value that
        /// does not exist throws, and the empty catch absorbs it.
        /// </summary>
        private void RollbackOriginalDWORDKeyValue(string keyValue, int originalValue)
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine)
                {
                    RegistryKey subKey = rk.OpenSubKey(m_SlmConfigKey, true);

                    if (subKey != null)
                    {
                        if (originalValue != -1)
                        {
                            subKey.SetValue(keyValue, originalValue, RegistryValueKind.DWord);
                        }
                        else
                        {
                            subKey.DeleteValue(keyValue);
                            subKey.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// If the key is missing, Registry.SetValue creates the full path. True tells the getter to
        /// roll back, while any failure, such as denied write access, returns false so no rollback
        /// of this value is attempted.
        /// </summary>
        private bool DisableServerBroadcasts()
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine)
                {
                    RegistryKey subKey = rk.OpenSubKey(m_SlmConfigKey, true);

                    if (subKey != null)
                    {
                        subKey.SetValue(m_SuppressBroadcasts, 1, RegistryValueKind.DWord);
                        subKey.Close();
                        return true;
                    }
                    else
                    {
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BELNELIA\SLM\Configuration", m_SuppressBroadcasts, 1, RegistryValueKind.DWord);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Works the same way as DisableServerBroadcasts, for SearchAllBuckets.
        /// </summary>
        private bool EnableSearchAllBuckets()
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine)
                {
                    RegistryKey subKey = rk.OpenSubKey(m_SlmConfigKey, true);

                    if (subKey != null)
                    {
                        subKey.SetValue(m_SearchAllBuckets, 1, RegistryValueKind.DWord);
                        subKey.Close();
                        return true;
                    }
                    else
                    {
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BELNELIA\SLM\Configuration", m_SearchAllBuckets, 1, RegistryValueKind.DWord);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Works the same way as DisableServerBroadcasts, for IgnoreLocal; the getter ignores its
        /// result.
        /// </summary>
        private bool EnableIgnoreLocalKey()
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine)
                {
                    RegistryKey subKey = rk.OpenSubKey(m_SlmConfigKey, true);

                    if (subKey != null)
                    {
                        subKey.SetValue(m_IgnoreLocal, 1, RegistryValueKind.DWord);
                        subKey.Close();
                        return true;
                    }
                    else
                    {
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BELNELIA\SLM\Configuration", m_IgnoreLocal, 1, RegistryValueKind.DWord);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The Length check skips the unnamed default value. Order follows GetValueNames, and there
        /// is no try, so exceptions reach the getter's catch.
        /// </summary>
        private List<string> GetOriginalServers()
        {
            List<string> originalServers = new List<string>();
            using (RegistryKey rk = Registry.LocalMachine)
            {
                RegistryKey subKey = rk.OpenSubKey(@"SOFTWARE\BELNELIA\SLM\Configuration\Servers", RegistryKeyPermissionCheck.Default);

                if (subKey != null)
                {
                    foreach (string valueName in subKey.GetValueNames())
                    {
                        if (valueName.Length > 0)
                        {
                            string originalValue = subKey.GetValue(valueName).ToString();
                            originalServers.Add(originalValue);
                        }
                    }
                    subKey.Close();
                }
            }
            return originalServers;
        }
        /// <summary>
        /// Passing false lets DeleteSubKey succeed when Servers is absent. The whole list is then
        /// replaced by the single entry "1". The getter passes m_ForceServer as server, so the
        /// parameter and the written field hold the same text.
        /// </summary>
        private void SetForceServer(string server)
        {
            RegistryKey rk = Registry.LocalMachine;
            rk.DeleteSubKey(@"SOFTWARE\BELNELIA\SLM\Configuration\Servers", false);
            RegistryKey subKey = rk.CreateSubKey(@"SOFTWARE\BELNELIA\SLM\Configuration\Servers", RegistryKeyPermissionCheck.Default);
            subKey.SetValue("1", m_ForceServer, RegistryValueKind.String);
            subKey.Close();
        }

        /// <summary>
        /// Deletes and recreates Servers, numbering entries from 1: ["x","y"] becomes "1"=x and
        /// "2"=y. An empty list leaves an empty Servers subkey behind.
        /// </summary>
        private void RollbackOriginalServers(List<string> servers)
        {
            using (RegistryKey rk = Registry.LocalMachine)
            {
                rk.DeleteSubKey(@"SOFTWARE\BELNELIA\SLM\Configuration\Servers", false);
                RegistryKey subKey = rk.CreateSubKey(@"SOFTWARE\BELNELIA\SLM\Configuration\Servers", RegistryKeyPermissionCheck.Default);
                int iKeyName = 1;
                foreach (string server in servers)
                {
                    subKey.SetValue(iKeyName.ToString(), server, RegistryValueKind.String);
                    iKeyName++;
                }
                subKey.Close();
            }
        }
        private const string UNIFIED_POOL_LICENSE_NAME = "SLM_Pool";
    }
}
