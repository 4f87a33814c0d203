/*
 * Entry point that builds static shared state and a Stashbox container, then runs the WPF App.
 * Bootstrap creates the data folder and computes a key for the current screen arrangement. It then
 * loads the settings and ties them to that key, sets up Serilog with a level that follows the
 * LogEventLevel setting, and registers services, view models and windows. A display-settings event
 * recomputes the key whenever monitors change, and the settings use it to choose stored window
 * positions.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Recap.Commands;
using Recap.Observables;
using Recap.Services;
using Recap.ViewModels;
using Serilog;
using Serilog.Core;
using Stashbox;

namespace Recap
{
    internal class Program
    {
        public static string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
            , System.Windows.Application.ResourceAssembly.GetName().Name);

        public static string WebsiteBaseUrl = "http://vendor-site.example/";

        public static DisplayLayoutObservable DisplayLayout;
        public static ApplicationSettings Settings;
        public static Logger Log;

        private static LoggingLevelSwitch _levelSwitch;
        private static PropertyObserver<ApplicationSettings> _settingsObserver;
        private static ScreenGeometryService _screenGeometryService;
        private static GlobalCnCObservable _global;
        private static ApplicationUpdateService _applicationUpdateService;

        [STAThread]
        private static void Main()
        {
            ServiceLocator.Default = Bootstrap(false);
            Log.Information("App Startup");
            RunApplication();
        }

        private static void RunApplication()
        {
            try
            {
                // OnExplicitShutdown keeps the application running after windows close until
                // Shutdown is called.
                var application = new App {ShutdownMode = ShutdownMode.OnExplicitShutdown};
                application.Run();
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unhandled exception in RunApplication");
                throw;
            }
        }

        /// <summary>
        /// Sorting by left, top, width and height makes one arrangement always give the same
        /// string, e.g. 1920x1080 at 0,0 and 1280x1024 at 1920,0 give
        /// 1920x1080@0x0,1280x1024@1920x0.
        /// </summary>
        private static void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            _screenGeometryService.RefreshScreens();
            DisplayLayout.Key = _screenGeometryService.Screens
                .OrderBy(s => s.Bounds.Left)
                .ThenBy(s => s.Bounds.Top)
                .ThenBy(s => s.Bounds.Width)
                .ThenBy(s => s.Bounds.Height)
                .Select(s => $"{s.Bounds.Width}x{s.Bounds.Height}@{s.Bounds.Left}x{s.Bounds.Top}")
                .Aggregate((a, b) => $"{a},{b}");
        }

        public static StashboxContainer Bootstrap(bool isInDesignMode)
        {
            if (!Directory.Exists(DataFolder))
            {
                Directory.CreateDirectory(DataFolder);
            }
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            DisplayLayout = new DisplayLayoutObservable();
            _screenGeometryService = new ScreenGeometryService();
            // Called directly once so DisplayLayout.Key is set before Settings.Initialize copies
            // it.
            SystemEvents_DisplaySettingsChanged(null, null);

            // Loaded before the logger is built, because the level switch below starts from
            // Settings.LogEventLevel.
            Settings = ApplicationSettings.Load();
            Settings.Initialize(DisplayLayout);
            var c = new StashboxContainer();
            c.RegisterInstance(c);
            c.RegisterInstance(_screenGeometryService);
            c.RegisterInstance(DisplayLayout);
            c.RegisterInstance(Settings);
            
            c.Register<WindowObservable>(x => x.WithSingletonLifetime());
            c.Register<ApplicationUpdateService>(x => x.WithSingletonLifetime());
            c.Register<GlobalCnCObservable>(x => x.WithSingletonLifetime());

            c.Register<ICommand, ExitApplication>(x => x.WithName(NamedIocTypes.ExitApplication));
            c.Register<ICommand, LaunchControlPanel>(x => x.WithName(NamedIocTypes.LaunchControlPanel));
            c.Register<ICommand, ReleaseNotes>(x => x.WithName(NamedIocTypes.ReleaseNotes));
            c.Register<ICommand, OnlineDocumentation>(x => x.WithName(NamedIocTypes.OnlineDocumentation));
            c.Register<EventDistributor>(x => x.WithSingletonLifetime());

            c.Register<SnapService>(x => x.WithSingletonLifetime());

            c.Register<CpuUtilities>(x => x.WithSingletonLifetime());
            c.Register<MemoryUtilities>(x => x.WithSingletonLifetime());
            c.Register<HddUtilities>(x => x.WithSingletonLifetime());


            c.Register<ControlPanelViewModel>();
            c.Register<SplashViewModel>();

            // In design mode the logger has no sinks; otherwise each monitor view model is bound
            // to the constructor with the listed parameter types.
            if (isInDesignMode)
            {
                Log = new LoggerConfiguration()
                    .CreateLogger();
                c.Register<ClockViewModel>();
                c.Register<CpuMonitorViewModel>();
                c.Register<HddMonitorViewModel>();
            }
            else
            {
                _levelSwitch = new LoggingLevelSwitch
                {
                    MinimumLevel = Settings.LogEventLevel
                };
                // Daily-named files in DataFolder, with no size limit and only the three most
                // recent kept.
                Log = new LoggerConfiguration()
                    .MinimumLevel.ControlledBy(_levelSwitch)
                    .WriteTo.RollingFile(Path.Combine(DataFolder, "log-{Date}.txt"), fileSizeLimitBytes: null, retainedFileCountLimit: 3)
                    .CreateLogger();
                c.Register<ClockViewModel>(x => 
                    x.WithConstructorByArgumentTypes(typeof(Serilog.ILogger), typeof(ApplicationSettings), typeof(EventDistributor), typeof(GlobalCnCObservable)));
                c.Register<CpuMonitorViewModel>(x =>
                    x.WithConstructorByArgumentTypes(typeof(Serilog.ILogger), typeof(ApplicationSettings), typeof(CpuUtilities), typeof(MemoryUtilities), typeof(EventDistributor), typeof(GlobalCnCObservable)));
                c.Register<HddMonitorViewModel>(x =>
                    x.WithConstructorByArgumentTypes(typeof(Serilog.ILogger), typeof(ApplicationSettings), typeof(HddUtilities), typeof(EventDistributor), typeof(GlobalCnCObservable)));
            }
            // Placed after both branches, since each assigns Log differently.
            c.RegisterInstanceAs<Serilog.ILogger>(Log);

            c.Register<Splash>();
            c.Register<ControlPanel>();
            c.Register<Clock>();
            c.Register<CPUMonitor>();
            c.Register<HDDMonitor>();

            // Checks the registrations now, so unresolvable dependencies surface during bootstrap.
            c.Validate();

            // Pushes later LogEventLevel changes into the level switch, so the running logger
            // changes level without a restart.
            _settingsObserver = new PropertyObserver<ApplicationSettings>(Settings)
                .RegisterHandler(s => s.LogEventLevel, 
                    s => _levelSwitch.MinimumLevel = s.LogEventLevel);

            // Resolving here creates these singletons during bootstrap rather than on first use;
            // the static fields keep them referenced.
            _global = c.Resolve<GlobalCnCObservable>();
            _applicationUpdateService = c.Resolve<ApplicationUpdateService>();
            return c;
        }
    }
}
