/*
 * Message window showing the given text, sized to fit that text once loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Livewire316.Utilities;

namespace Livewire316.Views {
    public partial class WindowMessageBox {
        public string Text { get; set; }

        public WindowMessageBox(string Message) {
            // Set before InitializeComponent because Text raises no change notice; a null argument
            // shows a placeholder instead.
            DataContext = this;

            if (Message == null) {
                Text = "[Insert Text Here]";
            } else {
                Text = Message;
            }

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // A 48-wide icon grid and 200-wide text give 300, which is also set as the minimum
            // width.
            this.Width = this.MinWidth = gridIcon.ActualWidth + 40 + textBlockText.ActualWidth + 12;
            this.Height = this.MinHeight = rectangleButtonBox.ActualHeight + textBlockText.ActualHeight + 42;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
