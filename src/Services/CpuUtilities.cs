/*
 * Reads raw processor counters from WMI and turns them into one observable per reported instance:
 * the machine total, each NUMA node and each logical core. The constructor takes a first sample to
 * build the observables and their labels. Each Poll takes another sample, matches it to the stored
 * one by instance name and updates that observable in place with the busy fraction between the
 * two. DataList holds those same objects, so consumers see updates without re-reading it.
 * Instances that appear only after construction are never tracked.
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
    /// Gets and tracks CPU utilization stats per core and per NUMA node.
    /// </summary>
    public class CpuUtilities
    {
        internal class CpuUtilizationSample
        {
            public string Name = "";
            public ulong? PercentProcessorTime;
            /// <summary>
            /// Nullable because the WMI values are cast with (ulong?); ApplyNewSample falls back to
            /// earlier values when either is null.
            /// </summary>
            public ulong? Timestamp_Sys100NS;
        }

        private class CpuSampleDataPaired
        {
            public string Name;
            public CpuUtilizationSample PreviousSample;
            public CpuDataObservable Observable;

            /// <summary>
            /// The busy fraction comes from counter deltas since the last sample, treating growth
            /// of PercentProcessorTime as idle time. Timestamps 1,000,000 then 11,000,000 with the
            /// counter going from 0 to 2,500,000 give 1 − 2,500,000/10,000,000 = 0.75.
            /// </summary>
            public void ApplyNewSample(CpuUtilizationSample newSample)
            {
                var previousTimestamp = PreviousSample.Timestamp_Sys100NS ?? 0;
                ulong newTimestamp = (newSample.Timestamp_Sys100NS ?? previousTimestamp);
                // Forcing a step of at least one avoids dividing by zero when the timestamp is
                // missing or didn't advance.
                if (newTimestamp <= previousTimestamp)
                {
                    newTimestamp = previousTimestamp + 1;
                }
                var previousProcessorTime = PreviousSample.PercentProcessorTime ?? 0;
                ulong newProcessorTime = (newSample.PercentProcessorTime ?? previousProcessorTime);
                // A counter that went backwards is treated as unchanged, which keeps the ulong
                // subtraction from wrapping. With no change at all, the result is 1.0.
                if (newProcessorTime < previousProcessorTime)
                {
                    newProcessorTime = previousProcessorTime;
                }

                var percentBusy = (1.0 - ((double)(newProcessorTime - previousProcessorTime) / (newTimestamp - previousTimestamp)));
                Observable.PercentProcessorTime = Extensions.Between(percentBusy, 0, 1);
                // The raw sample is kept, not the adjusted values, so a null in it counts as 0 for
                // the previous value next time.
                PreviousSample = newSample;
            }
        }

        private readonly ILogger _log;
        private readonly bool _isHyperThreaded;

        /// <summary>
        /// Replaced in the constructor only when the first gather returned rows. Otherwise it stays
        /// empty and Poll updates nothing.
        /// </summary>
        private readonly List<CpuSampleDataPaired> _pairedObservableAndLastObservation = new List<CpuSampleDataPaired>();

        public List<CpuDataObservable> DataList = new List<CpuDataObservable>();

        /// <summary>
        /// Creates the observables from an initial set of samples
        /// </summary>
        public CpuUtilities(ILogger log)
        {
            _log = log;
            _isHyperThreaded = IsProcessorHyperthreaded();

            // Logical cores are labelled T when the core and logical-processor counts differ, C
            // otherwise.
            var coreLabel = _isHyperThreaded ? "T" : "C";

            var samples = GatherSamples();

            //Initialize the first poll samples
            if (samples.Any())
            {
                _pairedObservableAndLastObservation = samples.Select(s =>
                {
                    //Translate a WMI collection item into a Recap CpuObservable
                    string label = "";
                    var type = CpuDataType.Total;
                    int numaNode = 0;
                    int coreId = 0;
                    // A null or empty name keeps the defaults: empty label, Total type, node and
                    // core 0.
                    if (!string.IsNullOrEmpty(s.Name))
                    {
                        if (s.Name.Equals("_Total"))
                        {
                            label = "Total";
                            type = CpuDataType.Total;
                        }
                        else
                        {
                            //Values will either be In the format "0,0" or "0,_Total"
                            var numaAndCore = s.Name.Split(',');
                            // "0,3" gives node 0, core 3 and the label T3 or C3, and "1,_Total"
                            // gives NUMA 1. A name that doesn't split into exactly two parts
                            // becomes Unknown with the Total type.
                            if (numaAndCore.Length == 2)
                            {
                                //This assignment pattern returns a 0 if a null or empty string is presented
                                if (int.TryParse(numaAndCore[0], out int v))
                                {
                                    numaNode = v;
                                }

                                if (numaAndCore[1].Equals("_Total"))
                                {
                                    label = $"NUMA {numaNode}";
                                    type = CpuDataType.Numa;
                                }
                                else
                                {
                                    //This assignment pattern returns a 0 if a null or empty string is presented
                                    if (int.TryParse(numaAndCore[1], out v))
                                    {
                                        coreId = v;
                                    }

                                    label = $"{coreLabel}{coreId}";
                                    type = CpuDataType.Core;
                                }
                            }
                            else
                            {
                                label = "Unknown";
                            }
                        }
                    }

                    // Name keeps the raw WMI instance name, which Poll uses as the join key; the
                    // label is only for display.
                    return new CpuSampleDataPaired
                    {
                        Name = s.Name,
                        PreviousSample = s,
                        Observable = new CpuDataObservable
                        {
                            Name = label,
                            Type = type,
                            NumaNode = numaNode,
                            Core = coreId
                        }
                    };
                }).ToList();

                DataList = _pairedObservableAndLastObservation.Select(s => s.Observable).ToList();
            }
        }

        public void Poll()
        {
            // The join is an inner join on name, so instances missing from the new gather keep
            // their last value and previous sample. A failed gather returns an empty list, which
            // makes the whole poll a no-op, so the next delta spans the longer interval.
            var samples = GatherSamples();

            //Match items by their name, then apply the new data to each observable
            _pairedObservableAndLastObservation.Join(samples, o => o.Name, i => i.Name,
                (o, i) => new
                {
                    pairedData = o,
                    newSample = i
                })
            .ToList()
            .ForEach(t => t.pairedData.ApplyNewSample(t.newSample));
        }

        private List<CpuUtilizationSample> GatherSamples()
        {
            try
            {
                // The searcher, its results and each object are disposed, as this runs at every poll.
                using (var wmi = new ManagementObjectSearcher("root\\CIMV2", @"SELECT Name, PercentProcessorTime, Timestamp_Sys100NS FROM Win32_PerfRawData_Counters_ProcessorInformation"))
                using (var results = wmi.Get())
                {
                    // ToList runs the query inside the using blocks, while the collection is still
                    // open.
                    return results.OfType<ManagementObject>().Select(o =>
                    {
                        using (o)
                        {
                            return new CpuUtilizationSample
                            {
                                Name = (string)o["Name"],
                                PercentProcessorTime = (ulong?)o["PercentProcessorTime"],
                                Timestamp_Sys100NS = (ulong?)o["Timestamp_Sys100NS"]
                            };
                        }
                    }).ToList();
                }
            }
            catch (Exception e)
            {
                _log?.Error(e, "Error gathering CPU monitor samples");
            }

            // Reached only after an error; callers get an empty list instead of an exception.
            return new List<CpuUtilizationSample>();
        }

        /// <summary>
        /// Looks at the first Win32_Processor row only and compares the boxed counts with
        /// object.Equals, so differing values mean hyper-threaded. Any failure, or no row, gives
        /// false.
        /// </summary>
        private bool IsProcessorHyperthreaded()
        {
            bool hyperThreaded = false;
            try
            {
                var wmi = new ManagementObjectSearcher("root\\CIMV2", @"SELECT NumberOfCores, NumberOfLogicalProcessors FROM Win32_Processor");

                var cpus = wmi.Get().OfType<ManagementObject>().Select(o => new
                {
                    NumberOfCores = o["NumberOfCores"],
                    NumberOfLogicalProcessors = o["NumberOfLogicalProcessors"]
                }).FirstOrDefault();

                if (cpus != null)
                {
                    hyperThreaded = !Equals(cpus.NumberOfCores, cpus.NumberOfLogicalProcessors);
                }
            }
            catch (Exception e)
            {
                _log?.Error(e, "Error determining if processor is hyper-threaded");
            }

            return hyperThreaded;
        }
    }
}
