using System;
using Recap.Enumerations;

namespace Recap.Observables
{
    /// <summary>
    /// State shared across the program: the update check's status and when it runs next.
    /// </summary>
    public class GlobalCnCObservable : ObservableObject
    {
        private UpdateStatusType _updateStatus;
        private DateTime _nextUpdateCheck;

        public UpdateStatusType UpdateStatus { get { return _updateStatus; } set { Set(ref _updateStatus, value).RaiseIfChanged(); } }
        public DateTime NextUpdateCheck { get { return _nextUpdateCheck; } set { Set(ref _nextUpdateCheck, value).RaiseIfChanged(); } }
    }
}
