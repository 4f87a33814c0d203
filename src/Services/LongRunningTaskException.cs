using System;

namespace Recap.Services
{
    /// <summary>
    /// Handed to AsyncScheduler's exception handler when a run lasts as long as its period or
    /// longer.
    /// </summary>
    public class LongRunningTaskException : Exception
    {
        public LongRunningTaskException(string message) : base(message)
        {
        }
    }
}
