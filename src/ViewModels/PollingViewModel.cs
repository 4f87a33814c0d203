using System;
using Recap.Observables;
using Recap.Services;

namespace Recap.ViewModels
{
    /// <summary>
    /// A monitor's view model: it polls at the interval RefreshIntervalSeconds chooses, and moves
    /// to the new interval when that setting changes.
    /// </summary>
    public abstract class PollingViewModel : ObservableObject, IDisposable
    {
        protected readonly ApplicationSettings _settings;
        protected readonly PropertyObserver<ApplicationSettings> _settingsObserver;
        private readonly EventDistributor _eventDistributor;
        private EventDistributor.Reference _reference;

        protected PollingViewModel(ApplicationSettings settings, EventDistributor eventDistributor)
        {
            _settings = settings;
            _eventDistributor = eventDistributor;

            _reference = _eventDistributor.Register(GetType().Name, _settings.RefreshIntervalSeconds.ToEventDistributorFrequency(), Poll);
            // ChangeFrequency removes the old registration, so the reference it returns is kept.
            _settingsObserver = new PropertyObserver<ApplicationSettings>(_settings)
                .RegisterHandler(s => s.RefreshIntervalSeconds,
                    s => _reference = _eventDistributor.ChangeFrequency(_reference, s.RefreshIntervalSeconds.ToEventDistributorFrequency()));
        }

        protected abstract void Poll();

        public void Dispose()
        {
            _eventDistributor.Remove(_reference);
            _settingsObserver.UnregisterAllHandlers();
        }
    }
}
