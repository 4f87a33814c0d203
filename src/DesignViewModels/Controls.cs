/*
 * Fixed placeholder objects that give a designer surface something to render: each constructor
 * fills its properties with sample text, a half-way Percent and a preset brush. All properties are
 * plain auto-properties, so even the two classes deriving from ObservableObject raise no change
 * notification when assigned.
 */
using System.Windows;
using System.Windows.Media;
using Recap.Controls.SimpleChart;
using Recap.Observables;
// ReSharper disable InconsistentNaming

namespace Recap.DesignViewModels
{
    public class SimpleDataLineSample : ObservableObject
    {
        public SimpleDataLineSample()
        {
            Label      = "Label";
            Value      = "Value";
            // Percent is written as a fraction, 0.5, in the same 0-to-1 form as the PercentUsed
            // ratio the observables compute.
            Percent    = 0.5;
            Foreground = Brushes.MediumOrchid;
        }

        public string Label { get; set; }
        public string Value { get; set; }
        public double Percent { get; set; }
        public Brush  Foreground { get; set; }
    }

    public class DataLineSample : ObservableObject
    {
        /// <summary>
        /// Same placeholder pattern as SimpleDataLineSample, with OptionalText in place of Value.
        /// </summary>
        public DataLineSample()
        {
            Label        = "Label";
            Percent      = 0.5;
            OptionalText = "OPT";
            Foreground   = Brushes.MediumOrchid;
        }

        public string Label { get; set; }
        public double Percent { get; set; }
        public string OptionalText { get; set; }
        public Brush  Foreground { get; set; }
    }

    public class DataLineWithAmountsSample
    {
        public DataLineWithAmountsSample()
        {

            // The three amounts differ in digit count, and AmountFree is beyond the 32-bit range,
            // which the ulong properties can hold.
            Label           = "Label";
            Percent         = 0.5;
            AmountTotal     = 5555;
            AmountUsed      = 6666666;
            AmountFree      = 7777777777;
            ToolTipAmountTotal = "ToolTip Amount Total";
            ToolTipAmountUsed  = "ToolTip Amount Used";
            ToolTipAmountFree  = "ToolTip Amount Free";
            Foreground      = Brushes.MediumVioletRed;
        }

        public string Label { get; set; }
        public double Percent { get; set; }
        public ulong  AmountTotal { get; set; }
        public ulong  AmountUsed { get; set; }
        public ulong  AmountFree { get; set; }
        public string ToolTipAmountTotal { get; set; }
        public string ToolTipAmountUsed { get; set; }
        public string ToolTipAmountFree { get; set; }
        public Brush  Foreground { get; set; }
    }

    public class SimpleChartSample
    {
        public SimpleChartSample()
        {
            // Margin and AxisY are left unset, so Margin is a zero Thickness and AxisY is null.
            Background      = Brushes.Black;
            BorderBrush     = Brushes.Red;
            BorderThickness = new Thickness(3);
            CornerRadius    = new CornerRadius(3);
            // Only the X axis is given a range, 0 to 100.
            AxisX           = new Axis { MinValue = 0, MaxValue = 100 };
        }

        public Brush  Background { get; set; }
        public Thickness Margin { get; set; }
        public Brush  BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public CornerRadius CornerRadius { get; set; }

        public Axis AxisX { get; set; }
        public Axis AxisY { get; set; }
    }
}
