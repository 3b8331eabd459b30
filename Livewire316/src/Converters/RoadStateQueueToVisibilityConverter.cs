/*
 * Maps a detector road state to a WPF visibility so an element shows only while the road is
 * queued, and maps a visibility back to a state for two-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using Livewire316.Models;

namespace Livewire316.Converters
{
	public class RoadStateQueueToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// value must be a boxed RoadStates; null or any other type makes this cast throw.
			Detector.RoadStates state = (Detector.RoadStates)value;
			
			switch (state)
			{
				case Detector.RoadStates.StateQueued:
					return System.Windows.Visibility.Visible;
				default:
					return System.Windows.Visibility.Collapsed;
			}
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Visibility visibility = (Visibility)value;

			switch (visibility)
			{
				case Visibility.Visible:
					return Detector.RoadStates.StateQueued;
				default:
					return Detector.RoadStates.StateWaiting;
			}
		}
	}
}
