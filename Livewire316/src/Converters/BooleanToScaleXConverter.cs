/*
 * Turns a mirrored flag into a horizontal scale factor, -1 to flip and 1 for normal, and back
 * again.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Livewire316.Converters
{
  internal class BooleanToScaleXConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // ScaleX is a double, so the factor is given as one.
      bool mirrored = (bool)value;
      if (mirrored == true)
      {
        return -1.0;
      }
      else
      {
        return 1.0;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // ConvertBack expects an int; only -1 reads back as true, and any other value, such as 1 or
      // 0, gives false.
      int scaleValue = (int)value;
      if (scaleValue == -1)
      {
        return true;
      }
      else
      {
        return false;
      }
    }
  }
}
