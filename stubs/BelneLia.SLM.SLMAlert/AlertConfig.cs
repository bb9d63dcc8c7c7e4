// Stand-in for the maker's BelneLia.SLM.SLMAlert assembly, which is not in this repository:
// a plain, empty "Configure Alerts" dialog in place of the real alert settings.
using System.Windows.Forms;

namespace BelneLia.SLM.SLMAlert
{
    public class AlertConfig : Form
    {
        public AlertConfig()
        {
            Text = "Configure Alerts";
        }
    }
}
