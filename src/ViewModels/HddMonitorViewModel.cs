using System.Linq;
using Recap.Observables;
using Recap.Services;
using Serilog;

namespace Recap.ViewModels
{
    public class HddMonitorViewModel : PollingViewModel
    {
        private readonly HddUtilities _hddUtilities;
        private HddObservable _drive;

        public HddMonitorViewModel(ILogger log, ApplicationSettings settings, HddUtilities hddUtilities,
            EventDistributor eventDistributor, GlobalCnCObservable global)
            : base(settings, eventDistributor)
        {
            _hddUtilities = hddUtilities;

            SelectDrive();
            _settingsObserver.RegisterHandler(s => s.HDDToMonitor, s => SelectDrive());
        }

        /// <summary>
        /// The drive whose letter is HDDToMonitor; null while no such drive is there.
        /// </summary>
        public HddObservable Drive { get { return _drive; } set { Set(ref _drive, value).RaiseIfChanged(); } }

        protected override void Poll()
        {
            _hddUtilities.Poll();
            // A poll can add the chosen drive, or remove it.
            SelectDrive();
        }

        private void SelectDrive()
        {
            Drive = _hddUtilities.DataList.FirstOrDefault(d => d.DriveLetter == _settings.HDDToMonitor);
        }
    }
}
