/*
 * Builds the main window from the configurator. It adds one button per configured tool and a
 * server list merged from the configured and broadcast servers, and it can hide the usage grid.
 * One configurator, one server-info object and one help object exist per window, and all the
 * handlers share them. On close, an open help window is closed and the server-info object is
 * released.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorroVik.Core;
using TorroVik.Interfaces;
using TorroVik.Model;
using TorroVik.Service;

namespace TorroVik
{
    public partial class MainWindow : Window
    {
        private readonly IConfigurator _configurator = new Configurator();
        private readonly SecServerInfo _secServerInfo = new SecServerInfo();
        private readonly HtmlHelp _htmlHelp = new HtmlHelp();

        public MainWindow()
        {
            InitializeComponent();

            // Configuration is loaded before the code below reads ToolItems, ServerList and
            // DisableUserView.
            _configurator.LoadConfiguration();
            _configurator.LoadServerItems();
            _configurator.LoadOptionsFromRegistry();

            // The foreach casts each item to Tool, which throws if ToolItems holds another
            // IModelBase type. The Tool is stored in Tag so Tool_Click can get it back.
            foreach (Tool tool in _configurator.ToolItems)
            {
                var button = new Button
                {
                    Content = tool.Title + "\n" + tool.ToolDesc,
                    ToolTip = tool.ToolTip,
                    IsEnabled = tool.Availability != AvailabilityType.NotAvailable,
                    Tag = tool,
                    Margin = new Thickness(0, 0, 0, 5)
                };
                button.Click += Tool_Click;
                ToolPanel.Children.Add(button);
            }

            // A null array from either source becomes empty and adds no servers. Configured names
            // come before broadcast names, and a name in both lists is looked up twice.
            var names = (_secServerInfo.GetConfiguredServers() ?? new string[0]).Concat(_secServerInfo.GetBroadcastServers() ?? new string[0]);
            foreach (string name in names)
            {
                Server server = _configurator.GetServerObject(name);
                if (server != null)
                    _configurator.ServerList.Add(server);
            }
            ServerListBox.ItemsSource = _configurator.ServerList;

            // Only an explicit true hides the grid, so null or false leaves it shown.
            if (_configurator.DisableUserView == true)
                UsageGrid.Visibility = Visibility.Collapsed;
        }

        private void Tool_Click(object sender, RoutedEventArgs e)
        {
            new JobService().OpenTool((Tool)((Button)sender).Tag);
        }

        private void AddServer_Click(object sender, RoutedEventArgs e)
        {
            string address = ServerAddress.Text.Trim();
            Server server = _configurator.GetServerObject(address);
            if (server == null)
            {
                MessageBox.Show("The server " + address + " was not found or is already listed.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            _configurator.ServerList.Add(server);
            // Refresh is needed because the bound List<T> raises no change notification when an
            // item is added.
            ServerListBox.Items.Refresh();
            _configurator.SaveServertoUserConfig(address);
        }

        private void ServerListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(ServerListBox.SelectedItem is Server server))
                return;
            bool isRedund = false;
            string leaderServer = "", error = "";
            var redundServers = new List<string>();
            // Results come back through ref arguments. Any non-empty error replaces the leader and
            // redundant-server text.
            _secServerInfo.GetRedundantServerList(server.Address, ref isRedund, ref leaderServer, ref redundServers, ref error);
            ServerInfo.Text = string.IsNullOrEmpty(error)
                ? "Leader: " + leaderServer + "; redundant servers: " + string.Join(", ", redundServers)
                : error;
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            if (!_htmlHelp.OpenHelpTopic())
                MessageBox.Show(_htmlHelp.GetHelpError(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            if (_htmlHelp.IsHelpAccessed())
                _htmlHelp.CloseHelpWindow();
            _secServerInfo.Release();
        }
    }
}
