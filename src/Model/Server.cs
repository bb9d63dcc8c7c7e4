namespace TorroVik.Model
{
    /// <summary>
    /// License server, or the local license file
    /// </summary>
    public class Server : IModelBase
    {
        public string Address { get; set; }
        public string Name { get; set; }
        public StorageLocation StorageType { get; set; }
        public string[] RedundantServers { get; set; }
    }
}
