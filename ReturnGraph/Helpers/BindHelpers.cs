/*
 * Binds a dependency property of an element one way to a named property path on a source object,
 * with or without a value converter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ReturnGraph.Helpers
{
    public static class BindHelpers
    {
        public static void bindProperty(FrameworkElement myElement, DependencyProperty myElementdependencyProperty, object source, string sourceProperty, IValueConverter converter)
        {
            Binding binding = new Binding(sourceProperty);
            binding.Source = source;
            binding.Mode = BindingMode.OneWay;
            binding.Converter = converter;

            myElement.SetBinding(myElementdependencyProperty, binding);

        }

        public static void bindProperty(FrameworkElement myElement, DependencyProperty myElementdependencyProperty, object source, string sourceProperty)
        {
            // A null converter passes the source value through unchanged.
            bindProperty(myElement, myElementdependencyProperty, source, sourceProperty, null);
        }
    }
}
