using Recap.Observables;

namespace Recap.Commands
{
    /// <summary>
    /// Opens the control panel; when it is open already, this brings every window to the top.
    /// </summary>
    public class LaunchControlPanel : AlwaysExecutableCommand
    {
        private readonly WindowObservable _windowObservable;

        public LaunchControlPanel(WindowObservable windowObservable)
        {
            _windowObservable = windowObservable;
        }

        public override void Execute(object parameter)
        {
            _windowObservable.ControlPanelIsVisible = true;
        }
    }
}
