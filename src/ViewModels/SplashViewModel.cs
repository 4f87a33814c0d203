/*
 * Gives the splash screen the name and version of the assembly holding this code, read once at
 * construction.
 */
using System.Reflection;

namespace Recap.ViewModels
{
    public class SplashViewModel
    {
        public string ProgramName { get; } = Assembly.GetExecutingAssembly().GetName().Name;
        public string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
