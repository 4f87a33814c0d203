/*
 * Mirrors the IsVisible flags of the clock, CPU monitor and HDD monitor settings into its own
 * properties, and adds a control-panel flag and a bring-to-top signal. The constructor copies the
 * current flags, then registers one PropertyObserver per setting whose handler writes the matching
 * property when IsVisible is reported changed. The flow is one-way: the setters here never write
 * back to the settings.
 */
namespace Recap.Observables
{
    public class WindowObservable : ObservableObject
    {
        # region Fields

        private readonly ApplicationSettings               _settings;
        private readonly PropertyObserver<ApplicationSettings.ViewSettings> _clockObserver;
        private readonly PropertyObserver<ApplicationSettings.ViewSettings> _cpuMonitorObserver;
        private readonly PropertyObserver<ApplicationSettings.ViewSettings> _hddMonitorObserver;

        private bool _controlPanelIsVisible;
        private bool _clockIsVisible;
        private bool _cpuMonitorIsVisible;
        private bool _hddMonitorIsVisible;

        # endregion

        # region Constructors

        public WindowObservable(ApplicationSettings settings)
        {
            _settings = settings;

            // The current values are copied here; the handlers copy IsVisible each time the
            // settings raise a change.
            _clockIsVisible      = _settings.Clock.IsVisible;
            _cpuMonitorIsVisible = _settings.CPUMonitor.IsVisible;
            _hddMonitorIsVisible = _settings.HDDMonitor.IsVisible;
            // The observers are kept in readonly fields so a reference to each lives as long as
            // this object.
            _clockObserver      = new PropertyObserver<ApplicationSettings.ViewSettings>(_settings.Clock)      .RegisterHandler( v => v.IsVisible, v => ClockIsVisible      = v.IsVisible);
            _cpuMonitorObserver = new PropertyObserver<ApplicationSettings.ViewSettings>(_settings.CPUMonitor) .RegisterHandler( v => v.IsVisible, v => CpuMonitorIsVisible = v.IsVisible);
            _hddMonitorObserver = new PropertyObserver<ApplicationSettings.ViewSettings>(_settings.HDDMonitor) .RegisterHandler( v => v.IsVisible, v => HddMonitorIsVisible = v.IsVisible);
        }

        # endregion

        public bool ControlPanelIsVisible
        {
            get { return _controlPanelIsVisible; }
            // The callback given to RunIfNotChanged sets BringAllActiveWindowsToTop, turning a
            // write of the value the panel already has into a bring-to-top signal.
            set { Set(ref _controlPanelIsVisible, value).RaiseIfChanged(false).RunIfNotChanged(() => BringAllActiveWindowsToTop = true); }
        }
        /// <summary>
        /// Acts as a trigger rather than state: it always reads false, the written value is
        /// discarded, and every write raises a change notification under this name.
        /// </summary>
        public bool BringAllActiveWindowsToTop
        {
            get { return false; }
            set { NoOp<bool>(nameof(BringAllActiveWindowsToTop)).RaiseAlways(); }
        }
        public bool ClockIsVisible
        {
            get { return _clockIsVisible; }
            // Raises only on an actual change, and on the setting thread, as false is
            // RaiseIfChanged's isAsync.
            set { Set(ref _clockIsVisible, value).RaiseIfChanged(false); }
        }
        public bool CpuMonitorIsVisible
        {
            get { return _cpuMonitorIsVisible; }
            set { Set(ref _cpuMonitorIsVisible, value).RaiseIfChanged(false); }
        }
        public bool HddMonitorIsVisible
        {
            get { return _hddMonitorIsVisible; }
            set { Set(ref _hddMonitorIsVisible, value).RaiseIfChanged(false); }
        }
    }
}
