namespace TorroVik.Model
{
    /// <summary>
    /// Item of the lists the Configurator binds: a tool or a server
    /// </summary>
    public interface IModelBase
    {
    }
}
