namespace Recap
{
    /// <summary>
    /// The EventDistributor's buckets, each run on the wall clock seconds it names.
    /// </summary>
    public enum EventDistributorFrequency
    {
        _1s,
        _5s,
        _15s,
        _30s,
        _60s
    }

    public enum CpuDataType
    {
        Total,
        Numa,
        Core
    }

    public enum MemoryDataType
    {
        Physical,
        Virtual
    }

    /// <summary>
    /// The values of WMI's Win32_LogicalDisk.DriveType.
    /// </summary>
    public enum HddVolumeType
    {
        Unknown = 0,
        NoRootDirectory = 1,
        RemovableDisk = 2,
        LocalDisk = 3,
        NetworkDrive = 4,
        CompactDisc = 5,
        RamDisk = 6
    }
}
