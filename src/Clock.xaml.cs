/*
 * A clock window that hands its view model, window observable and snap service to the
 * SnappableWindow base, and keeps the shared global state and update service for one mouse
 * handler: a left click starts an update, and a right click marks the app as up to date.
 */
using Recap.Enumerations;
using Recap.Observables;
using Recap.Services;
using Recap.ViewModels;
using System.Windows.Input;

namespace Recap
{
    /// <summary>
    /// Interaction logic for Clock.xaml
    /// </summary>
    public partial class Clock : SnappableWindow
    {
        private readonly GlobalCnCObservable _globals;
        private readonly ApplicationUpdateService _appUpdateService;        

        public Clock(ClockViewModel viewModel, WindowObservable windowObservable, SnapService snapWindowService, 
            GlobalCnCObservable globals, ApplicationUpdateService appUpdateService)
            : base(viewModel, windowObservable, snapWindowService)
        {
            _globals = globals;
            _appUpdateService = appUpdateService;

            InitializeComponent();
        }

        private void Update_Click(object sender, MouseButtonEventArgs e)
        {
            // If both buttons are held, the left button is checked first and wins.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _appUpdateService.UpdateNow();
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                // This only changes the shared status value and never calls the update service.
                _globals.UpdateStatus = UpdateStatusType.AppIsUpToDate;
            }
        }
    }
}
