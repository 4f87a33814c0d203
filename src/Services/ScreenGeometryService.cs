using System.Windows.Forms;

namespace Recap.Services
{
    /// <summary>
    /// The screens as Windows Forms reports them, each with its bounds and its working area.
    /// </summary>
    public class ScreenGeometryService
    {
        public Screen[] Screens { get; private set; }

        public void RefreshScreens()
        {
            Screens = Screen.AllScreens;
        }
    }
}
