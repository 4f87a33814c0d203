using System;
using System.Windows;
using System.Windows.Threading;
using Recap.ViewModels;

namespace Recap
{
    /// <summary>
    /// Shows the program's name and version at start, and closes itself after a few seconds.
    /// </summary>
    public partial class Splash : Window
    {
        public Splash(SplashViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();

            var timer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(3)};
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                Close();
            };
            timer.Start();
        }
    }
}
