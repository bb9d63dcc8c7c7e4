using System;
using System.Diagnostics;

namespace TorroVik.Model
{
    /// <summary>
    /// Licensing tool listed in Config\SLMtoolsconfig.xml
    /// </summary>
    public class Tool : IModelBase
    {
        public string Title { get; set; }
        public string PathRef { get; set; }
        public string ExePath { get; set; }
        public string IconInfo { get; set; }
        public string ToolTip { get; set; }
        public string ToolDesc { get; set; }
        public string ExecutionCommand { get; set; }
        public AvailabilityType Availability { get; set; }
        public Process ProcessRunning { get; set; }

        /// <summary>
        /// true while the process started for this tool has not exited
        /// </summary>
        public bool IsRunning
        {
            get { return ProcessRunning != null && !ProcessRunning.HasExited; }
        }

        /// <summary>
        /// true when the tool is an HTML application, opened through mshta
        /// </summary>
        public bool IsHta
        {
            get { return ExecutionCommand != null && ExecutionCommand.EndsWith(".hta", StringComparison.CurrentCultureIgnoreCase); }
        }
    }
}
