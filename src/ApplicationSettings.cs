/*
 * Holds the application settings, persists them as indented JSON in the data folder, and remembers
 * a window position per display layout for three views. Property setters flag the object dirty on
 * change, and Save writes the file only when this object or one of the three ViewSettings is
 * dirty, then clears all four flags. Load runs first; Initialize then hooks each ViewSettings to
 * the shared DisplayLayoutObservable so its lookup key follows the current screen arrangement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Newtonsoft.Json;
using Recap.Observables;
using Serilog.Events;

namespace Recap
{
    public class ApplicationSettings : ObservableObject
    { 
        /// <summary>
        /// Static, so it never goes into the JSON; the file is the assembly name plus .json inside
        /// Program.DataFolder, the same folder the log files use.
        /// </summary>
        [JsonIgnore]
        public static string PhysicalFileLocation = Path.Combine(Program.DataFolder, Application.ResourceAssembly.GetName().Name + ".json");

        public int SnapPadding
        {
            get { return _snapPadding; }
            // Every setter here follows the same chain: store the value, notify, and set isDirty
            // only when the value actually changed, so assigning an equal value leaves nothing to
            // save.
            set { Set(ref _snapPadding, value).RaiseIfChanged().RunIfChanged(() => isDirty = true); }
        }

        public int SnapDistance
        {
            get { return _snapDistance; }
            set { Set(ref _snapDistance, value).RaiseIfChanged().RunIfChanged(() => isDirty = true); }
        }

        public int RefreshIntervalSeconds
        {
            get { return _refreshIntervalSeconds; }
            set
            {
                Set(ref _refreshIntervalSeconds, value).RaiseIfChanged().RunIfChanged(() => isDirty = true);
            }
        }

        public LogEventLevel LogEventLevel
        {
            get { return _logEventLevel; }
            set { Set(ref _logEventLevel, value).RaiseIfChanged().RunIfChanged(() => isDirty = true); }
        }

        public bool Clock24Hour
        {
            get { return _clock24Hour; }
            set { Set(ref _clock24Hour, value).RaiseIfChanged().RunIfChanged(() => isDirty = true); }
        }

        public string ClockFormatDate
        {
            get { return _clockFormatDate; }
            set { Set(ref _clockFormatDate, value).RaiseIfChanged().RunIfChanged(() => isDirty = true); }
        }

        public bool CPUMonitorAreBarsVisible
        {
            get { return _cpuMonitorAreBarsVisible; }
            set
            {
                Set(ref _cpuMonitorAreBarsVisible, value).RaiseIfChanged().RunIfChanged(() => isDirty = true);
            }
        }

        public string HDDToMonitor
        {
            get { return _hddToMonitor; }
            set
            {
                Set(ref _hddToMonitor, value).RaiseIfChanged().RunIfChanged(() => isDirty = true);
            }
        }

        /// <summary>
        /// Json.NET runs this initializer before filling in values, so both a fresh and a loaded
        /// instance start dirty and the first Save writes the file.
        /// </summary>
        private bool isDirty = true;

        private readonly object _saveLockObject = new object();

        private int _snapPadding = 2;
        private int _snapDistance = 20;
        private int _refreshIntervalSeconds = 1;
        private LogEventLevel _logEventLevel = LogEventLevel.Information;

        /// <summary>
        /// Public fields are serialized along with the public properties, so each view's visibility
        /// and stored positions land in the same file.
        /// </summary>
        public ViewSettings Clock = new ViewSettings();
        private bool _clock24Hour;
        private string _clockFormatDate = "ddd, MMM d, yyyy";

        public ViewSettings CPUMonitor = new ViewSettings();
        private bool _cpuMonitorAreBarsVisible = true;

        public ViewSettings HDDMonitor = new ViewSettings();
        private string _hddToMonitor = "C";

        /// <summary>
        /// Falls back to a default instance when the file is missing, unreadable or deserializes to
        /// null; read or parse errors go to a message box instead of propagating, so startup
        /// continues with defaults.
        /// </summary>
        public static ApplicationSettings Load()
        {
            ApplicationSettings settings = null;
            try
            {
                var fi = new FileInfo(PhysicalFileLocation);
                if (fi.Exists)
                {
                    settings = JsonConvert.DeserializeObject<ApplicationSettings>(File.ReadAllText(PhysicalFileLocation));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            if (settings == null)
            {
                settings = new ApplicationSettings {isDirty = true};
            }
            return settings;
        }

        public void Save()
        {
            lock (_saveLockObject)
            {
                // Changes inside the nested view settings only set their own flags, so all four
                // must be checked here.
                if (isDirty ||
                    Clock.isDirty ||
                    CPUMonitor.isDirty ||
                    HDDMonitor.isDirty)
                {
                    try
                    {
                        File.WriteAllText(PhysicalFileLocation, JsonConvert.SerializeObject(this, Formatting.Indented));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                    isDirty = false;
                    Clock.isDirty = false;
                    CPUMonitor.isDirty = false;
                    HDDMonitor.isDirty = false;
                }
            }
        }

        /// <summary>
        /// Runs after Load, because Load creates the three ViewSettings instances wired up here;
        /// until then their key is empty.
        /// </summary>
        public void Initialize(DisplayLayoutObservable displayLayoutObservable)
        {
            Clock.Initialize(displayLayoutObservable);
            CPUMonitor.Initialize(displayLayoutObservable);
            HDDMonitor.Initialize(displayLayoutObservable);
        }

        /// <summary>
        /// displayLayoutKey and isDirty are internal, so Json.NET's default public-member rule
        /// leaves them out of the file.
        /// </summary>
        public class ViewSettings : ObservableObject
        {
            public bool IsVisible
            {
                get { return _isVisible; }
                set { Set(ref _isVisible, value).RaiseIfChanged(false).RunIfChanged(() => isDirty = true); }
            }

            internal string displayLayoutKey = "";
            public Dictionary<string, Point> LocationHash = new Dictionary<string, Point>();
            internal bool isDirty;

            private bool _isVisible = true;
            private DisplayLayoutObservable _displayLayoutObservable;
            private PropertyObserver<DisplayLayoutObservable> _observer;

            /// <summary>
            /// Copies the current key at once, then registers a handler so later changes to the
            /// layout's Key update displayLayoutKey.
            /// </summary>
            public void Initialize(DisplayLayoutObservable displayLayoutObservable)
            {
                _displayLayoutObservable = displayLayoutObservable;
                displayLayoutKey = _displayLayoutObservable.Key;
                _observer = new PropertyObserver<DisplayLayoutObservable>(_displayLayoutObservable)
                    .RegisterHandler(s => s.Key,
                        s => displayLayoutKey = s.Key);
            }

            /// <summary>
            /// Truncates toward zero, e.g. Left 10.7 and Top -3.9 become 10 and -3. Each layout
            /// keeps its own entry, so returning to an earlier arrangement finds its old position.
            /// </summary>
            public void SetLocation(double Left, double Top)
            {
                LocationHash[displayLayoutKey] = new Point {X = (int) Left, Y = (int) Top};
                isDirty = true;
            }

            /// <summary>
            /// Null means no position has been stored for the current layout yet.
            /// </summary>
            public Point? GetLocation()
            {
                Point? location = null;
                if (LocationHash.ContainsKey(displayLayoutKey))
                {
                    location = LocationHash[displayLayoutKey];
                }
                return location;
            }
        }
    }
}
