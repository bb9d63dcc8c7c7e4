namespace TorroVik.Interfaces
{
    /// <summary>
    /// Locates where a tool is installed from its path reference
    /// </summary>
    public interface IFileIO
    {
        void GetSoftwareDirectoryLocation(string pathref);
        string InstallPath { get; set; }
        string CommandOption { get; set; }
    }
}
