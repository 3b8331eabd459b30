/*
 * Binding converter turning a Color into a new SolidColorBrush and a SolidColorBrush back into its
 * Color.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Livewire316.Converters {
    public class ColorToSolidColorBrushConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Null passes through as null, while any value other than a Color throws
            // InvalidOperationException naming its type, for example "Unsupported type [String]"
            // for a string.
            if (value != null) {
                if (value is Color) {
                    Color colorValue = (Color)value;

                    return new SolidColorBrush(colorValue);
                } else {
                    throw new InvalidOperationException("Unsupported type [" + value.GetType().Name + "]");
                }
            } else {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value != null) {
                // Other brush types, such as a gradient brush, are rejected with the same
                // exception.
                if (value is SolidColorBrush) {
                    SolidColorBrush brushValue = (SolidColorBrush)value;

                    return brushValue.Color;
                } else {
                    throw new InvalidOperationException("Unsupported type [" + value.GetType().Name + "]");
                }
            } else {
                return null;
            }
        }
    }
}
