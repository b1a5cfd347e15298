/*
 * Draws columns that fill their category's range on the independent axis and split that range
 * evenly among the column series sharing the axis. After the base layout of each data point,
 * UpdateDataPoint reads the category's minimum and maximum, divides the width by the number of
 * sibling series and moves the point to this series' slot. The explicit interface members pass
 * LegendItems and SeriesHost through to the base series.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Collections.ObjectModel;
using System.Windows.Controls.DataVisualization;

namespace vFrmFact.Controls
{
    class HistogramSeries :
        ColumnSeries, ISeries, IRequireSeriesHost
    {
        protected override void UpdateDataPoint(DataPoint dataPoint)
        {
            base.UpdateDataPoint(dataPoint);
            object categoryName = dataPoint.ActualIndependentValue;
            var range = this.GetCategoryRange(categoryName);
            // A category with no range data gets a minimum and maximum of 0, so its column ends up
            // zero wide.
            double min = range.HasData ?
                (double)range.Minimum.Value : 0;
            double max = range.HasData ?
                (double)range.Maximum.Value : 0;
            double rangeWidth = max - min;
            double widthPerSeries = rangeWidth;
            var siblingSeries = this.SeriesHost.Series.OfType<ColumnSeries>()
                .Where(series => series.ActualIndependentAxis == this.ActualIndependentAxis);
            int numSeries = siblingSeries.Count();
            double width = widthPerSeries / numSeries;
            // Each series takes its own slot, in the order the chart holds them.
            int seriesIndex = siblingSeries.ToList().IndexOf(this);
            // Example: a range of 100 to 160 shared by three series gives a width of 20, so the
            // second series (index 1) starts at 100 + 20 = 120 and is 20 wide.
            double offset = (seriesIndex * Math.Round(width));
            double left = min + offset;
            double columnLeft = Math.Round(left);
            double columnWidth = Math.Round(width);
            Canvas.SetLeft(dataPoint, columnLeft);
            dataPoint.Width = columnWidth;
        }
        ObservableCollection<object> ISeries.LegendItems
        {
            get { return this.LegendItems; }
        }
        ISeriesHost IRequireSeriesHost.SeriesHost
        {
            get
            {
                return this.SeriesHost;
            }
            set
            {
                this.SeriesHost = value;
            }
        }
    }
}
