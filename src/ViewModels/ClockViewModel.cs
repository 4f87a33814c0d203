/*
 * Supplies the clock widget's time, date and update indicator. A one-second EventDistributor
 * registration reformats the current time from the settings on each tick. An observer on
 * GlobalCnCObservable recomputes the update indicator whenever UpdateStatus changes. Dispose
 * removes both, and SnappableWindow calls it when the widget closes.
 */
using System;
using Recap.Enumerations;
using Recap.Observables;
using Recap.Services;
using Serilog;

namespace Recap.ViewModels
{
    /// <summary>
    /// The time and date, set each second in the form the settings choose, and whether the update
    /// image shows.
    /// </summary>
    public class ClockViewModel : ObservableObject, IDisposable
    {
        private readonly ApplicationSettings _settings;
        private readonly EventDistributor _eventDistributor;
        /// <summary>
        /// The handle Dispose passes to EventDistributor.Remove.
        /// </summary>
        private readonly EventDistributor.Reference _reference;
        private readonly PropertyObserver<GlobalCnCObservable> _globalObserver;

        private string _timeHHMM;
        private string _timeSS;
        private string _timeAM;
        private string _date;
        private bool _isUpdateVisible;

        public ClockViewModel(ILogger log, ApplicationSettings settings, EventDistributor eventDistributor, GlobalCnCObservable global)
        {
            _settings = settings;
            _eventDistributor = eventDistributor;

            // The settings are read at each tick, so a change of format shows within a second.
            _reference = _eventDistributor.Register(nameof(ClockViewModel), EventDistributorFrequency._1s, Tick);
            _globalObserver = new PropertyObserver<GlobalCnCObservable>(global)
                .RegisterHandler(g => g.UpdateStatus, ShowUpdateStatus);

            // Sets the values now instead of waiting for the first tick, and shows the current
            // update status, because registering the observer does not call its handler.
            Tick();
            ShowUpdateStatus(global);
        }

        public string TimeHHMM { get { return _timeHHMM; } set { Set(ref _timeHHMM, value).RaiseIfChanged(); } }
        public string TimeSS { get { return _timeSS; } set { Set(ref _timeSS, value).RaiseIfChanged(); } }
        public string TimeAM { get { return _timeAM; } set { Set(ref _timeAM, value).RaiseIfChanged(); } }
        public string Date { get { return _date; } set { Set(ref _date, value).RaiseIfChanged(); } }
        public bool IsUpdateVisible { get { return _isUpdateVisible; } set { Set(ref _isUpdateVisible, value).RaiseIfChanged(); } }

        private void Tick()
        {
            var now = DateTime.Now;
            // At 14:05, the 24-hour setting shows "14:05", and the 12-hour setting shows "2:05".
            TimeHHMM = now.ToString(_settings.Clock24Hour ? "HH:mm" : "h:mm");
            TimeSS = now.ToString("ss");
            // In 12-hour mode the "tt" format adds the AM or PM designator of the current culture.
            // In 24-hour mode it is empty.
            TimeAM = _settings.Clock24Hour ? "" : now.ToString("tt");
            Date = now.ToString(_settings.ClockFormatDate);
        }

        private void ShowUpdateStatus(GlobalCnCObservable global)
        {
            // Only these two statuses show the update image.
            IsUpdateVisible = global.UpdateStatus == UpdateStatusType.UpdateIsAvailable
                              || global.UpdateStatus == UpdateStatusType.ManualUpdateRequired;
        }

        public void Dispose()
        {
            // Without this, the distributor and the shared observable would keep calling into the
            // view model after its widget has closed.
            _eventDistributor.Remove(_reference);
            _globalObserver.UnregisterAllHandlers();
        }
    }
}
