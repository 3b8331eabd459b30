/*
 * Code-behind for the modal Bluetooth name dialog, which forwards its Detector to a
 * WindowNameChangeVM and keeps the window open while the waiting spinner is visible.
 */
using System.Windows;
using System.ComponentModel;
using Livewire316.ViewModels;
using Livewire316.Models;

namespace Livewire316.Views
{
  /// <summary>This is the code-behind for WindowNameChange.xaml</summary>
  public partial class WindowNameChange : Window
  {
    public WindowNameChange(Detector CurrentDetector)
    {
      DataContext = new WindowNameChangeVM(CurrentDetector);
      InitializeComponent();
    }

    private void buttonClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // A visible spinner marks a read or write in progress, so the close waits for it.
      if (spinnerWaiting.Visibility == Visibility.Visible)
      {
        e.Cancel = true;
        return;
      }
      WindowNameChangeVM windowNameChange = (WindowNameChangeVM)DataContext;
      windowNameChange.WindowClosingCommand.Execute(null);
    }
  }
}
