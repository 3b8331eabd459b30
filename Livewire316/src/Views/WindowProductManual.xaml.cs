/*
 * Modal viewer that loads the product manual XPS into its document reader only after the window
 * has first rendered.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Livewire316.Views
{
  /// <summary>This is the code-behind for WindowProductManual.xaml</summary>
  public partial class WindowProductManual : Window
  {
    public WindowProductManual()
    {
      InitializeComponent();
    }

    private void Window_ContentRendered(object sender, EventArgs e)
    {
      DocumentReader.OpenDocument(@"Documents\316 Manual.xps");
    }
  }
}
