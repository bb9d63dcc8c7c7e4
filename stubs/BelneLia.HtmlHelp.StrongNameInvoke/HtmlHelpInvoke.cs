// Stand-in for the maker's help library BelneLia.HtmlHelp.StrongNameInvoke.dll, which
// TorroVik's HtmlHelp loads by path from the product's help folder. It is not a help viewer:
// it prints what it is asked to show, and when it is closed.
using System;

namespace BelneLia.HtmlHelp.StrongNameInvoke
{
    public class HtmlHelpInvoke
    {
        public void HtmlHelpInitWrap(string productTitle, string productVersion, string appVersion, string landingPagePath, string helpTitle, string helpExtractExePath, bool option)
        {
            Console.WriteLine("Help for " + productTitle + " " + productVersion + " (application " + appVersion + "), extracted by " + helpExtractExePath);
        }

        public void HtmlHelpDisplayTopicWrap(string topic)
        {
            Console.WriteLine("Help topic: " + topic);
        }

        public void HtmlHelpCloseWrap()
        {
            Console.WriteLine("Help closed");
        }
    }
}
