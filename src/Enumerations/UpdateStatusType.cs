namespace Recap.Enumerations
{
    /// <summary>
    /// The update check's state. The default, CheckingForUpdate, shows no update icon on the clock.
    /// </summary>
    public enum UpdateStatusType
    {
        CheckingForUpdate,
        UpdateIsAvailable,
        AppIsUpToDate,
        Updating,
        ManualUpdateRequired
    }
}
