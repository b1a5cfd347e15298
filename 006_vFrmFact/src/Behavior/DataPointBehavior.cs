/*
 * Shows each column's value inside its column and lets a style attach behaviors. DataPointBehavior
 * waits for a column data point to load, then finds the label named lblValor in the point's
 * template and writes the dependent value into it. Behaviors and Triggers are plain list types
 * that XAML can fill. SupplementaryInteraction copies a Behaviors list into an element's
 * interaction behaviors when its attached property is set.
 */
using System.Collections.Generic;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.DataVisualization;
using System.Windows.Media.Animation;

namespace vFrmFact.Behavior
{
    class DataPointBehavior : Behavior<ColumnDataPoint>
    {
        protected override void OnAttached()
        {
            // The label is looked up on Loaded, once the template has been applied to the data
            // point.
            AssociatedObject.Loaded +=
                new RoutedEventHandler(AssociatedObject_Loaded);
        }
        void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            var template = AssociatedObject.Template;
            var lblValor = (Label)template.
                FindName("lblValor", AssociatedObject);
            // Unboxing to double means the series must supply double dependent values; any other
            // boxed type throws here.
            var valor = (double)AssociatedObject
                .ActualDependentValue;

            // Whole values print with no decimals, so 5.0 shows as "5", while 5.25 keeps its
            // default formatting.
            if ((int)valor == valor)
            {
                lblValor.Content = valor.ToString("0");
            }
            else
            {
                lblValor.Content = valor.ToString();
            }
        }
    }
    public class Behaviors : List<System.Windows.Interactivity.Behavior>
    {
    }
    public class Triggers : List<System.Windows.Interactivity.TriggerBase>
    {
    }
    /// <summary>
    /// Lets a style setter attach Behaviors: each element the style reaches gets its own copy of
    /// every behavior in the list, since a behavior attaches to one element only.
    /// </summary>
    public static class SupplementaryInteraction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "Behaviors", typeof(Behaviors), typeof(SupplementaryInteraction), new PropertyMetadata(null, OnBehaviorsChanged));

        public static Behaviors GetBehaviors(DependencyObject obj) { return (Behaviors)obj.GetValue(BehaviorsProperty); }

        public static void SetBehaviors(DependencyObject obj, Behaviors value) { obj.SetValue(BehaviorsProperty, value); }

        private static void OnBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Each clone goes into the element's own Interaction behavior collection, and adding
            // it there attaches it to d.
            var behaviors = Interaction.GetBehaviors(d);
            foreach (var behavior in (Behaviors)e.NewValue)
                behaviors.Add((System.Windows.Interactivity.Behavior)behavior.Clone());
        }
    }
}
