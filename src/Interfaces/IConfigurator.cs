/*
 * Declares the configuration contract for the tools, servers and options of the License Manager:
 * it loads them, looks up servers by name, and saves server addresses that the user adds.
 */
using System.Collections.Generic;
using TorroVik.Model;

namespace TorroVik.Interfaces
{
    /// <summary>
    /// Tools, servers and options of the License Manager
    /// </summary>
    public interface IConfigurator
    {
        void LoadConfiguration();
        void LoadServerItems();
        void LoadOptionsFromRegistry();
        List<IModelBase> ToolItems { get; }
        List<IModelBase> ServerList { get; }
        /// <summary>
        /// A nullable flag, so null can differ from an explicit false.
        /// </summary>
        bool? DisableUserView { get; set; }
        Server GetServerObject(string serverName);
        void SaveServertoUserConfig(string address);
    }
}
