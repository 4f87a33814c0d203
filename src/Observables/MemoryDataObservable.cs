/*
 * Observable memory figures for one MemoryDataType, following the same Total/Free pattern as
 * HddObservable: writing either recomputes the private Used, floored at 0, and then PercentUsed as
 * the ratio Used/Total, which is NaN while Total is 0.
 */
namespace Recap.Observables
{
    public class MemoryDataObservable : ObservableObject
    {
        private MemoryDataType _type;
        private ulong _total;
        private ulong _used;
        private ulong _free;
        private double _percentUsed;

        public MemoryDataType Type { get { return _type; } set { Set(ref _type, value).RaiseIfChanged(); } }
        public ulong Total { get { return _total; } set { Set(ref _total, value).RaiseIfChanged().RunIfChanged(() => { Used = _total > _free ? _total - _free : 0; PercentUsed = (double)_used / (double)_total; }); } }
        public ulong Used { get { return _used; } private set { Set(ref _used, value).RaiseIfChanged(); } }
        public ulong Free { get { return _free; } set { Set(ref _free, value).RaiseIfChanged().RunIfChanged(() => { Used = _total > _free ? _total - _free : 0; PercentUsed = (double)_used / (double)_total; }); } }
        public double PercentUsed { get { return _percentUsed; } private set { Set(ref _percentUsed, value).RaiseIfChanged(); } }
    }
}
