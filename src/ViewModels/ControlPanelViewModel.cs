using System;
using System.Collections.Generic;
using System.Linq;
using Recap.Observables;
using Recap.Services;
using Serilog.Events;

namespace Recap.ViewModels
{
    /// <summary>
    /// Every setting, for two-way bindings, with the choices the lists offer.
    /// </summary>
    public class ControlPanelViewModel
    {
        private readonly ApplicationUpdateService _applicationUpdateService;

        public ControlPanelViewModel(ApplicationSettings settings, HddUtilities hddUtilities, GlobalCnCObservable global,
            ApplicationUpdateService applicationUpdateService)
        {
            Settings = settings;
            Global = global;
            _applicationUpdateService = applicationUpdateService;
            DriveLetters = hddUtilities.DataList.Select(d => d.DriveLetter).ToList();
        }

        public ApplicationSettings Settings { get; }
        public GlobalCnCObservable Global { get; }

        /// <summary>
        /// The widgets' ViewSettings are fields, which WPF can't bind, so their IsVisible is passed
        /// through here.
        /// </summary>
        public bool ClockIsVisible { get => Settings.Clock.IsVisible; set => Settings.Clock.IsVisible = value; }
        public bool CpuMonitorIsVisible { get => Settings.CPUMonitor.IsVisible; set => Settings.CPUMonitor.IsVisible = value; }
        public bool HddMonitorIsVisible { get => Settings.HDDMonitor.IsVisible; set => Settings.HDDMonitor.IsVisible = value; }

        public List<string> DriveLetters { get; }
        /// <summary>
        /// The intervals that ToEventDistributorFrequency maps.
        /// </summary>
        public int[] RefreshIntervals { get; } = {1, 5, 15, 30, 60};
        public Array LogEventLevels { get; } = Enum.GetValues(typeof(LogEventLevel));

        public void CheckForUpdatesNow()
        {
            _applicationUpdateService.CheckForUpdatesNow();
        }
    }
}
