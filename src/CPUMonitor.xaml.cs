/*
 * Gives the CPU widget its view model, the shared visibility state and the snap service, and hands
 * them to SnappableWindow.
 */
using Recap.Observables;
using Recap.Services;
using Recap.ViewModels;

namespace Recap
{
    /// <summary>
    /// Interaction logic for CPUMonitor.xaml
    /// </summary>
    public partial class CPUMonitor : SnappableWindow
    {
        public CPUMonitor(CpuMonitorViewModel viewModel, WindowObservable windowObservable, SnapService snapWindowService)
            : base(viewModel, windowObservable, snapWindowService)
        {
            InitializeComponent();
        }
    }
}
