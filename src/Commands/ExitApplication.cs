/*
 * Saves the settings before shutting down, so changes made since the last periodic save are kept.
 */
using System.Windows;

namespace Recap.Commands
{
    public class ExitApplication : AlwaysExecutableCommand
    {
        private readonly ApplicationSettings _settings;

        public ExitApplication(ApplicationSettings settings)
        {
            _settings = settings;
        }

        public override void Execute(object parameter)
        {
            _settings.Save();
            Application.Current.Shutdown();
        }
    }
}
