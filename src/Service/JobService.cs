/*
 * Serialises file reads, file writes and tool launches across processes with a named system
 * semaphore, and starts tools as executables, as HTML applications through mshta.exe, or as the
 * alert configuration dialog. The semaphore name is fixed in the constructor from the type that
 * created the instance: instances made by MainWindow share one semaphore, instances made anywhere
 * else share another. Each public method opens or creates the semaphore, waits on it, does its
 * work, releases it and closes its handle, so nothing is held between calls. Read and write
 * failures are traced and reported through the return value rather than thrown.
 */
using System.Threading;
using System.IO;
using System;
using System.Linq;
using System.Windows.Forms;
using BelneLia.SLM.SLMDashboardInfo;
using BelneLia.SLM.SLMAlert;
using System.Diagnostics;
using TorroVik.Model;

namespace TorroVik.Service
{
    public class JobService
    {
        /// <summary>
        /// Name used by every caller other than MainWindow.
        /// </summary>
        private readonly string _semaphoreName = "SemaphoreReader";

        public JobService()
        {
            // Looks one frame up the call stack for the type whose code called this constructor; a
            // helper method in between would make the helper's type the one checked.
            Type callingClass = new StackFrame(1).GetMethod().DeclaringType;
            if (typeof(MainWindow).Equals(callingClass))
                _semaphoreName = "SemaphoreProcessor";
        }

        public string GetFileData(string path)
        {
            System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
            Semaphore semaphore = null;
            string data = string.Empty;
            try
            {
                semaphore = GetSemaphore();
                // Blocks until a slot is free; with an initial count of 1 only one holder proceeds
                // at a time.
                semaphore.WaitOne();
                try
                {
                    // FileShare.ReadWrite lets the read succeed while another handle has the file
                    // open for writing.
                    using (StreamReader sreader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        data = sreader.ReadToEnd();
                }
                finally
                {
                    // Released in an inner finally so the slot is returned even when the read
                    // throws.
                    semaphore.Release();
                }
            }
            catch (Exception ex)
            {
                // A missing file, a failed wait or a null semaphore all end here, and the caller
                // gets an empty string.
                System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceError, ex, "ERROR");
            }
            finally
            {
                if (semaphore != null)
                    semaphore.Close();
            }
            System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
            return data;
        }

        public bool SaveFile(string text, string path)
        {
            System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
            Semaphore semaphore = null;
            try
            {
                semaphore = this.GetSemaphore();
                semaphore.WaitOne();
                try
                {
                    // Creates the file or replaces its whole content; its folder must already
                    // exist.
                    File.WriteAllText(path, text);
                }
                finally
                {
                    semaphore.Release();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceError, ex, "ERROR");
                // False tells the caller the write did not happen; the error itself is only
                // traced.
                return false;
            }
            finally
            {
                if (semaphore != null)
                    semaphore.Close();
            }
            System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
            return true;
        }

        /// <summary>
        /// Opens the named semaphore if it exists, otherwise creates it with one free slot out of a
        /// maximum of 64, so it acts as a lock shared by every process using the same name. Returns
        /// null when both steps fail.
        /// </summary>
        private Semaphore GetSemaphore()
        {
            Semaphore semaphore = null;

            var newSemaphore = true;
            try
            {
                // False means no semaphore of that name exists yet; other failures such as access
                // denied are traced and also lead to creating one.
                if (Semaphore.TryOpenExisting(_semaphoreName, out semaphore))
                {
                    newSemaphore = false;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceInfo, ex, "INFO");
            }

            try
            {

                if (newSemaphore)
                    semaphore = new Semaphore(1, 64, _semaphoreName);

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceError, ex, "ERROR");
            }

            return semaphore;
        }

        public bool OpenTool(Tool tool)
        {
            System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
            bool open = false;

            Semaphore semaphore = this.GetSemaphore();

            // Held for the whole launch, and for the configuration wizard until it exits, so other
            // users of the same name wait that long.
            semaphore.WaitOne();

            // The DynamicBinding reference, which LocatorService turns into a command option, goes
            // to the dialog branch below.
            if (tool.PathRef != "DynamicBinding\\")
            {
                string executableName = Path.GetFileNameWithoutExtension(tool.ExecutionCommand);

                // A tool already running is not started again, and the method then returns false.
                if (!tool.IsRunning)
                {
                    try
                    {
                        // Any command ending in exe, in any case, is started directly; other
                        // commands start only when the tool is an HTML application.
                        if (tool.ExecutionCommand.EndsWith("exe", StringComparison.CurrentCultureIgnoreCase))
                        {
                            tool.ProcessRunning = Process.Start(tool.ExecutionCommand);
                            open = true;
                        }
                        else if (tool.IsHta)
                        {
                            // The path is quoted so mshta.exe receives it as one argument even
                            // when it contains spaces.
                            var startinfo = new ProcessStartInfo
                            {
                                Arguments = "\"" + tool.ExecutionCommand + "\"",
                                CreateNoWindow = true,
                                UseShellExecute = false,
                                FileName = "mshta.exe"
                            };
                            tool.ProcessRunning = Process.Start(startinfo);
                            open = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Launch failures are shown to the user and the method returns false.
                        MessageBox.Show("Could not open " + tool.Title + ". Please close the application and retry again.", "ixreRio SLM License Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // Blocks until the process stored in ProcessRunning exits, which may be one
                // started earlier when the tool was already running.
                if (executableName != null && executableName.Equals("SLMConfigWizard", StringComparison.CurrentCultureIgnoreCase))
                {
                    tool.ProcessRunning?.WaitForExit();
                }
            }
            else
            {
                AlertConfig alert = new AlertConfig();
                // Modal, so the method returns only after the dialog closes.
                alert.ShowDialog();
                open = true;
            }
            semaphore.Release();
            semaphore.Close();
            System.Diagnostics.Trace.WriteLineIf(LicenseTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
            return open;
        }

        /// <summary>
        /// Waits for the process to run by looking for a window with the specified window text.
        /// </summary>
        /// <param name="exePath"></param>
        /// <param name="winText"></param>
        /// <returns></returns>
        private Process TriggerProcessWithWindowSpec(string exePath, string winText, int timeout = 5000)
        {
            //Assuming exePath has current directory.

            // Get all processes.
            var orgProcs = Process.GetProcesses();
            // Ids of processes present before the launch, so the search below matches only
            // processes started afterwards.
            System.Collections.Generic.HashSet<int> hashOrigProcIds = new System.Collections.Generic.HashSet<int>();
            foreach (var p in orgProcs)
            {
                hashOrigProcIds.Add(p.Id);
            }

            Process triggeredProc = null;
            try
            {
                // Process start.
                var procStart = Process.Start(exePath);

                // Check periodically for the process for the specified timeout duration.
                int timeElapsed = 0;
                int interval = 200;
                // Polls every 200 ms until a match is found or the timeout passes; the default
                // 5000 ms allows 25 polls.
                while (triggeredProc == null && timeElapsed < timeout)
                {
                    var task = new System.Threading.Tasks.Task(() =>
                    {
                        System.Threading.Thread.Sleep(interval);
                    });
                    task.Start();
                    task.Wait();

                    // Any new process counts, not only the one just started, as long as its main
                    // window title contains winText.
                    triggeredProc = Process.GetProcesses().FirstOrDefault(p =>
                                    !hashOrigProcIds.Contains(p.Id) &&
                                    !string.IsNullOrWhiteSpace(p.MainWindowTitle) &&
                                    p.MainWindowTitle.Contains(winText));
                    timeElapsed += interval;
                }
            }
            catch { } //Any problem in starting the new process.

            // Null when the timeout passed or starting the process threw.
            return triggeredProc;
        }
    }

}
