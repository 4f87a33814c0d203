using Stashbox;

namespace Recap
{
    /// <summary>
    /// The container that Program.Main builds, for the code that the container does not build.
    /// </summary>
    public static class ServiceLocator
    {
        public static StashboxContainer Default;
    }

    /// <summary>
    /// The names the commands are registered under, as they all share the ICommand type.
    /// </summary>
    public enum NamedIocTypes
    {
        ExitApplication,
        LaunchControlPanel,
        ReleaseNotes,
        OnlineDocumentation
    }
}
