using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Recap.Services
{
    /// <summary>
    /// Snaps a moved window's edges onto the edges of the other windows and of the screens'
    /// working areas that lie within SnapDistance, leaving SnapPadding between them.
    /// </summary>
    public class SnapService
    {
        private readonly ApplicationSettings _settings;
        private readonly ScreenGeometryService _screenGeometryService;
        private readonly List<ISnappable> _providers = new List<ISnappable>();
        /// <summary>
        /// Set while this service moves a window, so that its own move is not snapped again.
        /// </summary>
        private bool _isSnapping;

        public SnapService(ApplicationSettings settings, ScreenGeometryService screenGeometryService)
        {
            _settings = settings;
            _screenGeometryService = screenGeometryService;
        }

        public void AddProvider(ISnappable provider)
        {
            _providers.Add(provider);
            provider.LocationChanged += Provider_LocationChanged;
        }

        public void RemoveProvider(ISnappable provider)
        {
            provider.LocationChanged -= Provider_LocationChanged;
            _providers.Remove(provider);
        }

        private void Provider_LocationChanged(object sender, EventArgs e)
        {
            var moved = (ISnappable) sender;
            if (_isSnapping || !moved.HasRendered)
            {
                return;
            }

            double distance = _settings.SnapDistance;
            double padding = _settings.SnapPadding;
            var others = _providers.Where(p => p != moved && p.HasRendered).ToList();
            // Screens report their working areas in pixels, windows are placed in device-independent
            // units: the primary screen's width in each gives the display's scale between them.
            var scale = SystemParameters.PrimaryScreenWidth / _screenGeometryService.Screens.First(s => s.Primary).Bounds.Width;
            var areas = _screenGeometryService.Screens.Select(s => s.WorkingArea)
                .Select(a => new Rect(a.Left * scale, a.Top * scale, a.Width * scale, a.Height * scale)).ToList();

            // A window's edge counts only where the two windows face each other across it.
            var beside = others.Where(o => Overlaps(o.Top, o.ActualHeight, moved.Top, moved.ActualHeight, distance)).ToList();
            var above = others.Where(o => Overlaps(o.Left, o.ActualWidth, moved.Left, moved.ActualWidth, distance)).ToList();

            var left = Snap(moved.Left, moved.ActualWidth, distance,
                beside.Select(o => o.Left + o.ActualWidth + padding).Concat(areas.Select(a => a.Left + padding)),
                beside.Select(o => o.Left - padding).Concat(areas.Select(a => a.Right - padding)));
            var top = Snap(moved.Top, moved.ActualHeight, distance,
                above.Select(o => o.Top + o.ActualHeight + padding).Concat(areas.Select(a => a.Top + padding)),
                above.Select(o => o.Top - padding).Concat(areas.Select(a => a.Bottom - padding)));

            _isSnapping = true;
            try
            {
                moved.Left = left;
                moved.Top = top;
            }
            finally
            {
                _isSnapping = false;
            }
        }

        private static bool Overlaps(double start, double size, double otherStart, double otherSize, double distance)
        {
            return start <= otherStart + otherSize + distance && otherStart <= start + size + distance;
        }

        /// <summary>
        /// Returns the start that puts the window's start edge on the nearest of startEdges, or its
        /// end edge on the nearest of endEdges, when that edge lies within distance; else start.
        /// </summary>
        private static double Snap(double start, double size, double distance, IEnumerable<double> startEdges, IEnumerable<double> endEdges)
        {
            return startEdges.Concat(endEdges.Select(e => e - size))
                .Where(s => Math.Abs(s - start) <= distance)
                .OrderBy(s => Math.Abs(s - start))
                .DefaultIfEmpty(start)
                .First();
        }
    }
}
