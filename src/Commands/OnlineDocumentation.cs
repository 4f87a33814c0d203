using System.Diagnostics;

namespace Recap.Commands
{
    /// <summary>
    /// Opens the online documentation in the default browser.
    /// </summary>
    public class OnlineDocumentation : AlwaysExecutableCommand
    {
        public override void Execute(object parameter)
        {
            Process.Start($"{Program.WebsiteBaseUrl}Products/Recap/Documentation");
        }
    }
}
