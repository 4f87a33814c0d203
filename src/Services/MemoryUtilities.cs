/*
 * Reads total and free physical and virtual memory from WMI's Win32_OperatingSystem into two fixed
 * observables. The constructor polls once, so the values are set before anyone reads them. A
 * failed poll is logged and leaves the previous values in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Recap.Observables;
using Serilog;

namespace Recap.Services
{
    /// <summary>
    /// Gets and tracks physical and virtual memory usage.
    /// </summary>
    public class MemoryUtilities
    {
        private readonly ILogger _log;
        private readonly MemoryDataObservable _physical = new MemoryDataObservable {Type = MemoryDataType.Physical};
        private readonly MemoryDataObservable _virtual = new MemoryDataObservable {Type = MemoryDataType.Virtual};

        public List<MemoryDataObservable> DataList;

        public MemoryUtilities(ILogger log)
        {
            _log = log;
            // DataList holds the same two objects that Poll updates in place. Readers bound to
            // them see new values without the list being replaced.
            DataList = new List<MemoryDataObservable> {_physical, _virtual};
            Poll();
        }

        public void Poll()
        {
            try
            {
                using (var wmi = new ManagementObjectSearcher("root\\CIMV2", @"SELECT TotalVisibleMemorySize, FreePhysicalMemory, TotalVirtualMemorySize, FreeVirtualMemory FROM Win32_OperatingSystem"))
                using (var results = wmi.Get())
                using (var os = results.OfType<ManagementObject>().FirstOrDefault())
                {
                    // A query that returns no row leaves the values unchanged.
                    if (os != null)
                    {
                        // WMI reports kilobytes. Total is set before Free, as both recompute Used.
                        _physical.Total = (ulong) os["TotalVisibleMemorySize"] * 1024;
                        // For example, 16,777,216 KB of free memory gives 16,777,216 × 1024 =
                        // 17,179,869,184 bytes.
                        _physical.Free = (ulong) os["FreePhysicalMemory"] * 1024;
                        _virtual.Total = (ulong) os["TotalVirtualMemorySize"] * 1024;
                        _virtual.Free = (ulong) os["FreeVirtualMemory"] * 1024;
                    }
                }
            }
            catch (Exception e)
            {
                // The values stay as they were.
                _log?.Error(e, "Error gathering memory monitor samples");
            }
        }
    }
}
