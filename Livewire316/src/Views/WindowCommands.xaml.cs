/*
 * Code-behind for the modal detector commands dialog. Each button opens, through the Mediator, the
 * dialog its Tag names for this dialog's Detector. The dialog always closes with a DialogResult,
 * true once any of them was opened, so that the caller reloads the detector's settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Livewire316.Models;
using Livewire316.Utilities;

namespace Livewire316.Views
{
  /// <summary>This is the code-behind for WindowCommands.xaml</summary>
  public partial class WindowCommands : Window
  {
    private Detector DetectorHandler;
    private bool CommandsIssued = false;

    public WindowCommands(Detector CurrentDetector)
    {
      DetectorHandler = CurrentDetector;
      InitializeComponent();
    }

    private void buttonCommand_Click(object sender, RoutedEventArgs e)
    {
      Mediator.Instance.SendMessage((string)((Button)sender).Tag, DetectorHandler);
      CommandsIssued = true;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      this.DialogResult = CommandsIssued;

      base.OnClosing(e);
    }
  }
}
