/*
 * Main window code-behind that wires dialogs and toolbar input to the WindowMainVM held in
 * DataContext. The constructor registers named callbacks with Mediator.Instance, so code elsewhere
 * can open a modal dialog by name and get back an object result. Each callback casts its parameter
 * to a string or Detector, shows a dialog owned by this window, and returns null or that dialog's
 * DialogResult. Toolbar clicks, the Escape key, lane selection and window closing are turned into
 * commands on WindowMainVM. Every handler casts DataContext to WindowMainVM, so it must be one
 * before any of them runs.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Livewire316.Models;
using Livewire316.ViewModels;
using Livewire316.Utilities;

namespace Livewire316.Views
{
  /// <summary>This is the code-behind for WindowMain.xaml</summary>
  public partial class WindowMain : Window
  {
    public WindowMain()
    {
      InitializeComponent();
      // Window title
      Version version = Assembly.GetEntryAssembly().GetName().Version;
      Title = string.Format("316 Livewire - Main Window (SW-027-{0}.{1})", version.Major, version.Minor);

      // Registration runs after InitializeComponent, so each handler can rely on this window's
      // named controls already existing when it is called.
      RegisterWindows();
    }

    private void RegisterWindows()
    {
      Mediator.Instance.Register("MessageBox Window", ShowMessageBox);
      Mediator.Instance.Register("Terminal Window", ShowTerminalWindow);
      Mediator.Instance.Register("Commands Window", ShowCommandsWindow);
      Mediator.Instance.Register("BluetoothNameChange Window", ShowBluetoothNameChangeWindow);
      Mediator.Instance.Register("FirmwareUploader Window", ShowFirmwareUploaderWindow);
      Mediator.Instance.Register("AdvancedSettings Window", ShowAdvancedSettingsWindow);
      // SaveBeforeExit window
      Mediator.Instance.Register("SaveBeforeExit Window", 
        ShowSaveBeforeExitWindow);
    }

    #region RegisterWindow Methods

    /// <summary>
    /// The parameter must be the message string, or the cast throws; the result is always null.
    /// </summary>
    private object ShowMessageBox(object param)
    {
      WindowMessageBox windowMessageBox = new WindowMessageBox((string)param);
      // For a Window, GetWindow(this) returns the window itself, so the message box is owned by
      // the main window and stays in front of it.
      windowMessageBox.Owner = GetWindow(this);
      windowMessageBox.ShowDialog();

      return null;
    }

    private object ShowTerminalWindow(object param)
    {
      // The parameter must be a Detector; the terminal dialog is modal and the result is always
      // null.
      WindowTerminal windowTerminal = new WindowTerminal((Detector)param);
      windowTerminal.Owner = GetWindow(this);
      windowTerminal.ShowDialog();

      return null;
    }

    /// <summary>
    /// Shows Windows Commands Window
    /// If return is true, Commands were issued
    /// If return is false, Commands were not issued
    /// </summary>
    /// <param name="param">Detector</param>
    /// <returns>bool</returns>
    private object ShowCommandsWindow(object param)
    {
      // WindowCommands always sets its DialogResult as it closes, so the boxed result casts to
      // bool.
      WindowCommands windowCommands = new WindowCommands((Detector)param);
      windowCommands.Owner = GetWindow(this);
      windowCommands.ShowDialog();

      return windowCommands.DialogResult;
    }

    /// <summary>
    /// Not registered with the Mediator; the Documents toolbar button calls it directly, so it
    /// takes no parameter.
    /// </summary>
    private object ShowProductManualWindow()
    {
      WindowProductManual windowProductManual = new WindowProductManual();
      windowProductManual.Owner = this;
      windowProductManual.ShowDialog();

      return null;
    }

    private object ShowBluetoothNameChangeWindow(object param)
    {
      WindowNameChange windowNameChange = new WindowNameChange((Detector)param);
      windowNameChange.Owner = this;
      windowNameChange.ShowDialog();

      return null;
    }

    private object ShowFirmwareUploaderWindow(object param)
    {
      // The returned DialogResult is set by WindowFirmwareUploader.OnClosing: true when the view
      // model reports UploadResults.Succeeded, otherwise false.
      WindowFirmwareUploader windowFirmwareUploader = new WindowFirmwareUploader((Detector)param);
      windowFirmwareUploader.Owner = this;
      windowFirmwareUploader.ShowDialog();

      return windowFirmwareUploader.DialogResult;
    }

    private object ShowAdvancedSettingsWindow(object param)
    {
      WindowAdvancedSettings windowAdvancedSettings = new WindowAdvancedSettings((Detector)param);
      windowAdvancedSettings.Owner = this;
      windowAdvancedSettings.ShowDialog();

      return null;
    }

    /// <summary>
    /// The parameter is ignored; the result is a boxed bool, true for Yes and false for No, and
    /// false stays the default for any other result.
    /// </summary>
    private object ShowSaveBeforeExitWindow(object param)
    {
      bool result = false;

      MessageBoxResult res = MessageBox.Show("Would you like to save before exiting?",
        "Closing Application", MessageBoxButton.YesNo, MessageBoxImage.Question);

      if (res == MessageBoxResult.Yes)
      {
        result = true;
      }
      else if (res == MessageBoxResult.No)
      {
        result = false;
      }

      return result;
    }
    #endregion

    /// <summary>
    /// Dispatches on the button's XAML Name, so renaming a button in the XAML silently stops its
    /// case from matching; Screen, Graph, Save and Exit fall through with no action here.
    /// </summary>
    private void AgdButton_OnClicked(object sender, RoutedEventArgs e)
    {
      AgdButtons.AgdButton agdButton = (AgdButtons.AgdButton)sender;

      switch (agdButton.Name)
      {
        case "AgdButtonTerminal":
          // The password, command and parameter are all set before the box is made visible, so a
          // correct password runs StandardCommand with "Terminal".
          authenticationBox.RequiredPassword = "<TERMINAL_PASSWORD>";
          authenticationBox.ValidPasswordCommand = ((WindowMainVM)DataContext).StandardCommand;
          authenticationBox.ValidPasswordCommandParameter = "Terminal";
          authenticationBox.Visibility = System.Windows.Visibility.Visible;
          break;
        case "AgdButtonRefresh":
          // Setting index 0 raises SelectionChanged only when the index actually changes, which
          // then resends the lane to LaneChangedCommand; if Lane 1 is already selected nothing
          // happens.
          comboBoxSelectedLane.SelectedIndex = 0;
          break;
        case "AgdButtonLoop":
          // Same authentication flow as Terminal but with the setup password, switching the view
          // model into "EditLoop" mode on success.
          authenticationBox.RequiredPassword = "<SETUP_PASSWORD>";
          authenticationBox.ValidPasswordCommand = ((WindowMainVM)DataContext).ChangeApplicationModeCommand;
          authenticationBox.ValidPasswordCommandParameter = "EditLoop";
          authenticationBox.Visibility = System.Windows.Visibility.Visible;
          break;
        case "AgdButtonZone":
        {
          // Yes sends "EditZone,Auto", No sends "EditZone,Manual", and Cancel changes nothing; the
          // mode and its option travel as one comma-separated string.
          MessageBoxResult messageBoxResult = MessageBox.Show("Would you like Livewire to automatically configure a valid zone?", 
          "Auto Zone Setup", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

          if (messageBoxResult == MessageBoxResult.Yes)
          {
            ((WindowMainVM)DataContext).ChangeApplicationModeCommand.Execute("EditZone,Auto");
          }
          else if (messageBoxResult == MessageBoxResult.No)
          {
            ((WindowMainVM)DataContext).ChangeApplicationModeCommand.Execute("EditZone,Manual");
          }
          break;
        }
        case "AgdButtonDocuments":
          ShowProductManualWindow();
          break;
      }
    }

    private void Window_KeyUp(object sender, KeyEventArgs e)
    {
      // Escape from any edit mode sends the view model back to "Standard" mode.
      if (e.Key == Key.Escape)
      {
        ((WindowMainVM)DataContext).ChangeApplicationModeCommand.Execute("Standard");
      }
    }

    private void comboBoxSelectedLane_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // ComboBoxItem derives from ListBoxItem, so the cast holds for the XAML items, and their
      // Content such as "Lane 2" is the text passed to LaneChangedCommand.
      ListBoxItem comboBoxItem = (ListBoxItem)comboBoxSelectedLane.SelectedItem;
      ((WindowMainVM)DataContext).LaneChangedCommand.Execute(comboBoxItem.Content.ToString());
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Run window cleanup code.
      WindowMainVM windowMain = (WindowMainVM)DataContext;
      // The close is never cancelled here; the view model only gets to run its cleanup before the
      // window closes.
      windowMain.WindowClosingCommand.Execute(null);
    }
  }
}
