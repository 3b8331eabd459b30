/*
 * Stand-in for the AgdSpinner library's busy indicator, which cannot be had here: a turning ring
 * with a text and a sub-text beneath it, laid over whatever it covers. Start shows it and Stop
 * hides it; a host may bind Visibility instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace AgdSpinner
{
    public class Spinner : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(Spinner), new PropertyMetadata(""));

        public static readonly DependencyProperty SubTextProperty = DependencyProperty.Register("SubText",
            typeof(string), typeof(Spinner), new PropertyMetadata(""));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string SubText
        {
            get { return (string)GetValue(SubTextProperty); }
            set { SetValue(SubTextProperty, value); }
        }

        public Spinner()
        {
            RotateTransform rotation = new RotateTransform();
            Ellipse ring = new Ellipse
            {
                Width = 40, Height = 40, Stroke = Brushes.SteelBlue, StrokeThickness = 5,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = rotation
            };
            DoubleAnimation spin = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.5)) { RepeatBehavior = RepeatBehavior.Forever };
            // The ring turns only while the spinner is shown, so a hidden one costs no frames.
            IsVisibleChanged += (sender, e) => rotation.BeginAnimation(RotateTransform.AngleProperty, IsVisible ? spin : null);

            StackPanel panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(ring);
            panel.Children.Add(Label(TextProperty, FontWeights.Bold));
            panel.Children.Add(Label(SubTextProperty, FontWeights.Normal));
            Content = panel;
        }

        public void Start()
        {
            Visibility = Visibility.Visible;
        }

        public void Stop()
        {
            Visibility = Visibility.Collapsed;
        }

        private TextBlock Label(DependencyProperty property, FontWeight weight)
        {
            TextBlock label = new TextBlock { FontWeight = weight, HorizontalAlignment = HorizontalAlignment.Center };
            label.SetBinding(TextBlock.TextProperty, new Binding(property.Name) { Source = this });
            return label;
        }
    }
}
