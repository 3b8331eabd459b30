/*
 * Stand-in for the AgdTerminal library's terminal control, which cannot be had here: it lists the
 * bound TerminalLines, keeping the newest in view, and when a Command is bound it shows an input
 * box that hands each line typed, on Enter, to that command.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace AgdTerminal
{
    public class AgdTerm : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
            typeof(IEnumerable), typeof(AgdTerm), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command",
            typeof(ICommand), typeof(AgdTerm), new PropertyMetadata(null, OnCommandChanged));

        private readonly ListBox Lines = new ListBox();
        private readonly TextBox Input = new TextBox { Visibility = Visibility.Collapsed };

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public AgdTerm()
        {
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Text"));
            Style bold = new Style(typeof(TextBlock));
            DataTrigger command = new DataTrigger { Binding = new Binding("IsCommand"), Value = true };
            command.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
            bold.Triggers.Add(command);
            text.SetValue(TextBlock.StyleProperty, bold);
            Lines.ItemTemplate = new DataTemplate { VisualTree = text };
            Lines.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ItemsSource") { Source = this });
            ((INotifyCollectionChanged)Lines.Items).CollectionChanged += (sender, e) =>
            {
                if (Lines.Items.Count > 0)
                    Lines.ScrollIntoView(Lines.Items[Lines.Items.Count - 1]);
            };

            Input.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter && Command != null)
                {
                    Command.Execute(Input.Text);
                    Input.Clear();
                }
            };

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(Input, Dock.Bottom);
            panel.Children.Add(Input);
            panel.Children.Add(Lines);
            Content = panel;
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AgdTerm)d).Input.Visibility = e.NewValue != null ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
