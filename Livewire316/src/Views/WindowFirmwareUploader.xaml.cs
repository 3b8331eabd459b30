/*
 * Code-behind for the modal firmware upload dialog. Browse lets the user choose a single .zip
 * package and passes its path to WindowFirmwareUploaderVM through FirmwareSelectedCommand.
 * OnClosing blocks any close while the view model reports an upload in progress. Otherwise it sets
 * DialogResult from the view model's UploadResult, which is what WindowMain returns to whoever
 * opened the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Win32;
using Livewire316.Models;
using Livewire316.ViewModels;


namespace Livewire316.Views
{
  /// <summary>This is the code-behind for WindowFirmwareUploader.xaml</summary>
  public partial class WindowFirmwareUploader : Window
  {
    public WindowFirmwareUploader(Detector CurrentDetector)
    {
      // DataContext is set before InitializeComponent so bindings resolve against the view model
      // on load.
      DataContext = new WindowFirmwareUploaderVM(CurrentDetector);
      InitializeComponent();
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void buttonBrowse_Click(object sender, RoutedEventArgs e)
    {
      // Configure open file dialog box
      OpenFileDialog dialog = new OpenFileDialog();
      // Only .zip files are listed, and a single file can be chosen.
      dialog.Filter = "316 Firmware Zip (*.zip)|*.zip";
      dialog.Multiselect = false;
      dialog.Title = "316 Livewire - Select Firmware";
      dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

      // Open file dialog box
      bool? result = dialog.ShowDialog();

      // Process open file dialog box results
      if ((result == true) && (result != null))
      {
        WindowFirmwareUploaderVM model = (WindowFirmwareUploaderVM)DataContext;
        // Only an explicit OK (true) passes the path on; Cancel or dismissing the file dialog
        // leaves the view model unchanged.
        model.FirmwareSelectedCommand.Execute(dialog.FileName);
      }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      // Capture data context
      WindowFirmwareUploaderVM model = (WindowFirmwareUploaderVM)DataContext;

      // Check if upload is in progress
      if (true == model.UploadInProgress)
      {
        // Warn the user that firmware is being uploaded
        MessageBox.Show("Please wait for firmware upload to complete...\r",
          "Close Window", MessageBoxButton.OK, MessageBoxImage.Exclamation);

        // Cancelling the close keeps the window open, whether the close came from Cancel or from
        // the title bar.
        e.Cancel = true;
        return;
      }

      // Determine Result
      if (model.UploadResult == WindowFirmwareUploaderVM.UploadResults.Succeeded)
      {
        // set Dialog result to true to indicate to parent
        // that firmware has been uploaded.
        this.DialogResult = true;
      }
      else
      {
        // Failure ouccured during Upload
        this.DialogResult = false;
      }

      // Called only after the upload check, so a blocked close never reaches the base handler.
      base.OnClosing(e);
    }
  }
}
