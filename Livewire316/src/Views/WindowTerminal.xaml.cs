/*
 * Code-behind for the modal terminal dialog, which forwards its Detector to a WindowTerminalVM and
 * runs the view model's closing command when the window closes.
 */
using System.Windows;
using System.ComponentModel;
using Livewire316.ViewModels;
using Livewire316.Models;

namespace Livewire316.Views
{
  /// <summary>This is the code-behind for WindowTerminal.xaml</summary>
  public partial class WindowTerminal : Window
  {
    public WindowTerminal(Detector CurrentDetector)
    {
      DataContext = new WindowTerminalVM(CurrentDetector);
      InitializeComponent();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // Hands the detector back from the terminal to the running state.
      WindowTerminalVM windowTerminal = (WindowTerminalVM)DataContext;
      windowTerminal.WindowClosingCommand.Execute(null);
    }
  }
}
