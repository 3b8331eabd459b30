/*
 * Reads the detector's presence value when the view model is built and writes a new one when the
 * Update button is pressed, each on a BackgroundWorker so the spinner can show meanwhile. Both
 * paths call Stop on the shared Detector before sending, report through the Mediator's "MessageBox
 * Window" id, and hide the spinner when done. Closing the window sends an empty command to the
 * same detector.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using Livewire316.Models;
using Livewire316.Utilities;
using Livewire316.Base;

namespace Livewire316.ViewModels {
    class WindowAdvancedSettingsVM : PropertyChangedNotifier {
        private string _spinnerText = "";
        public string SpinnerText {
            get { return _spinnerText; }
            set {
                _spinnerText = value;
                RaisePropertyChanged("SpinnerText");
            }
        }

        private string _spinnerSubText = "";
        public string SpinnerSubText {
            get { return _spinnerSubText; }
            set {
                _spinnerSubText = value;
                RaisePropertyChanged("SpinnerSubText");
            }
        }

        private Visibility _spinnerVisibility = Visibility.Hidden;
        public Visibility SpinnerVisibility {
            get { return _spinnerVisibility; }
            set {
                _spinnerVisibility = value;
                RaisePropertyChanged("SpinnerVisibility");
            }
        }

        /// <summary>
        /// Starts at 3 and keeps that value when the query fails, so the screen shows 3 until a
        /// reply has been parsed.
        /// </summary>
        private int _Presence = 3;
        public int Presence {
            get { return _Presence; }
            set {
                _Presence = value;
                RaisePropertyChanged("Presence");
            }
        }

        // Command for when the button is clicked
        private RelayCommand _ButtonClickCommand;
        public ICommand ButtonClickCommand {
            get {
                if (_ButtonClickCommand == null) {
                    // Built once on first read and reused; whatever parameter the view passes with
                    // the command reaches ProcessButtonClickCommand.
                    _ButtonClickCommand = new RelayCommand(param => this.ProcessButtonClickCommand(param));
                }
                return _ButtonClickCommand;
            }
        }

        // Command for when the window is closing
        private RelayCommand _WindowClosingCommand;
        public ICommand WindowClosingCommand {
            get {
                if (_WindowClosingCommand == null) {
                    _WindowClosingCommand = new RelayCommand(this.ProcessWindowClosingCommand);
                }
                return _WindowClosingCommand;
            }
        }

        private Detector DetectorHandler;

        /// <summary>
        /// The read starts from the constructor, so SpinnerVisibility is already Visible before the
        /// constructor returns.
        /// </summary>
        public WindowAdvancedSettingsVM(Detector CurrentDetector) {
            DetectorHandler = CurrentDetector;
            GetCurrentSettings();
        }

        private void GetCurrentSettings() {
            SpinnerText = " Querying Detector Settings ";
            SpinnerSubText = "This may take a few seconds...";
            SpinnerVisibility = Visibility.Visible;
            BackgroundWorker TheWorker = new BackgroundWorker();
            TheWorker.DoWork += (sender, e) => {
                DetectorHandler.Stop();

                string Result = string.Empty;

                int Index;
                // Reading succeeds only when SendCommand returns true and the second token of the
                // reply parses as an integer; if that token were "5", Presence becomes 5,
                // otherwise Presence keeps its value and the worker reports false.
                if (DetectorHandler.SendCommand("*PRESENCE?", "#PRESENCE?", out Result)) {
                    string[] Tokens = Result.Split(DetectorHandler.StandardCommandDelimiters);
                    if (int.TryParse(Tokens[1], out Index)) {
                        this.Presence = Index;

                        e.Result = true;
                    } else {
                        e.Result = false;
                    }
                } else {
                    e.Result = false;
                }
            };
            TheWorker.RunWorkerCompleted += (sender, e) => {
                // DoWork sets e.Result to a bool on every path, which this unboxing cast relies
                // on.
                if (!(bool)e.Result) {
                    Mediator.Instance.SendMessage("MessageBox Window", "Warning\r\rFailed to read detector settings.");
                }
                SpinnerVisibility = Visibility.Hidden;
            };
            TheWorker.RunWorkerAsync();
        }

        private void SetNewSettings() {
            SpinnerText = " Storing New Settings ";
            SpinnerSubText = "This may take a few seconds...";
            SpinnerVisibility = Visibility.Visible;
            BackgroundWorker TheWorker = new BackgroundWorker();
            TheWorker.DoWork += (sender, e) => {
                DetectorHandler.Stop();

                // With Presence 5 this builds "*PRESENCE=5\r", and the bool SendCommand returns
                // becomes the worker's result.
                string Command = string.Format("*PRESENCE={0}\r", Presence);

                e.Result = DetectorHandler.SendCommand(Command, "#PRESENCE=");
            };
            TheWorker.RunWorkerCompleted += (sender, e) => {
                if ((bool)e.Result) {
                    Mediator.Instance.SendMessage("MessageBox Window", "Operation Complete\r\rDetector settings have been updated.");
                    SpinnerVisibility = Visibility.Hidden;

                    // The window is found by name, so closing only works while the settings window
                    // is named "AdvancedSettingsWindow"; the success message is sent before the
                    // close.
                    var window = ObjectAppropriator.GetWindowByName("AdvancedSettingsWindow");       // Get the window we want to close
                    window.Close();
                } else {
                    Mediator.Instance.SendMessage("MessageBox Window", "Warning\r\rFailed to store new settings.");
                    SpinnerVisibility = Visibility.Hidden;
                }
            };
            TheWorker.RunWorkerAsync();
        }

        // Process the button click
        void ProcessButtonClickCommand(object param) {
            // Any parameter other than "Update", including null or a non-string, is ignored.
            switch (param as string) {
                case "Update":
                    this.SetNewSettings();
                    break;
            }
        }

        void ProcessWindowClosingCommand(object param) {
            DetectorHandler.SendCommand("");        // Send an empty string to get back to the stopped state
        }
    }
}
