using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ScottPlot;
using ScottPlot.Plottable;

namespace Belsarel.VI.App.Common.Components;

/// <summary>
/// Collects named, coloured series of equal length for a stacked bar chart. Three parallel lists
/// are kept in step by index, filled by AddSeriesValues and emptied together by ClearSerieValues. X
/// positions and tick labels come from the first series only.
/// </summary>
public class StackedBarChartSeries : BarChartSeries
{
    private List<IReadOnlyList<SeriesValue>> seriesValues = new List<IReadOnlyList<SeriesValue>>();

    private List<string> names = new List<string>();

    private List<Color> colors = new List<Color>();

    internal IReadOnlyList<IReadOnlyList<SeriesValue>> SeriesValues => this.seriesValues;

    internal IReadOnlyList<string> Names => this.names;

    internal IReadOnlyList<Color> Colors => this.colors;

    /// <summary>
    /// Empty when no series has been added yet.
    /// </summary>
    internal double[] Xs =>
        this.seriesValues is not null && this.seriesValues.Any()
            ? this.seriesValues[0].Select(data => data.X).ToArray()
            : Array.Empty<double>();

    /// <summary>
    /// Tick labels keyed by X for points that have one; ToDictionary throws if the first series
    /// repeats a labelled X.
    /// </summary>
    internal IReadOnlyDictionary<double, string> Ticks =>
        this.seriesValues is not null && this.seriesValues.Any()
            ? this.seriesValues[0].Where(data => data.XTick is not null).ToDictionary(data => data.X, data => data.XTick)
            : new Dictionary<double, string?>();

    public void AddSeriesValues(IReadOnlyList<SeriesValue> seriesValues, string name, Color color)
    {
        if (seriesValues is null)
        {
            throw new ArgumentNullException(nameof(seriesValues));
        }

        // The first series sets the length; e.g. after a 5-point series, a 4-point one throws
        // ArgumentOutOfRangeException and nothing is added.
        if (this.seriesValues.Any())
        {
            if (this.seriesValues[0].Count != seriesValues.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(seriesValues));
            }
        }

        this.seriesValues.Add(seriesValues);
        this.colors.Add(color);
        this.names.Add(name);
    }

    public void ClearSerieValues()
    {
        this.seriesValues.Clear();
        this.colors.Clear();
        this.names.Clear();
    }
}
