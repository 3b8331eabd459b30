/*
 * Code-behind for the modal advanced-settings dialog, which forwards its Detector to a
 * WindowAdvancedSettingsVM and keeps the window open while the waiting spinner is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Livewire316.ViewModels;
using Livewire316.Models;

namespace Livewire316.Views
{
  /// <summary>This is the code behind for WindowAdvancedSettings.xaml</summary>
  public partial class WindowAdvancedSettings : Window
  {
    public WindowAdvancedSettings(Detector CurrentDetector)
    {
      // DataContext is set before InitializeComponent, so bindings see the view model as soon as
      // the XAML is loaded.
      DataContext = new WindowAdvancedSettingsVM(CurrentDetector);
      InitializeComponent();
    }

    #region Event Handlers
    private void buttonClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // A visible spinner marks an operation in progress, and cancelling the close keeps the
      // window open until it ends.
      if (spinnerWaiting.Visibility == System.Windows.Visibility.Visible)
      {
        e.Cancel = true;
        return;
      }
      // Ensure radar goes back to monitoring mode
      WindowAdvancedSettingsVM windowAdvancedSettings = (WindowAdvancedSettingsVM)DataContext;
      // Runs only when the close goes ahead, so the closing command is never sent while the
      // spinner is showing.
      windowAdvancedSettings.WindowClosingCommand.Execute(null);
    }
    #endregion
  }
}
