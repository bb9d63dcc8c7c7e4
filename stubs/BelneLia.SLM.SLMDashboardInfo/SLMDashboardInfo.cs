// Stand-in for the maker's BelneLia.SLM.SLMDashboardInfo assembly, which is not in this
// repository: only the members TorroVik uses (its trace switch and the license usage rows).
using System;
using System.Diagnostics;

namespace BelneLia.SLM.SLMDashboardInfo
{
    public static class LicenseTraceListener
    {
        public static readonly TraceSwitch TraceSwitch = new TraceSwitch("LicenseTraceSwitch", "SLM license trace level");
    }

    /// <summary>
    /// One row of license usage: who holds which license, and since when.
    /// </summary>
    public class LicenseUsageInfo
    {
        public string User { get; set; }
        public string HostName { get; set; }
        public string LicenseName { get; set; }
        public string ProductName { get; set; }
        public string Bucket { get; set; }
        public int LicensesInUse { get; set; }
        public int Tokens { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime LicenseStartTime => StartTime;
        public string Commuted { get; set; }
    }
}
