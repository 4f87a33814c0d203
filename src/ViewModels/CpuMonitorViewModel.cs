/*
 * Exposes CPU and memory readings to the CPU monitor view. The polling schedule set up by the base
 * class calls Poll, which updates the CPU data first and then the memory data, and the lists are
 * read straight from the two utilities' DataList.
 */
using System.Collections.Generic;
using Recap.Observables;
using Recap.Services;
using Serilog;

namespace Recap.ViewModels
{
    public class CpuMonitorViewModel : PollingViewModel
    {
        private readonly CpuUtilities _cpuUtilities;
        private readonly MemoryUtilities _memoryUtilities;

        public CpuMonitorViewModel(ILogger log, ApplicationSettings settings, CpuUtilities cpuUtilities, MemoryUtilities memoryUtilities,
            EventDistributor eventDistributor, GlobalCnCObservable global)
            : base(settings, eventDistributor)
        {
            _cpuUtilities = cpuUtilities;
            _memoryUtilities = memoryUtilities;

            // CPUMonitorAreBarsVisible stores nothing and only reads the setting, so this handler
            // is what reacts when that setting changes.
            _settingsObserver.RegisterHandler(s => s.CPUMonitorAreBarsVisible,
                s => NoOp<bool>(nameof(CPUMonitorAreBarsVisible)).RaiseAlways());
        }

        public List<CpuDataObservable> CpuDataList => _cpuUtilities.DataList;
        public List<MemoryDataObservable> MemoryDataList => _memoryUtilities.DataList;
        public bool CPUMonitorAreBarsVisible => _settings.CPUMonitorAreBarsVisible;

        protected override void Poll()
        {
            _cpuUtilities.Poll();
            _memoryUtilities.Poll();
        }
    }
}
