using System.Windows;

namespace TorroVik
{
    public partial class App : Application
    {
    }
}
