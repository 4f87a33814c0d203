namespace Recap.Observables
{
    /// <summary>
    /// One CPU entry: the total, a NUMA node, or a core or thread. PercentProcessorTime runs from
    /// 0 to 1.
    /// </summary>
    public class CpuDataObservable : ObservableObject
    {
        private string _name;
        private CpuDataType _type;
        private int _numaNode;
        private int _core;
        private double _percentProcessorTime;

        public string Name { get { return _name; } set { Set(ref _name, value).RaiseIfChanged(); } }
        public CpuDataType Type { get { return _type; } set { Set(ref _type, value).RaiseIfChanged(); } }
        public int NumaNode { get { return _numaNode; } set { Set(ref _numaNode, value).RaiseIfChanged(); } }
        public int Core { get { return _core; } set { Set(ref _core, value).RaiseIfChanged(); } }
        public double PercentProcessorTime { get { return _percentProcessorTime; } set { Set(ref _percentProcessorTime, value).RaiseIfChanged(); } }
    }
}
