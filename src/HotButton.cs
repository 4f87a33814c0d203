/*
 * Button that adds a bindable IsHot boolean dependency property, false unless set, for styles and
 * triggers to read.
 */
using System.Windows;
using System.Windows.Controls;

namespace Recap
{
    public class HotButton : Button
    {
        public static readonly DependencyProperty IsHotProperty =
            DependencyProperty.Register("IsHot", typeof(bool), typeof(HotButton), new UIPropertyMetadata());

        public HotButton()
        {
        }

        public bool IsHot
        {
            get { return (bool) GetValue(IsHotProperty); }
            set { SetValue(IsHotProperty, value); }
        }
    }
}
