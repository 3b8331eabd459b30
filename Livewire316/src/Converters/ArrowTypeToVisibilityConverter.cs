/*
 * One-way converter that hides an arrow element when its RoadView arrow type is None.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using Livewire316.UserControls;

namespace Livewire316.Converters
{
  internal class ArrowTypeToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      RoadView.ArrowTypes arrowType = (RoadView.ArrowTypes)value;

      // Collapsed, unlike Hidden, also removes the element from layout; every arrow type other
      // than None is Visible.
      if (arrowType == RoadView.ArrowTypes.None)
        return Visibility.Collapsed;
      else
        return Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Binding back from visibility to an arrow type is not supported.
      throw new NotSupportedException();
    }
  }
}
