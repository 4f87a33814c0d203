using Recap.Enumerations;
using Recap.Models;
using Recap.Observables;
using Recap.Services;
using Recap.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Recap
{
    /// <summary>
    /// Interaction logic for Clock.xaml
    /// </summary>
    public partial class Clock : Window, ISnappable
    {
        private readonly ClockViewModel _viewModel;
        private readonly WindowObservable _windowObservable;
        private readonly PropertyObserver<WindowObservable> _windowObserver;
        private readonly SnapService _snapWindowService;
        private readonly GlobalCnCObservable _globals;
        private readonly ApplicationUpdateService _appUpdateService;        

        public Clock(ClockViewModel viewModel, WindowObservable windowObservable, SnapService snapWindowService, 
            GlobalCnCObservable globals, ApplicationUpdateService appUpdateService)
        {
            _viewModel = viewModel;
            DataContext = viewModel;

            _globals = globals;
            _appUpdateService = appUpdateService;

            _windowObservable = windowObservable;
            _windowObserver = new PropertyObserver<WindowObservable>(_windowObservable)
                .RegisterHandler(w => w.BringAllActiveWindowsToTop,
                    w => Dispatcher.Invoke(Activate));


            _snapWindowService = snapWindowService;
            _snapWindowService.AddProvider(this);

            MouseDown += Clock_MouseDown;
            Closing += Clock_Closing;

            InitializeComponent();
        }

        public bool HasRendered { get; set; }

        private void Clock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the drag starts only for a left
            // press.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void Clock_Closing(object sender, CancelEventArgs e)
        {
            _snapWindowService.RemoveProvider(this);
            _windowObserver?.UnregisterAllHandlers();
            // Closing handlers run before the window is gone, so the snap service and the observer
            // stop referring to this window before it is torn down; without this the snap service
            // keeps a closed window as a provider.
            _viewModel?.Dispose();
        }

        private void Update_Click(object sender, MouseButtonEventArgs e)
        {
            // Left press installs the pending update now; right press only marks the app as up to
            // date, which dismisses the icon without updating.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _appUpdateService.UpdateNow();
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                _globals.UpdateStatus = UpdateStatusType.AppIsUpToDate;
            }
        }

        /// <summary>
        /// Explicit implementations forward to the Window's own position and LocationChanged so the
        /// snap service can read and move it.
        /// </summary>
        double ISnappable.Left { get => Left; set => Left = value; }
        double ISnappable.Top { get => Top; set => Top = value; }
        event EventHandler ISnappable.LocationChanged { add => LocationChanged += value; remove => LocationChanged -= value; }
    }
}
