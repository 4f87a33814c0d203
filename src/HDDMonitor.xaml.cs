/*
 * Gives the HDD widget its view model, the shared visibility state and the snap service, and hands
 * them to SnappableWindow.
 */
using Recap.Observables;
using Recap.Services;
using Recap.ViewModels;

namespace Recap
{
    /// <summary>
    /// Interaction logic for HDDMonitor.xaml
    /// </summary>
    public partial class HDDMonitor : SnappableWindow
    {
        public HDDMonitor(HddMonitorViewModel viewModel, WindowObservable windowObservable, SnapService snapWindowService)
            : base(viewModel, windowObservable, snapWindowService)
        {
            InitializeComponent();
        }
    }
}
