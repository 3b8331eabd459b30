/*
 * Multi-binding converter that gives true when any bound value is true.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Livewire316.Converters
{
  public class AnyCheckedBooleanConverter : IMultiValueConverter
  {
    // Used only for ConvertBack
    object[] convertValues;

    /// <summary>
    /// Each value is cast to bool, so every binding must supply a bool; the first true returns at
    /// once and an empty array gives false.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      convertValues = values;
      foreach (bool value in values)
        if (value)
          return true;

      return false;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      object[] result = new object[targetTypes.Length];

      // Targets are handled in pairs: the first of each pair receives either the stored value or
      // the incoming value, and the second always receives null.
      for (int i = 0; i < result.Length; i += 2)
      {
        if (convertValues != null && (bool)convertValues[i + 1] == false)
          result[i] = convertValues[i];
        else
          result[i] = value;

        result[i + 1] = null;
      }

      return result;
    }
  }
}
