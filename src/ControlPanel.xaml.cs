/*
 * Holds the control panel window. It comes to the front when BringAllActiveWindowsToTop changes,
 * and when it closes it drops its observer and clears ControlPanelIsVisible. It also passes the
 * update-check button to the view model.
 */
using System.ComponentModel;
using System.Windows;
using Recap.Observables;
using Recap.ViewModels;

namespace Recap
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : Window
    {
        private readonly ControlPanelViewModel _viewModel;
        private readonly WindowObservable _windowObservable;
        private readonly PropertyObserver<WindowObservable> _windowObserver;

        public ControlPanel(ControlPanelViewModel viewModel, WindowObservable windowObservable)
        {
            _viewModel = viewModel;
            DataContext = viewModel;

            _windowObservable = windowObservable;
            // Activate must run on this window's dispatcher, because the change may be raised on
            // another thread.
            _windowObserver = new PropertyObserver<WindowObservable>(_windowObservable)
                .RegisterHandler(w => w.BringAllActiveWindowsToTop,
                    w => Dispatcher.Invoke(Activate));

            Closing += ControlPanel_Closing;

            InitializeComponent();
        }

        /// <summary>
        /// Clearing the flag lets the next launch set it back to true and raise the change that App
        /// uses to open the panel again.
        /// </summary>
        private void ControlPanel_Closing(object sender, CancelEventArgs e)
        {
            _windowObserver.UnregisterAllHandlers();
            _windowObservable.ControlPanelIsVisible = false;
        }

        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            // The service allows one manual check per four hours.
            _viewModel.CheckForUpdatesNow();
        }
    }
}
