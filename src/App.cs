/*
 * Starts the program's interface: it shows the splash, puts an icon with a menu in the tray, and
 * opens or closes the Clock, CPU and HDD widgets whenever a WindowObservable visibility flag
 * changes. Each flag change runs ShowOrClose on the UI thread. ShowOrClose looks in _openWindows
 * so that each widget is opened only once and can be closed. A widget's Closed event removes it
 * from that map, so a later show resolves a new one. The widget settings supply each window's
 * start position and record its moves, and an EventDistributor job saves them on its five-second
 * bucket.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using Recap.Observables;
using Recap.Services;
using Serilog;
using Forms = System.Windows.Forms;

namespace Recap
{
    /// <summary>
    /// Shows the splash, puts up the tray menu, opens and closes the widgets as WindowObservable
    /// says, and saves the settings every five seconds.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Forwards to the logger that Program holds.
        /// </summary>
        public static ILogger Log => Program.Log;

        /// <summary>
        /// The open widget of each window type; a closed one leaves, so it is opened anew.
        /// </summary>
        private readonly Dictionary<Type, Window> _openWindows = new Dictionary<Type, Window>();
        private PropertyObserver<WindowObservable> _windowObserver;
        private Forms.NotifyIcon _notifyIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = ServiceLocator.Default;
            var settings = container.Resolve<ApplicationSettings>();
            var windowObservable = container.Resolve<WindowObservable>();

            container.Resolve<Splash>().Show();
            _notifyIcon = CreateNotifyIcon();

            // Each handler gets the observable itself and reads its flag from it, and each widget
            // is paired with its own settings section.
            _windowObserver = new PropertyObserver<WindowObservable>(windowObservable)
                .RegisterHandler(w => w.ClockIsVisible, w => ShowOrClose<Clock>(w.ClockIsVisible, settings.Clock))
                .RegisterHandler(w => w.CpuMonitorIsVisible, w => ShowOrClose<CPUMonitor>(w.CpuMonitorIsVisible, settings.CPUMonitor))
                .RegisterHandler(w => w.HddMonitorIsVisible, w => ShowOrClose<HDDMonitor>(w.HddMonitorIsVisible, settings.HDDMonitor))
                .RegisterHandler(w => w.ControlPanelIsVisible, w =>
                {
                    // Only a true flag opens the panel; the panel clears the flag itself when it
                    // closes.
                    if (w.ControlPanelIsVisible)
                    {
                        Dispatcher.Invoke(() => container.Resolve<ControlPanel>().Show());
                    }
                });

            // WindowObservable starts with the settings' values, so the widgets visible at start
            // are opened here.
            ShowOrClose<Clock>(windowObservable.ClockIsVisible, settings.Clock);
            ShowOrClose<CPUMonitor>(windowObservable.CpuMonitorIsVisible, settings.CPUMonitor);
            ShowOrClose<HDDMonitor>(windowObservable.HddMonitorIsVisible, settings.HDDMonitor);

            // Save writes the file only when something changed.
            container.Resolve<EventDistributor>().Register("SaveSettings", EventDistributorFrequency._5s, settings.Save);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Disposing the icon takes it out of the tray, so it does not stay behind after exit.
            _notifyIcon.Dispose();
            base.OnExit(e);
        }

        private Forms.NotifyIcon CreateNotifyIcon()
        {
            // Builds a click handler that resolves the named command when clicked and runs it with
            // a null parameter.
            EventHandler Run(NamedIocTypes command) => (sender, args) => ServiceLocator.Default.Resolve<ICommand>(command).Execute(null);

            var menu = new Forms.ContextMenuStrip();
            menu.Items.Add("Control Panel", null, Run(NamedIocTypes.LaunchControlPanel));
            menu.Items.Add("Release Notes", null, Run(NamedIocTypes.ReleaseNotes));
            menu.Items.Add("Online Documentation", null, Run(NamedIocTypes.OnlineDocumentation));
            menu.Items.Add("Exit", null, Run(NamedIocTypes.ExitApplication));

            var notifyIcon = new Forms.NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = ResourceAssembly.GetName().Name,
                ContextMenuStrip = menu,
                Visible = true
            };
            // A double-click on the icon does what the Control Panel menu item does.
            notifyIcon.DoubleClick += Run(NamedIocTypes.LaunchControlPanel);
            return notifyIcon;
        }

        private void ShowOrClose<T>(bool isVisible, ApplicationSettings.ViewSettings viewSettings) where T : SnappableWindow
        {
            // Property changes may be raised on any thread, and Invoke runs this body on the
            // application's dispatcher thread, where the windows and _openWindows are used.
            Dispatcher.Invoke(() =>
            {
                _openWindows.TryGetValue(typeof(T), out var window);
                if (!isVisible)
                {
                    // A hidden widget that is not open is left alone. An open one is closed, and
                    // its Closed handler drops it from the map.
                    window?.Close();
                }
                else if (window == null)
                {
                    _openWindows[typeof(T)] = OpenWidget<T>(viewSettings);
                }
            });
        }

        /// <summary>
        /// Opens the widget where its settings place it for the current display layout, else
        /// where Windows places it, and stores each move.
        /// </summary>
        private T OpenWidget<T>(ApplicationSettings.ViewSettings viewSettings) where T : SnappableWindow
        {
            var window = ServiceLocator.Default.Resolve<T>();
            var location = viewSettings.GetLocation();
            if (location.HasValue)
            {
                // Without Manual, WPF places the window itself instead of using Left and Top.
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = location.Value.X;
                window.Top = location.Value.Y;
            }
            // Every move is written back to the settings, including a snap made by SnapService.
            window.LocationChanged += (sender, args) => viewSettings.SetLocation(window.Left, window.Top);
            // SnapService ignores a window until this is set, so a window is not snapped before it
            // has been drawn.
            window.ContentRendered += (sender, args) => window.HasRendered = true;
            window.Closed += (sender, args) => _openWindows.Remove(typeof(T));
            window.Show();
            return window;
        }
    }
}
