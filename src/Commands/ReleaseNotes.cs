using System.Diagnostics;

namespace Recap.Commands
{
    /// <summary>
    /// Opens the release notes in the default browser.
    /// </summary>
    public class ReleaseNotes : AlwaysExecutableCommand
    {
        public override void Execute(object parameter)
        {
            Process.Start($"{Program.WebsiteBaseUrl}Products/Recap/ReleaseNotes");
        }
    }
}
