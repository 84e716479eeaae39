/*
 * Code-behind for a user control that edits a HistogramRangeParameter passed in through a
 * dependency property and offers three fixed lists of values.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;
using Prism.Mvvm;
using Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification;

namespace Belsarel.VI.App.Common.Components
{
    public partial class HistogramRangeParameterEditor : UserControl
    {
        /// <summary>
        /// The change callback is empty, so a new HistogramRangeParameter is only stored.
        /// </summary>
        public static readonly DependencyProperty HistogramRangeParameterProperty =
        DependencyProperty.Register(
            nameof(HistogramRangeParameter),
            typeof(HistogramRangeParameter),
            typeof(HistogramRangeParameterEditor),
            new PropertyMetadata(null,
            (s, e) =>
            {

            }));

        public HistogramRangeParameter HistogramRangeParameter
        {
            get => (HistogramRangeParameter)GetValue(HistogramRangeParameterProperty);
            set => SetValue(HistogramRangeParameterProperty, value);
        }

        /// <summary>
        /// Each list holds the eleven values 0.0 to 1.0 in steps of 0.1; the three lists are
        /// separate instances, each created once per control.
        /// </summary>
        public List<double> MinBorderList { get; } = new List<double>() { 0.0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };
        public List<double> MaxBorderList { get; } = new List<double>() { 0.0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };
        public List<double> RateBorderList { get; } = new List<double>() { 0.0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };
        public HistogramRangeParameterEditor()
        {
            InitializeComponent();
        }

    }
}
