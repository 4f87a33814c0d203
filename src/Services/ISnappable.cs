using System;

namespace Recap.Services
{
    /// <summary>
    /// A window that SnapService can read and move.
    /// </summary>
    public interface ISnappable
    {
        double Left { get; set; }
        double Top { get; set; }
        double ActualWidth { get; }
        double ActualHeight { get; }
        bool HasRendered { get; set; }
        event EventHandler LocationChanged;
    }
}
