// STAND-IN, compile only: the members of the WPF Toolkit's charting assembly that vFrmFact uses,
// so that it builds where the toolkit is not available. It draws nothing; on Windows the project
// takes the real toolkit.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows.Controls.DataVisualization
{
    public struct UnitValue : IComparable
    {
        public double Value { get; set; }

        public int CompareTo(object obj) { return Value.CompareTo(((UnitValue)obj).Value); }
    }

    public struct Range<T> where T : IComparable
    {
        public bool HasData { get; set; }
        public T Minimum { get; set; }
        public T Maximum { get; set; }
    }
}

namespace System.Windows.Controls.DataVisualization.Charting
{
    public interface ISeries
    {
        ObservableCollection<object> LegendItems { get; }
    }

    public interface ISeriesHost
    {
        ObservableCollection<ISeries> Series { get; }
    }

    public interface IRequireSeriesHost
    {
        ISeriesHost SeriesHost { get; set; }
    }

    [ContentProperty("Series")]
    public class Chart : Control, ISeriesHost
    {
        public ObservableCollection<ISeries> Series { get; } = new ObservableCollection<ISeries>();
    }

    public class DataPoint : Control
    {
        public object ActualIndependentValue { get; protected set; }
        public object ActualDependentValue { get; protected set; }
    }

    public class ColumnDataPoint : DataPoint
    {
    }

    public class ColumnSeries : Control, ISeries, IRequireSeriesHost
    {
        public ObservableCollection<object> LegendItems { get; } = new ObservableCollection<object>();
        public ISeriesHost SeriesHost { get; set; }
        public object ActualIndependentAxis { get; protected set; }
        public string IndependentValuePath { get; set; }
        public string DependentValuePath { get; set; }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(ColumnSeries));
        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty DataPointStyleProperty =
            DependencyProperty.Register("DataPointStyle", typeof(Style), typeof(ColumnSeries));
        public Style DataPointStyle
        {
            get { return (Style)GetValue(DataPointStyleProperty); }
            set { SetValue(DataPointStyleProperty, value); }
        }

        /// <summary>
        /// This stub leaves the method empty, so a subclass override that calls base gets no
        /// layout, whereas the toolkit's ColumnSeries positions and sizes each column here.
        /// </summary>
        protected virtual void UpdateDataPoint(DataPoint dataPoint) { }

        protected Range<DataVisualization.UnitValue> GetCategoryRange(object category)
        {
            return new Range<DataVisualization.UnitValue>();
        }
    }
}
