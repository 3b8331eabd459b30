/*
 * View model for the Bluetooth rename dialog. On construction it reads the device's current name
 * on a BackgroundWorker, stopping the detector first, and splits a name of three dash-separated
 * parts into a fixed prefix and an editable suffix. The Update button writes prefix plus new
 * suffix back the same way. Both operations show the spinner while they run, report failure
 * through the Mediator's "MessageBox Window", and hide the spinner when they finish. Closing the
 * window sends a command to the detector.
 */
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using Livewire316.Base;
using Livewire316.Models;
using Livewire316.Utilities;


namespace Livewire316.ViewModels
{
  internal class WindowNameChangeVM : PropertyChangedNotifier
  {
    #region Private Member Variables

    private string _spinnerText = "";
    private string _spinnerSubText = "";
    private Visibility _spinnerVisibility = Visibility.Hidden;
    private string _BluetoothPrefix = "";
    private string _BluetoothSuffixCurrent = "";
    private string _BluetoothSuffixNew = "";
    /// <summary>
    /// Upper limit for the editable field: 13 when only the suffix is edited, 24 when the whole
    /// name is editable.
    /// </summary>
    private int _MaxBluetoothNameLength = 13;

    // Commands
    private RelayCommand _ButtonClickCommand;
    private RelayCommand _WindowClosingCommand;

    // Other variables
    private Detector DetectorHandler;

    #endregion

    #region Public Properties

    public string SpinnerText { get { return _spinnerText; } set { _spinnerText = value; RaisePropertyChanged("SpinnerText"); } }

    public string SpinnerSubText { get { return _spinnerSubText; } set { _spinnerSubText = value; RaisePropertyChanged("SpinnerSubText"); } }

    public Visibility SpinnerVisibility { get { return _spinnerVisibility; } set { _spinnerVisibility = value; RaisePropertyChanged("SpinnerVisibility"); } }

    public string BluetoothPrefix { get { return _BluetoothPrefix; } set { _BluetoothPrefix = value; RaisePropertyChanged("BluetoothPrefix"); } }

    public string BluetoothSuffixCurrent { get { return _BluetoothSuffixCurrent; } set { _BluetoothSuffixCurrent = value; RaisePropertyChanged("BluetoothSuffixCurrent"); } }

    public string BluetoothSuffixNew { get { return _BluetoothSuffixNew; } set { _BluetoothSuffixNew = value; RaisePropertyChanged("BluetoothSuffixNew"); } }

    public int MaxBluetoothNameLength { get { return _MaxBluetoothNameLength; } set { _MaxBluetoothNameLength = value; RaisePropertyChanged("MaxBluetoothNameLength"); } }

    #endregion

    #region Commands
    public ICommand ButtonClickCommand
    {
      get
      {
        if (_ButtonClickCommand == null)
        {
          // Created on first access and then reused, so the view always binds to the same command
          // instance.
          _ButtonClickCommand = new RelayCommand(
            param => this.ProcessButtonClickCommand(param));
        }
        return _ButtonClickCommand;
      }
    }

    public ICommand WindowClosingCommand
    {
      get
      {
        if (_WindowClosingCommand == null)
        {
          _WindowClosingCommand = new RelayCommand(
            param => this.ProcessWindowClosingCommand(param));
        }
        return _WindowClosingCommand;
      }
    }
    #endregion

    /// <summary>Constructor</summary>
    public WindowNameChangeVM(Detector CurrentDetector)
    {
      // Store reference to detector object
      DetectorHandler = CurrentDetector;

      // The query starts immediately, so the spinner is already showing when the dialog first
      // appears.
      GetBluetoothName();
    }

    #region Private Methods
    private void GetBluetoothName()
    {
      SpinnerText = " Querying Bluetooth Name ";
      SpinnerSubText = "This may take a few seconds...";
      SpinnerVisibility = Visibility.Visible;

      // Start background worker
      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork +=
        delegate(object sender, DoWorkEventArgs e)
        {
          // The detector is stopped before the name is queried, and every later worker stops it
          // again before writing.
          DetectorHandler.Stop();

          string newName;
          // The bool from GetBluetoothName becomes e.Result, which RunWorkerCompleted reads on
          // completion; the name is split whatever that bool is.
          e.Result = DetectorHandler.GetBluetoothName(out newName);

          // Split the name
          string[] myNameArray = newName.Split('-');

          // If name length is 3 then all is well
          if (myNameArray.Length == 3)
          {
            // For "AA-BB-CC" the prefix is "AA-BB-" and both suffixes are "CC", so only "CC" can
            // be edited.
            BluetoothPrefix = myNameArray[0] + "-" + myNameArray[1] + "-";
            BluetoothSuffixCurrent = BluetoothSuffixNew = myNameArray[2];
            MaxBluetoothNameLength = 13;
          }
          else
          {
            // Default to displaying a full length editable name field
            BluetoothPrefix = "";
            // Any other dash count, for example "AA-BB" or "AA-BB-CC-DD", puts the whole name in
            // the editable field with an empty prefix.
            BluetoothSuffixCurrent = BluetoothSuffixNew = newName;
            MaxBluetoothNameLength = 24;
          }
        };

      worker.RunWorkerCompleted +=
        delegate(object sender, RunWorkerCompletedEventArgs e)
        {
          // Check if return value indicates success or fail
          if ((bool)e.Result == false)
          {
            // The message text starts with a heading line, then a blank line, then the detail;
            // WindowMain shows it as a modal message box.
            Mediator.Instance.SendMessage("MessageBox Window",
                "Warning\r" +
                "\rFailed to read Bluetooth name.");
          }

          // Hide spinner
          SpinnerVisibility = Visibility.Hidden;
        };
      // Start the worker thread.
      worker.RunWorkerAsync();
    }

    /// <summary>
    /// Writes prefix plus edited suffix, so with an empty prefix the edited text becomes the whole
    /// name.
    /// </summary>
    private void SetBluetoothName()
    {
      SpinnerText = " Setting Bluetooth Name ";
      SpinnerSubText = "This may take a few seconds...";
      SpinnerVisibility = Visibility.Visible;

      // Start background worker
      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork +=
        delegate(object sender, DoWorkEventArgs e)
        {
          DetectorHandler.Stop();
          // The result of SetBluetoothName decides, on completion, whether the new suffix is kept
          // or reverted.
          e.Result = DetectorHandler.SetBluetoothName(BluetoothPrefix + BluetoothSuffixNew);
        };

      worker.RunWorkerCompleted +=
        delegate(object sender, RunWorkerCompletedEventArgs e)
        {
          // Check if return value indicates success or fail
          if ((bool)e.Result == true)
          {
            // Store current name
            BluetoothSuffixCurrent = BluetoothSuffixNew;
            // Inform User
            Mediator.Instance.SendMessage("MessageBox Window",
              "Operation Complete\r" +
              "\rBluetooth name has changed successfully.");
          }
          else
          {
            // Revert to original name
            BluetoothSuffixNew = BluetoothSuffixCurrent;
            // The edit field has already been reset to the last name known to be on the device.
            Mediator.Instance.SendMessage("MessageBox Window",
              "Warning\r" +
              "\rFailed to set Bluetooth name.");
          }

          // Hide spinner
          SpinnerVisibility = Visibility.Hidden;
        };
      // Start the worker thread.
      worker.RunWorkerAsync();
    }

    #endregion

    #region Private Command Processing

    /// <summary>
    /// Only the "Update" parameter does anything; any other string, or a parameter that is not a
    /// string (which becomes null), is ignored.
    /// </summary>
    private void ProcessButtonClickCommand(object param)
    {
      string button = param as string;
      switch (button)
      {
        case "Update":
          SetBluetoothName();
          break;
      }
    }

    /// <summary>
    /// Runs from the view's closing path, so this command reaches the detector each time the dialog
    /// closes.
    /// </summary>
    private void ProcessWindowClosingCommand(object param)
    {
      // Put detector back into monitor mode
      DetectorHandler.SendCommand("");
    }
    #endregion
  }
}
