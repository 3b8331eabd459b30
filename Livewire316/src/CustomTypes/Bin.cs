/*
 * Holds the display state of one bin as bindable properties. Every setter stores the value and
 * then raises a change notification named after the property, so bound views refresh on each
 * assignment, even when the value is unchanged. The two nested structs only hold shared colour
 * constants, and their defaults seed the highlight and bin colours of each new instance.
 */
using System;
using Livewire316.Base;

namespace Livewire316.CustomTypes
{
	public class Bin : PropertyChangedNotifier
	{
		//* Structures *//
		public struct HighlightColours
		{
			/// <summary>
			/// Every highlight colour has alpha 255, so each one is fully opaque, unlike the bin
			/// colours below.
			/// </summary>
			public static readonly System.Windows.Media.Color Red = System.Windows.Media.Color.FromArgb(255, 252, 103, 103);
			public static readonly System.Windows.Media.Color Blue = System.Windows.Media.Color.FromArgb(255, 103, 201, 252);
			public static readonly System.Windows.Media.Color Green = System.Windows.Media.Color.FromArgb(255, 103, 252, 103);
			public static readonly System.Windows.Media.Color Cream = System.Windows.Media.Color.FromArgb(255, 204, 204, 170);
			public static readonly System.Windows.Media.Color Yellow = System.Windows.Media.Color.FromArgb(255, 219, 252, 103);
			public static readonly System.Windows.Media.Color Orange = System.Windows.Media.Color.FromArgb(255, 252, 166, 103);
			public static readonly System.Windows.Media.Color Magenta = System.Windows.Media.Color.FromArgb(255, 247, 103, 252);
			/// <summary>
			/// Static fields initialise in textual order, so Cream must stay above this line; moved
			/// above it, Default would copy an uninitialised Color.
			/// </summary>
			public static readonly System.Windows.Media.Color Default = Cream;
		}
		/// <summary>
		/// These fills are partly see-through: alpha is 100 for Grey, 220 for Turquoise and 204 for
		/// the rest. DefaultBin and DefaultZone depend on field order just as Default does above.
		/// </summary>
		public struct BinColours
		{
			public static readonly System.Windows.Media.Color Grey = System.Windows.Media.Color.FromArgb(100, 144, 177, 174);
			public static readonly System.Windows.Media.Color Red = System.Windows.Media.Color.FromArgb(204, 173, 86, 86);
			public static readonly System.Windows.Media.Color Blue = System.Windows.Media.Color.FromArgb(204, 86, 152, 173);
			public static readonly System.Windows.Media.Color Green = System.Windows.Media.Color.FromArgb(204, 86, 173, 91);
			public static readonly System.Windows.Media.Color Lime = System.Windows.Media.Color.FromArgb(204, 160, 173, 86);
			public static readonly System.Windows.Media.Color Yellow = System.Windows.Media.Color.FromArgb(204, 172, 173, 86);
			public static readonly System.Windows.Media.Color Orange = System.Windows.Media.Color.FromArgb(204, 173, 141, 86);
			public static readonly System.Windows.Media.Color Magenta = System.Windows.Media.Color.FromArgb(204, 172, 86, 173);
			public static readonly System.Windows.Media.Color Turquoise = System.Windows.Media.Color.FromArgb(220, 103, 173, 168);
			public static readonly System.Windows.Media.Color DefaultBin = Grey;
			public static readonly System.Windows.Media.Color DefaultZone = Turquoise;
		}

		//* Class variables *//
		private bool _highlighted;
		/// <summary>
		/// New bins start with the default highlight and bin colours, because these initialisers
		/// run before the constructor body.
		/// </summary>
		private System.Windows.Media.Color _highlightColour = Bin.HighlightColours.Default;
		private System.Windows.Media.Color _binColour = Bin.BinColours.DefaultBin;
		private int _binNumber;
		private int _count;
		private int _occupancy;
		private DateTime _timestamp;

		////* Properties *////

		// boolean - bin highlighted status
		public bool Highlighted
		{
			get
			{
				return _highlighted;
			}
			set
			{
				_highlighted = value;
				// As in every setter here, the string must match the property name exactly or
				// bound views will not refresh.
				RaisePropertyChanged("Highlighted");
			}
		}
		// AARRGGBB - highlight colour
		public System.Windows.Media.Color HighlightColour
		{
			get
			{
				return _highlightColour;
			}
			set
			{
				_highlightColour = value;
				RaisePropertyChanged("HighlightColour");
			}
		}
		// AARRGGBB - bin colour
		public System.Windows.Media.Color BinColour
		{
			get
			{
				return _binColour;
			}
			set
			{
				_binColour = value;
				RaisePropertyChanged("BinColour");
			}
		}
		// integer - representation of actual bin position
		public int BinNumber
		{
			get
			{
				return _binNumber;
			}
			set
			{
				_binNumber = value;
				RaisePropertyChanged("BinNumber");
			}
		}
		// integer - bin count or 0 for bin highlight status
		public int Count
		{
			get
			{
				return _count;
			}
			set
			{
				_count = value;
				RaisePropertyChanged("Count");
			}
		}
		public int Occupancy
		{
			get
			{
				return _occupancy;
			}
			set
			{
				_occupancy = value;
				RaisePropertyChanged("Occupancy");
			}
		}
		public DateTime Timestamp
		{
			get
			{
				return _timestamp;
			}
			set
			{
				_timestamp = value;
				RaisePropertyChanged("Timestamp");
			}
		}

		////* Methods *////

		// Constructor
		public Bin(Boolean highlighted)
		{
			// The field is set directly, so no Highlighted notification is raised while the object
			// is built; Occupancy goes through its setter and does raise one.
			_highlighted = highlighted;
			Occupancy = 0;
		}
	}
}
