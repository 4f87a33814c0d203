/*
 * Observable record of one disk volume: identity, capacity, page-file flag, throughput and
 * busy-time figures, and a display color defaulting to gold. Total and Free are written from
 * outside, and each of their setters recomputes the private Used and PercentUsed from both, so the
 * derived values follow whichever side was written. The three tooltip strings are built from
 * DriveLetter on every read.
 */
using System.Windows.Media;

namespace Recap.Observables
{
    public class HddObservable : ObservableObject
    {
        private string       _deviceId;
        private string       _driveLetter;
        private HddVolumeType _driveType;
        private string       _driveLabel;
        private ulong        _total;
        private ulong        _used;
        private ulong        _free;
        private double       _percentUsed;
        private bool         _isPageFilePresent;
        private ulong?       _readBytesPerSecond;
        private ulong?       _writeBytesPerSecond;
        private double?      _percentDiskTime;
        private double?      _percentDiskReadTime;
        private double?      _percentDiskWriteTime;
        private Color        _color = System.Windows.Media.Colors.Gold;

        public string DeviceId             { get { return _deviceId; }             set { Set(ref _deviceId, value).RaiseIfChanged(); } }
        public string DriveLetter          { get { return _driveLetter; }          set { Set(ref _driveLetter, value).RaiseIfChanged(); } }
        public HddVolumeType DriveType     { get { return _driveType; }            set { Set(ref _driveType, value).RaiseIfChanged(); } }
        public string DriveLabel           { get { return _driveLabel; }           set { Set(ref _driveLabel, value).RaiseIfChanged(); } }
        /// <summary>
        /// Used is floored at 0 when Free exceeds Total, as ulong subtraction would otherwise wrap
        /// to a huge number. Used is assigned first because PercentUsed reads _used. Example: Total
        /// 100, Free 25 gives Used 75 and PercentUsed 0.75, a ratio rather than a percentage.
        /// </summary>
        public ulong  Total                { get { return _total; }                set { Set(ref _total, value).RaiseIfChanged().RunIfChanged(() => { Used = _total > _free ? _total - _free : 0; PercentUsed = (double)_used / (double)_total; }); } }
        public string TotalToolTip         { get { return $"{DriveLetter} Total Capacity"; } }
        public ulong  Used                 { get { return _used; }                 private set { Set(ref _used, value).RaiseIfChanged(); } }
        public string UsedToolTip          { get { return $"{DriveLetter} Used Space"; } }
        /// <summary>
        /// While Total is still 0 the ratio is a double 0/0, so PercentUsed becomes NaN instead of
        /// throwing; writing Total afterwards recomputes it.
        /// </summary>
        public ulong  Free                 { get { return _free; }                 set { Set(ref _free, value).RaiseIfChanged().RunIfChanged(() => { Used = _total > _free ? _total - _free : 0; PercentUsed = (double)_used / (double)_total; }); } }
        public string FreeToolTip          { get { return $"{DriveLetter} Free Space"; } }
        public double PercentUsed          { get { return _percentUsed; }          private set { Set(ref _percentUsed, value).RaiseIfChanged(); } }
        public bool   IsPageFilePresent    { get { return _isPageFilePresent; }    set { Set(ref _isPageFilePresent, value).RaiseIfChanged(); } }
        public ulong? ReadBytesPerSecond   { get { return _readBytesPerSecond; }   set { Set(ref _readBytesPerSecond, value).RaiseIfChanged(); } }
        public ulong? WriteBytesPerSecond  { get { return _writeBytesPerSecond; }  set { Set(ref _writeBytesPerSecond, value).RaiseIfChanged(); } }
        public double? PercentDiskTime     { get { return _percentDiskTime; }      set { Set(ref _percentDiskTime, value).RaiseIfChanged(); } }
        /// <summary>
        /// These two use RaiseAlways, unlike the other counters, so listeners hear each write even
        /// when the value repeats.
        /// </summary>
        public double? PercentDiskReadTime { get { return _percentDiskReadTime; }  set { Set(ref _percentDiskReadTime, value).RaiseAlways( ); } }
        public double? PercentDiskWriteTime{ get { return _percentDiskWriteTime; } set { Set(ref _percentDiskWriteTime, value).RaiseAlways( ); } }
        public Color   Color               { get { return _color; }                set { Set(ref _color, value).RaiseIfChanged(); } }
    }
}
