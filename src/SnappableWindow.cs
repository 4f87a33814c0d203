/*
 * Base for the widget windows. The constructor sets the view model as DataContext, subscribes
 * Activate to BringAllActiveWindowsToTop and registers the window with SnapService. Closing undoes
 * each of these steps.
 */
using Recap.Observables;
using Recap.Services;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Recap
{
    /// <summary>
    /// What every widget window does: it shows its view model, drags with the left button, snaps
    /// through the snap service and comes to the top on BringAllActiveWindowsToTop.
    /// </summary>
    public class SnappableWindow : Window, ISnappable
    {
        private readonly IDisposable _viewModel;
        private readonly PropertyObserver<WindowObservable> _windowObserver;
        private readonly SnapService _snapWindowService;

        /// <summary>
        /// Subclasses call InitializeComponent after this constructor has run.
        /// </summary>
        protected SnappableWindow(IDisposable viewModel, WindowObservable windowObservable, SnapService snapWindowService)
        {
            _viewModel = viewModel;
            DataContext = viewModel;

            _windowObserver = new PropertyObserver<WindowObservable>(windowObservable)
                .RegisterHandler(w => w.BringAllActiveWindowsToTop,
                    w => Dispatcher.Invoke(Activate));

            _snapWindowService = snapWindowService;
            // Registering here subscribes to LocationChanged from the start. SnapService still
            // skips the window until HasRendered is true.
            _snapWindowService.AddProvider(this);

            MouseDown += Window_MouseDown;
            Closing += Window_Closing;
        }

        /// <summary>
        /// App sets this on ContentRendered.
        /// </summary>
        public bool HasRendered { get; set; }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Unregisters from the snap service and the observer, then disposes the view model, so a
        /// closed window gets no more snaps or Activate calls.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _snapWindowService.RemoveProvider(this);
            _windowObserver?.UnregisterAllHandlers();
            _viewModel?.Dispose();
        }

        /// <summary>
        /// These map ISnappable onto the Window's own Left, Top and LocationChanged.
        /// </summary>
        double ISnappable.Left { get => Left; set => Left = value; }
        double ISnappable.Top { get => Top; set => Top = value; }
        event EventHandler ISnappable.LocationChanged { add => LocationChanged += value; remove => LocationChanged -= value; }
    }
}
