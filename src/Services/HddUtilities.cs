using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Recap.Observables;
using Serilog;

namespace Recap.Services
{
    /// <summary>
    /// Gets and tracks the space, page file and activity of each logical drive.
    /// </summary>
    public class HddUtilities
    {
        private readonly ILogger _log;

        public List<HddObservable> DataList = new List<HddObservable>();

        public HddUtilities(ILogger log)
        {
            _log = log;
            Poll();
        }

        /// <summary>
        /// Keeps the observable of each drive that is still there, adds one for a new drive, and
        /// replaces DataList whole so that a reader never sees it change under it.
        /// </summary>
        public void Poll()
        {
            try
            {
                var disks = Query(@"SELECT DeviceID, DriveType, VolumeName, Size, FreeSpace FROM Win32_LogicalDisk");
                // Page file names are paths such as "C:\pagefile.sys".
                var pageFiles = Query(@"SELECT Name FROM Win32_PageFileUsage").Select(p => (string) p["Name"]).ToList();
                // Performance rows are named after the device, such as "C:".
                var performance = Query(@"SELECT Name, DiskReadBytesPersec, DiskWriteBytesPersec, PercentDiskTime, PercentDiskReadTime, PercentDiskWriteTime FROM Win32_PerfFormattedData_PerfDisk_LogicalDisk");

                var dataList = new List<HddObservable>();
                foreach (var disk in disks)
                {
                    var deviceId = (string) disk["DeviceID"];
                    var hdd = DataList.FirstOrDefault(h => h.DeviceId == deviceId)
                              ?? new HddObservable {DeviceId = deviceId, DriveLetter = deviceId.TrimEnd(':')};

                    hdd.DriveType = (HddVolumeType) (uint) disk["DriveType"];
                    hdd.DriveLabel = (string) disk["VolumeName"];
                    // Total is set before Free, as both recompute Used. A drive with no media has
                    // neither.
                    hdd.Total = (ulong?) disk["Size"] ?? 0;
                    hdd.Free = (ulong?) disk["FreeSpace"] ?? 0;
                    hdd.IsPageFilePresent = pageFiles.Any(p => p.StartsWith(deviceId, StringComparison.OrdinalIgnoreCase));

                    var counters = performance.FirstOrDefault(p => deviceId.Equals((string) p["Name"], StringComparison.OrdinalIgnoreCase));
                    if (counters != null)
                    {
                        hdd.ReadBytesPerSecond = Convert.ToUInt64(counters["DiskReadBytesPersec"]);
                        hdd.WriteBytesPerSecond = Convert.ToUInt64(counters["DiskWriteBytesPersec"]);
                        // The counters run from 0 to 100; the observables hold fractions, as
                        // PercentUsed does.
                        hdd.PercentDiskTime = Convert.ToDouble(counters["PercentDiskTime"]) / 100;
                        hdd.PercentDiskReadTime = Convert.ToDouble(counters["PercentDiskReadTime"]) / 100;
                        hdd.PercentDiskWriteTime = Convert.ToDouble(counters["PercentDiskWriteTime"]) / 100;
                    }
                    dataList.Add(hdd);
                }
                DataList = dataList;
            }
            catch (Exception e)
            {
                // The values stay as they were.
                _log?.Error(e, "Error gathering HDD monitor samples");
            }
        }

        private static List<ManagementObject> Query(string query)
        {
            using (var searcher = new ManagementObjectSearcher("root\\CIMV2", query))
            using (var results = searcher.Get())
            {
                return results.OfType<ManagementObject>().ToList();
            }
        }
    }
}
