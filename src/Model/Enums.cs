/*
 * Two enumerations: an install availability state, and a choice among app-data, registry and
 * Windows-file storage.
 */
using BelneLia.SLM.SLMDashboardInfo;
using Microsoft.Win32;

namespace TorroVik.Model
{
    public enum AvailabilityType
    {
        NotAvailable = 0,
        Installed = 1,
        Uninstalled = 2
    }

    public enum StorageLocation
    {
        ServerFromAppData,
        Registry,
        WindowsFile
    }
}
