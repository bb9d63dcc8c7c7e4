/*
 * Exercises Configurator against the machine registry: the DisableUserView option read by
 * LoadOptionsFromRegistry, and how GetServerObject treats a server that answers, one already
 * listed and one that cannot be found.
 */
using Microsoft.Win32;
using TorroVik.Model;
using TorroVik.Service;
using Xunit;

namespace TorroVik.Tests
{
    public class ConfiguratorTests
    {
        [Fact]
        public void DisableUserViewFollowsTheRegistryOption()
        {
            var configurator = new Configurator();
            configurator.LoadOptionsFromRegistry();
            // The test expects the options key not to exist yet, so the option starts out null
            // rather than false.
            Assert.Null(configurator.DisableUserView);

            RegistryKey options = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BelneLia\SLM\TorroVik");

            // 1 reads back as true and 0 as false, each after a fresh LoadOptionsFromRegistry
            // call, so the value is read again on each load.
            options.SetValue("DisableUserView", 1);
            configurator.LoadOptionsFromRegistry();
            Assert.True(configurator.DisableUserView);

            options.SetValue("DisableUserView", 0);
            configurator.LoadOptionsFromRegistry();
            Assert.False(configurator.DisableUserView);
        }

        [Fact]
        public void GetServerObjectTakesAnAnsweringServerOnce()
        {
            var configurator = new Configurator();

            Server server = configurator.GetServerObject("localhost");
            Assert.Equal("localhost", server.Name);
            Assert.Equal(StorageLocation.Registry, server.StorageType);

            configurator.ServerList.Add(server);
            // Once the server is in ServerList, a second lookup of the same name yields null, as
            // does a name that cannot resolve.
            Assert.Null(configurator.GetServerObject("localhost"));
            Assert.Null(configurator.GetServerObject("no-such-server.invalid"));
        }
    }
}
