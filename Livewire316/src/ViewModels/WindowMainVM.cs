/*
 * Drives the main installer window. It finds radar detectors over Bluetooth, connects to the
 * chosen one and downloads its zone, loop and road settings. It then moves the screen between the
 * Initialisation, Angle, Validation and Configuration modes, and every mode change goes through
 * the ConfigMode setter, which calls SetupScreen to set banners, toolbar flags, bin colours and
 * the one-second ConfigUpdate timer. Target messages from the detector feed per-bin counts and
 * occupancy into BinStates: in Angle mode the timer ranks those bins to suggest a tilt, and in
 * Configuration mode the counts seed an automatic zone. Work that can block runs on background
 * threads or BackgroundWorkers and comes back through the GuiThread dispatcher captured at
 * construction. The usual order is FindDetectors, SearchDiscovery, ConnectToDevice,
 * ConnectionComplete and DownloadParameters, then either the road selector with
 * ConfigurationChanged or Validation directly, with Run starting the target stream.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;
using System.Linq;
using Livewire316.Base;
using Livewire316.Utilities;
using Livewire316.Models;
using Livewire316.CustomTypes;

using Bins = Livewire316.Models.Detector.DetectorMaximumBins;
using Lanes = Livewire316.UserControls.RoadView.Lanes;
using RoadTypes = Livewire316.UserControls.RoadView.RoadTypes;
using ArrowTypes = Livewire316.UserControls.RoadView.ArrowTypes;
using DetectionModes = Livewire316.UserControls.RoadView.DetectionModes;

namespace Livewire316.ViewModels
{
    /// <summary>
    /// Every public property raises a change notification under its own name so the bound view
    /// refreshes. Zone and loop settings are held twice: once as the copy last read from or written
    /// to the detector, and once as the copy the view shows and edits.
    /// </summary>
    internal class WindowMainVM : PropertyChangedNotifier
    {
        #region Class Attributes

        /// <summary>
        /// Every Bluetooth search, connection, upload, download and run or stop request goes
        /// through this one Detector instance. Its events are hooked in FindDetectors and Run.
        /// </summary>
        public Detector      DetectorHandler = new Detector();
        public ConfigTypes   _configMode;
        /// <summary>
        /// The Detector* zone and loop values mirror what the device holds. DownloadParameters
        /// fills them, and SaveZone changes them only after an upload succeeds.
        /// </summary>
        private int          _detectorZoneStart = DefaultZoneStart;
        private int          _detectorZoneEnd = DefaultZoneEnd;
        /// <summary>
        /// These are the view-side zone bounds, edited by the user or by AutoGenerateZoneBins and
        /// sent by SaveZone. Angle mode sets both to 0 so no zone is drawn, and entering Validation
        /// copies the Detector* values over them.
        /// </summary>
        private int          _guiZoneStart = DefaultZoneStart;
        private int          _guiZoneEnd = DefaultZoneEnd;

        public ObservableCollection<Client> _clients;
        /// <summary>
        /// Holds one Bin per interleaved target bin, in bin order. Entry i holds bin number i + 2,
        /// so every lookup by bin number subtracts 2.
        /// </summary>
        public ObservableCollection<Bin> _binStates;

        /// <summary>
        /// The view falls back to these zone and loop values after a download, until Validation
        /// copies the device's values over them.
        /// </summary>
        private const int DefaultZoneStart = 2;
        private const int DefaultZoneEnd = 5;
        private const int DefaultLoopBin = 0;

        /// <summary>
        /// Forced to StateFlowing by the road selector, Angle and Configuration; only in Validation
        /// is it copied from the detector.
        /// </summary>
        private Detector.RoadStates _RoadState;

        /// <summary>
        /// This is captured while the field initialiser runs, so it is the dispatcher of the thread
        /// that builds this object, and the view model must be created on the UI thread.
        /// DownloadParameters compares the current dispatcher against it to decide whether to
        /// re-invoke itself.
        /// </summary>
        private Dispatcher GuiThread = Dispatcher.CurrentDispatcher;

        // Flags ...................................................................

        private bool     _bluetoothHardwareAvailable;
        private bool     _searching;
        private bool     _roadConfigured;
        private bool     _displayRoadSelector;
        private bool     _editLoop;
        private bool     _editZone;
        private int      _detectorLoopBin;
        private int      _guiLoopBin;
        /// <summary>
        /// Ticks on the GUI thread once a second. SetupScreen starts it for Angle mode and stops it
        /// for Validation, and closing the window stops it as well.
        /// </summary>
        private DispatcherTimer ConfigUpdate = new DispatcherTimer();
        private bool     _bluetoothDeviceSelected;
        /// <summary>
        /// Cycles through 0, 1, 2 and 3 on each tick that shows a waiting message, adding no dots,
        /// then one, two or three dots to the suggestion.
        /// </summary>
        private int      AngleAnimationCounter;
        /// <summary>
        /// Outside Angle mode, a highlighted bin is cleared once its last target is more than this
        /// many milliseconds old.
        /// </summary>
        private int      DetectionHoldTimeMS = 500;
        /// <summary>
        /// Counts detections across all bins since the last ResetBins. It is the denominator for
        /// every bin's Occupancy percentage.
        /// </summary>
        private int      DetectionCount { get; set; }

        /// <summary>
        /// Holds ten enable flags for the toolbar buttons, indexed as listed in ToolbarEnabled.
        /// </summary>
        public ObservableCollection<bool> _toolbarItemEnabled;
        private bool     _continueEnabled;

        // Screen Text & Visibility ................................................

        private Visibility _buttonContinueVisibility = Visibility.Collapsed;

        private string   _bannerText = "";
        private Visibility _bannerVisibility = Visibility.Hidden;

        private string   _suggestionText = "";
        private Visibility _suggestionVisibility = Visibility.Collapsed;

        private string   _infoBalloonText = "";
        private Visibility _infoBalloonVisibility = Visibility.Hidden;

        private string   _spinnerText = "";
        private string   _spinnerSubText = "";
        private Visibility _spinnerVisibility = Visibility.Collapsed;

        /// <summary>
        /// Bin number of the last counted target. A following target in the same bin is not
        /// counted, so consecutive reports from one bin add a single count.
        /// </summary>
        private int LastDetectBin;

        private bool _dualLaneAvailable;

        private Color _ZoneColour = Bin.BinColours.DefaultZone;

        /// <summary>
        /// The declared order matters: the Continue button tests ConfigMode &lt; Validation, which
        /// holds only for Initialisation and Angle.
        /// </summary>
        public enum ConfigTypes { Initialisation, Angle, Validation, Configuration };

        enum ToolbarStates { Disabled, AngleScreen, RunningScreen, ConfigScreen };

        // Road View Values ........................................................

        private RoadTypes _RoadType;
        private DetectionModes _BinMode;
        private Lanes _Lane;
        /// <summary>
        /// The pair Straight and None is the same pair ReadGuiParams sets for single-carriageway
        /// roads.
        /// </summary>
        private ArrowTypes _ArrowOne = ArrowTypes.Straight;
        private ArrowTypes _ArrowTwo = ArrowTypes.None;
        /// <summary>
        /// These are bin numbers, not BinStates indices, bounding where traffic is expected in
        /// Angle mode. SetupScreen sets them from StopLineDistance and RoadType.
        /// </summary>
        private int AngleZoneStart;
        private int AngleZoneEnd;
        /// <summary>
        /// Stays 1 until ReadGuiParams loads the stored value; a distance of 1 puts the angle zone
        /// at bin 2.
        /// </summary>
        private double _StopLineDistance = 1;
        private bool _RightHandTraffic;

        // Relay Commands
        private RelayCommand _StandardCommand;
        private RelayCommand _BluetoothDeviceSelectedCommand;
        private RelayCommand _RoadSelectedCommand;
        private RelayCommand _LaneChangedCommand;
        private RelayCommand _ChangeApplicationModeCommand;
        private RelayCommand _WindowClosingCommand;

        #endregion

        /*  Object Construction Handling  */

        #region Constructor

        public WindowMainVM()
        {
            // Populate arrays
            _clients = new ObservableCollection<Client>();

            _binStates = new ObservableCollection<Bin>();
            _toolbarItemEnabled = new ObservableCollection<bool>();
            
            // Populate collections for target data handling
            for (int BinIndex = 0; BinIndex < (int)Bins.TargetDataInterleavedBins; BinIndex++)
            {
                // Bin numbers start at 2, so index 0 is bin 2. The target handler, SetupScreen and
                // AutoGenerateZoneBins all rely on this offset.
                Bin buffer = new Bin(false);
                buffer.BinNumber = BinIndex + 2;
                _binStates.Add(buffer);
            }

            // Creates ten flags with only index 3 on, the same pattern ToolbarEnabled uses for
            // Disabled. The collection must hold ten items before ToolbarEnabled indexes into it.
            for (int i = 0; i <10; i++)
            {
                if (i == 3)
                    _toolbarItemEnabled.Add(true);
                else
                    _toolbarItemEnabled.Add(false);
            }

            // Sets a one-second period for the angle suggestion timer. The tick handler is
            // attached once here, although the timer is started and stopped many times.
            ConfigUpdate.Interval = new TimeSpan(0, 0, 1);
            ConfigUpdate.Tick += ConfigUpdate_Tick;

            // Discovery starts as soon as the view model exists, so devices appear in the window
            // without any user action.
            FindDetectors();
        }
      

        /// <summary>
        /// If SetupBluetooth reports usable hardware, this hooks the discovery and connection
        /// events and starts a search. Otherwise it hands polling to a background thread, which
        /// calls back into this method once hardware appears.
        /// </summary>
        private void FindDetectors()
        {
            // Let's try and connect to a Microwave Inductance Loop
            if (DetectorHandler.SetupBluetooth() == true)
            {
                BluetoothHardwareAvailable = true;

                // These handlers fill the device list, clear Searching when the search ends, and
                // handle the result of the connection started by ConnectToDevice. A retry removes
                // them first, so each stays hooked once.
                DetectorHandler.SearchDiscovery -= DetectorHandler_SearchDiscovery;
                DetectorHandler.SearchComplete -= DetectorHandler_SearchComplete;
                DetectorHandler.ConnectionComplete -= DetectorHandler_ConnectionComplete;
                DetectorHandler.SearchDiscovery += DetectorHandler_SearchDiscovery;
                DetectorHandler.SearchComplete += DetectorHandler_SearchComplete;
                DetectorHandler.ConnectionComplete += DetectorHandler_ConnectionComplete;
       
                DetectorHandler.SearchStart();
                Searching = true;
            }
            else
            {
                BluetoothHardwareAvailable = false;
                // Polling runs on its own thread so the window stays responsive. IsBackground lets
                // the process exit while the thread is still waiting.
                Thread thread = new Thread(new ThreadStart(this.WaitForBluetoothDongle));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Retries SetupBluetooth every 100 ms with no limit. It then calls FindDetectors through
        /// Invoke on the GUI thread, where the success branch runs because setup now reports true.
        /// </summary>
        private void WaitForBluetoothDongle()
        {
            while (DetectorHandler.SetupBluetooth() == false)
                Thread.Sleep(100);
            GuiThread.Invoke(new Action(() => { FindDetectors(); }));
        }

        /// <summary>
        /// Merges DetectorHandler.Clients into the bound Clients list by matching on Address: a
        /// known device only has its Name refreshed, and an unknown one is appended. Appends go
        /// through GuiThread because the collection is bound to the view.
        /// </summary>
        private void DetectorHandler_SearchDiscovery(object sender, EventArgs e)
        {
            bool Found;

            // Propogate the detected devices up to the gui
            foreach (Client ModelClient in DetectorHandler.Clients)
            {
                // Found turns true on any address match, so a device already listed is never added
                // twice, whatever name it now reports.
                Found = false;
                foreach (Client ViewModelClient in Clients)
                {
                    if (ViewModelClient.Address == ModelClient.Address)
                    {
                        if (ViewModelClient.Name != ModelClient.Name)   // Device name may have been updated !
                            ViewModelClient.Name = ModelClient.Name;
                        Found = true;
                    }
                }
                if (Found == false)
                    GuiThread.Invoke(new Action(() =>
                    {
                        Clients.Add(ModelClient);
                    }));
            }
        }

        private void DetectorHandler_SearchComplete(object sender, EventArgs e)
        {
            // Only clears the flag; devices found so far stay in the list.
            Searching = false;
        }

        #endregion

        /*  Public Properties */

        #region Public Properties

        public ConfigTypes ConfigMode
        {
            get { return _configMode; }
            // The field is stored before SetupScreen runs because SetupScreen switches on
            // ConfigMode. Setting the same mode again still re-runs SetupScreen, so re-entering
            // Angle repaints the bins and restarts the timer.
            set
            {
                _configMode = value;
                SetupScreen();
                RaisePropertyChanged("ConfigMode");
            }
        }

        /// <summary>
        /// Has no setter: the view binds to this single collection and sees devices as they are
        /// added.
        /// </summary>
        public ObservableCollection<Client> Clients
        {
            get { return _clients; }
        }

        public ObservableCollection<Bin> BinStates
        {
            get { return _binStates; }
        }

        public Detector.RoadStates RoadState
        {
            get { return _RoadState; }
            set
            {
                _RoadState = value;
                RaisePropertyChanged("RoadState");
            }
        }

        public bool BluetoothHardwareAvailable
        {
            get { return _bluetoothHardwareAvailable; }
            set
            {
                _bluetoothHardwareAvailable = value;
                RaisePropertyChanged("BluetoothHardwareAvailable");
            }
        }

        public bool Searching
        {
            get { return _searching; }
            set
            {
                _searching = value;
                RaisePropertyChanged("Searching");
            }
        }

        public bool RoadConfigured
        {
            get { return _roadConfigured; }
            set
            {
                _roadConfigured = value;
                RaisePropertyChanged("RoadConfigured");
            }
        }

        public bool DisplayRoadSelector
        {
            get { return _displayRoadSelector; }
            set
            {
                _displayRoadSelector = value;
                RaisePropertyChanged("DisplayRoadSelector");
            }
        }

        public bool EditLoop
        {
            get { return _editLoop; }
            set
            {
                _editLoop = value;
                RaisePropertyChanged("EditLoop");
            }
        }


        public bool EditZone
        {
            get { return _editZone; }
            set
            {
                _editZone = value;
                RaisePropertyChanged("EditZone");
            }
        }

        public int DetectorLoopBin
        {
            get { return _detectorLoopBin; }
            set
            {
                _detectorLoopBin = value;
                RaisePropertyChanged("DetectorLoopBin");
            }
        }

        /// <summary>
        /// Set to 0 in Angle mode and after a download; AutoGenerateZoneBins moves it only when it
        /// is already non-zero.
        /// </summary>
        public int GuiLoopBin
        {
            get { return _guiLoopBin; }
            set
            {
                _guiLoopBin = value;
                RaisePropertyChanged("GuiLoopBin");
            }
        }

        public int DetectorZoneStart
        {
            get { return _detectorZoneStart; }
            set
            {
                _detectorZoneStart = value;
                RaisePropertyChanged("DetectorZoneStart");
            }
        }

        public int DetectorZoneEnd
        {
            get { return _detectorZoneEnd; }
            set
            {
                _detectorZoneEnd = value;
                RaisePropertyChanged("DetectorZoneEnd");
            }
        }

        public int GuiZoneStart
        {
            get { return _guiZoneStart; }
            set
            {
                _guiZoneStart = value;
                RaisePropertyChanged("GuiZoneStart");
            }
        }

        public int GuiZoneEnd
        {
            get { return _guiZoneEnd; }
            set
            {
                _guiZoneEnd = value;
                RaisePropertyChanged("GuiZoneEnd");
            }
        }


        public bool BluetoothDeviceSelected
        {
            get { return _bluetoothDeviceSelected; }
            set
            {
                _bluetoothDeviceSelected = value;
                RaisePropertyChanged("BluetoothDeviceSelected");
            }
        }

        public ObservableCollection<bool> ToolbarItemEnabled
        {
            get { return _toolbarItemEnabled; }
        }

        public Visibility ButtonContinueVisibility
        {
            get { return _buttonContinueVisibility; }
            set
            {
                _buttonContinueVisibility = value;
                RaisePropertyChanged("ButtonContinueVisibility");
            }
        }

        public string BannerText
        {
            get { return _bannerText; }
            set
            {
                _bannerText = value;
                RaisePropertyChanged("BannerText");
            }
        }

        public Visibility BannerVisibility
        {
            get { return _bannerVisibility; }
            set
            {
                _bannerVisibility = value;
                RaisePropertyChanged("BannerVisibility");
            }
        }

        public string SuggestionText
        {
            get { return _suggestionText; }
            set
            {
                _suggestionText = value;
                RaisePropertyChanged("SuggestionText");
            }
        }

        public Visibility SuggestionVisibility
        {
            get { return _suggestionVisibility; }
            set
            {
                _suggestionVisibility = value;
                RaisePropertyChanged("SuggestionVisibility");
            }
        }

        public bool ContinueEnabled
        {
            get { return _continueEnabled; }
            set
            {
                _continueEnabled = value;
                RaisePropertyChanged("ContinueEnabled");
            }
        }

        public string InfoBalloonText
        {
            get { return _infoBalloonText; }
            set
            {
                _infoBalloonText = value;
                RaisePropertyChanged("InfoBalloonText");
            }
        }

        public Visibility InfoBalloonVisibility
        {
            get { return _infoBalloonVisibility; }
            set
            {
                _infoBalloonVisibility = value;
                RaisePropertyChanged("InfoBalloonVisibility");
            }
        }

        public string SpinnerText
        {
            get { return _spinnerText; }
            set
            {
                _spinnerText = value;
                RaisePropertyChanged("SpinnerText");
            }
        }

        public string SpinnerSubText
        {
            get { return _spinnerSubText; }
            set
            {
                _spinnerSubText = value;
                RaisePropertyChanged("SpinnerSubText");
            }
        }

        public Visibility SpinnerVisibility
        {
            get { return _spinnerVisibility; }
            set
            {
                _spinnerVisibility = value;
                RaisePropertyChanged("SpinnerVisibility");
            }
        }

        public bool DualLaneAvailable
        {
            get { return _dualLaneAvailable; }
            set
            {
                _dualLaneAvailable = value;
                RaisePropertyChanged("DualLaneAvailable");
            }
        }

        public RoadTypes RoadType
        {
            get { return _RoadType; }
            set
            {
                _RoadType = value;
                RaisePropertyChanged("RoadType");
            }
        }

        public DetectionModes BinMode
        {
            get { return _BinMode; }
            set
            {
                _BinMode = value;
                RaisePropertyChanged("BinMode");
            }
        }


        public Color ZoneColour
        {
            get { return _ZoneColour; }
            set
            {
                _ZoneColour = value;
                RaisePropertyChanged("ZoneColour");
            }
        }

        public Lanes Lane
        {
            get { return _Lane; }
            set
            {
                _Lane = value;
                RaisePropertyChanged("Lane");
            }
        }

        public ArrowTypes ArrowOne
        {
            get { return _ArrowOne; }
            set
            {
                _ArrowOne = value;
                RaisePropertyChanged("ArrowOne");
            }
        }

        public ArrowTypes ArrowTwo
        {
            get { return _ArrowTwo; }
            set
            {
                _ArrowTwo = value;
                RaisePropertyChanged("ArrowTwo");
            }
        }

        public double StopLineDistance
        {
            get { return _StopLineDistance; }
            set
            {
                _StopLineDistance = value;
                RaisePropertyChanged("StopLineDistance");
            }
        }

        public bool RightHandTraffic
        {
            get { return _RightHandTraffic; }
            set
            {
                _RightHandTraffic = value;
                RaisePropertyChanged("RightHandTraffic");
            }
        }

        /// <summary>
        /// The command is created on first read and cached, so the view always binds to the same
        /// instance. Its parameter is the button's content string, dispatched in
        /// ProcessStandardCommand.
        /// </summary>
        public ICommand StandardCommand
        {
            get
            {
                if (_StandardCommand == null)
                    _StandardCommand = new RelayCommand(param => this.ProcessStandardCommand(param));
                return _StandardCommand;
            }
        }

        /// <summary>
        /// The parameter is expected to be the Client picked in the device list.
        /// </summary>
        public ICommand BluetoothDeviceSelectedCommand
        {
            get
            {
                if (_BluetoothDeviceSelectedCommand == null)
                    _BluetoothDeviceSelectedCommand = new RelayCommand(param => this.ConnectToDevice(param));
                return _BluetoothDeviceSelectedCommand;
            }
        }

        public ICommand RoadSelectedCommand
        {
            get
            {
                if (_RoadSelectedCommand == null)
                    _RoadSelectedCommand = new RelayCommand(param => this.ConfigurationChanged(param));
                return _RoadSelectedCommand;
            }
        }

        /// <summary>
        /// Has an effect only after a road has been configured; see LaneChanged.
        /// </summary>
        public ICommand LaneChangedCommand
        {
            get
            {
                if (_LaneChangedCommand == null)
                    _LaneChangedCommand = new RelayCommand(param => this.LaneChanged(param));
                return _LaneChangedCommand;
            }
        }

        public ICommand ChangeApplicationModeCommand
        {
            get
            {
                if (_ChangeApplicationModeCommand == null)
                    _ChangeApplicationModeCommand = new RelayCommand(param => this.ChangeApplicationMode(param));
                return _ChangeApplicationModeCommand;
            }
        }

        public ICommand WindowClosingCommand
        {
            get
            {
                if (_WindowClosingCommand == null)
                    _WindowClosingCommand = new RelayCommand(param => this.ProcessWindowClosingCommand(param));
                return _WindowClosingCommand;
            }
        }


        #endregion

        #region Initialisation & GUI Handling

        /// <summary>
        /// Stops the search and connects on a BackgroundWorker so the spinner can show meanwhile.
        /// The outcome arrives through the ConnectionComplete event rather than the worker's
        /// completion, so no completion handler is attached. A parameter that is not a Client
        /// becomes null through the as cast and is passed on that way.
        /// </summary>
        private void ConnectToDevice(object param)
        {
            Client SelectedClient = param as Client;

            BluetoothDeviceSelected = true;
          
            SpinnerText = " Connecting ";
            SpinnerSubText = "This may take a few seconds...";
            SpinnerVisibility = Visibility.Visible;

            BackgroundWorker Worker = new BackgroundWorker();
            Worker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                DetectorHandler.SearchStop();
                DetectorHandler.Connect(SelectedClient);
            };
            Worker.RunWorkerAsync();

        }

        /// <summary>
        /// Can be raised on the worker thread that ran Connect, so window work is sent through
        /// GuiThread or through DownloadParameters, which re-invokes itself. A valid detector goes
        /// to the settings download with five retries. Missing firmware opens the uploader and then
        /// either downloads or shuts down. Any other validity result disconnects and restarts
        /// discovery.
        /// </summary>
        private void DetectorHandler_ConnectionComplete(object sender, EventArgs e)
        {
            Detector.DeviceValidity validity;

            if (DetectorHandler.Connected == true)                  // Device must be connected in order to query detector type
            {
                if ((validity = DetectorHandler.isValidDetector()) == Detector.DeviceValidity.Success)
                {
                    DownloadParameters(false, 5);
                }
                else if (validity == Detector.DeviceValidity.MissingFirmware)
                {
                    GuiThread.Invoke(new Action(() =>
                    {
                        Mediator.Instance.SendMessage("MessageBox Window", "Firmware Missing\r\rPlease Re-Install Firmware");

                        // The firmware uploader window returns a bool through the Mediator. True
                        // means the upload finished, so the settings are downloaded as after a
                        // normal connection; otherwise the application exits.
                        if ((bool)Mediator.Instance.SendMessage("FirmwareUploader Window", DetectorHandler) == true)
                            DownloadParameters(false, 5);
                        else
                            App.Current.Shutdown();
                    }));

                }
                else
                    GuiThread.Invoke(new Action(() =>
                    {
                        // Disconnecting before FindDetectors returns the handler to searching so
                        // another device can be picked.
                        DetectorHandler.Disconnect();
                        BluetoothDeviceSelected = false;
                        FindDetectors();
                    }));
            }
            else
            {
                // The connection failed, so the device list is enabled again and a new search
                // started.
                BluetoothDeviceSelected = false;
                FindDetectors();
            }
        }
     
        /// <summary>
        /// Loads zone, loop and road settings from the detector and picks the next screen. When
        /// called off the GUI thread it re-invokes itself there, because it sets bound properties
        /// and starts timers. The zone download and ReadGuiParams run on the GUI thread itself. A
        /// failed zone download is retried after a two-second wait; with RetryCount 5 that gives up
        /// to six attempts and about ten seconds of waiting before the warning and shutdown.
        /// </summary>
        private void DownloadParameters(bool EditGuiParams, int RetryCount)
        {
                if (Dispatcher.CurrentDispatcher == GuiThread) // if this NOT a background process ?
                {
                    // Initialisation has no case in SetupScreen, so only the flags set below
                    // change the screen.
                    ConfigMode = ConfigTypes.Initialisation;            // Initialisation mode

                    RoadConfigured = false;
                    InfoBalloonVisibility = Visibility.Collapsed;
                    ToolbarEnabled(ToolbarStates.Disabled);

                    SpinnerText = " Downloading Settings ";
                    SpinnerSubText = "This may take a few seconds...";
                    SpinnerVisibility = Visibility.Visible;

         
                    // Retrieve the zone and loop settings (stored in dataflash on the host processor) .............
                    if (DetectorHandler.DownloadZone() == true)
                    {
                        // Copy loop & zone settings from host into view model
                        DetectorZoneStart = DetectorHandler.ZoneStart;
                        // Device values go into the Detector* fields while the Gui* fields get
                        // defaults, which Validation later replaces with the device values.
                        DetectorLoopBin = DetectorHandler.LoopBin;
                        DetectorZoneEnd = DetectorHandler.ZoneEnd;

                        // Set gui zone to default values
                        GuiLoopBin = DefaultLoopBin;
                        GuiZoneStart = DefaultZoneStart;
                        GuiZoneEnd = DefaultZoneEnd;

                        // The spinner is hidden only on this successful path; during retries it
                        // stays up.
                        SpinnerVisibility = Visibility.Hidden;

                        // If gui values are already available and the user does not want to change them, skip the angle screen
                        if(ReadGuiParams() == false || EditGuiParams == true )
                        {
                            // ReadGuiParams is evaluated first in the condition above, so the
                            // stored road settings are loaded into the view even when editing was
                            // requested, and the road selector opens with them. If the detector
                            // type reads as null, the selector stays hidden and only the warning
                            // is shown.
                            Detector.DetectionModes? eDetectorMode;
                            if ((eDetectorMode = DetectorHandler.ReadDetectorType()) != null)
                            {
                                if (eDetectorMode == Detector.DetectionModes.DualLane)
                                    DualLaneAvailable = true;
                                else
                                    DualLaneAvailable = false;

                                BannerVisibility = Visibility.Collapsed;
                                RoadState = Detector.RoadStates.StateFlowing;                   // let the system know the road is clear, for initial configuration !
                                DisplayRoadSelector = true;
                            }
                            else
                                Mediator.Instance.SendMessage("MessageBox Window", "Warning\r\rFailed to read radar type.");
                        }
                        else
                        {
                            // Entering Validation copies the device zone and loop over the
                            // defaults just set. Run then starts the detector and the target
                            // stream without any angle step.
                            ConfigMode = ConfigTypes.Validation;                                // skip angle screen
                            Run();                                                              // run angle if gui params exist

                        }
                    }
                    else
                    {
                        // A worker started on the GUI thread raises RunWorkerCompleted there, so
                        // the retry re-enters the GUI branch directly.
                        if (RetryCount > 0)
                        {
                            BackgroundWorker Worker = new BackgroundWorker();
                            Worker.DoWork += (object sender, DoWorkEventArgs e) =>
                            {
                                Thread.Sleep(2000);     // Sleep for 2 Seconds
                            };
                            Worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                            {
                                DownloadParameters(EditGuiParams, RetryCount - 1);
                            };
                            Worker.RunWorkerAsync();
                        }
                        else
                        {
                            Mediator.Instance.SendMessage("MessageBox Window", "Warning\r\rFailed to download zone parameters.");
                            App.Current.Shutdown();
                        }
                    }

                }
                else   // original must have been started as a thread ... so invoke
                {
                    // Invoke waits until the call finishes on the GUI thread, so the calling
                    // thread is held for the whole download.
                    GuiThread.Invoke(new Action(() =>
                    {
                        DownloadParameters(EditGuiParams, RetryCount);
                    }));
                }
        }


        #endregion

        #region Angle Calibration Views

        /// <summary>
        /// Called when the user confirms the road selector. ConfigMode becomes Angle before the
        /// upload, so SetupScreen builds the angle zone from the StopLineDistance and RoadType just
        /// chosen. The upload runs on a worker, and Run waits for the worker's completion, so the
        /// detector is started only after UploadGuiParameters returns. The upload's result is not
        /// checked.
        /// </summary>
        private void ConfigurationChanged(object param)
        {
            SpinnerText = " Storing Configuration ";
            SpinnerSubText = "This may take a few seconds...";
            SpinnerVisibility = Visibility.Visible;
            DisplayRoadSelector = false;
            ConfigMode = ConfigTypes.Angle;

            BackgroundWorker Worker = new BackgroundWorker();
            Worker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                StoreGuiParams();           // Regardless of the UI settings we must store them to the detector, this will cause a restart !
            };
            Worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                SpinnerVisibility = Visibility.Hidden;
                Run();
            };
            Worker.RunWorkerAsync();

        }

        /// <summary>
        /// Hides the road selector, starts the detector and subscribes the bin handler to its
        /// target messages, once however often Run is called.
        /// </summary>
        private void Run()                                              
        {
            DisplayRoadSelector = false;
            DetectorHandler.Run();                                          // Run the detector
            DetectorHandler.TargetMessageReceiver -= DetectorHandler_TargetMessageReceived;
            DetectorHandler.TargetMessageReceiver += DetectorHandler_TargetMessageReceived;
        }

        /// <summary>
        /// Applies the screen state for the current ConfigMode. Initialisation and Configuration
        /// have no case, so for those modes the caller sets the screen itself.
        /// </summary>
        private void SetupScreen()
        {
            switch (ConfigMode)
            {
                case ConfigTypes.Angle:
                    RoadConfigured = false;
                    ToolbarEnabled(ToolbarStates.AngleScreen);
                    RoadState = Detector.RoadStates.StateFlowing;

                    ButtonContinueVisibility = Visibility.Visible;
                    BannerVisibility = Visibility.Visible;
                    BannerText = "Radar Angle Adjustment";
                    InfoBalloonText = "1) Adjust the angle of the radar\r2) Click 'Reset Graph'\r3) Wait for multiple moving vehicles\r4) Repeat until at least 2 golden boxes highlight green   ";
                    InfoBalloonVisibility = Visibility.Visible;
                    SuggestionText = "Wait for moving vehicles";
                    SuggestionVisibility = Visibility.Visible;
                    GuiZoneStart = GuiZoneEnd = 0;         // no gui zone available as yet
                    GuiLoopBin = 0;                                    // no gui loop available as yet

                    // All bins start with a red highlight, and only the expected zone below gets
                    // green, so a highlighted bin outside the zone shows red.
                    for (int i = 0; i < (int)Bins.TargetDataInterleavedBins; i++)
                        BinStates[i].HighlightColour = Bin.HighlightColours.Red;

                    // Calculate the nominal angle zone, dependent upon the distance to the stopline
                    int bin = Convert.ToInt32(Math.Round(StopLineDistance)) / 2 + 2;
                    // Integer division halves the rounded distance, then 2 is added, and 1 is
                    // taken off for anything above bin 2. For example, 1 gives 0 + 2 = bin 2, and
                    // 10 gives 5 + 2 = 7, then 6. Math.Round rounds halves to even, so 2.5 becomes
                    // 2 and also gives bin 2.
                    if (bin > 2)
                        bin--;

                    // Make the angle zone bigger when using stop line detection, plus colour bins regardless
                    if (RoadType == RoadTypes.SingleWithCycle || RoadType == RoadTypes.MultipleWithCycle)
                    {
                        // Cycle road types get a span one bin wider: from bin 6, a cycle road
                        // gives AngleZoneStart 6 and AngleZoneEnd 11, while a plain road gives 6
                        // and 10.
                        AngleZoneStart = bin;
                        AngleZoneEnd = bin + 5;
                    }
                    else
                    {
                        AngleZoneStart = bin;
                        AngleZoneEnd = bin + 4;
                    }

                    // The loop stops before AngleZoneEnd, so bins AngleZoneStart to AngleZoneEnd -
                    // 1 turn yellow; with 2 and 6 that is bins 2 to 5, at indices 0 to 3. Zone
                    // bins past the last bin, 10, are not drawn.
                    for (int i = AngleZoneStart; i < AngleZoneEnd && i <= (int)Bins.TargetDataInterleavedBins + 1; i++)
                    {
                        BinStates[i - 2].BinColour = Bin.BinColours.Yellow;
                        BinStates[i - 2].HighlightColour = Bin.HighlightColours.Green;
                    }

                    // This timer updates configuration information
                    ConfigUpdate.Start();

                    break;

                case ConfigTypes.Validation:
                    // Stopping the timer freezes the angle suggestion. The Gui zone and loop are
                    // reset to the device's values, so unsaved edits are dropped on every return
                    // to Validation. BinColour is left untouched, so the angle-zone yellow stays
                    // until ResetGui.
                    ConfigUpdate.Stop();
                    ToolbarEnabled(ToolbarStates.RunningScreen);
                    BannerVisibility = Visibility.Visible;
                    BannerText = "Setup Validation";
                    ButtonContinueVisibility = Visibility.Collapsed;
                    InfoBalloonVisibility = Visibility.Collapsed;
                    SuggestionVisibility = Visibility.Collapsed;
                    GuiLoopBin = DetectorLoopBin;        // by default display the detectors stored zone & loop settings
                    GuiZoneStart = DetectorZoneStart;
                    GuiZoneEnd = DetectorZoneEnd;
                    RoadConfigured = true;
                    ZoneColour = Bin.BinColours.DefaultZone;
                    for (int i = 0; i < (int)Bins.TargetDataInterleavedBins; i++)
                        BinStates[i].HighlightColour = Bin.HighlightColours.Default;
                    break;
            }
        }

        /// <summary>
        /// Processes each queued target. A bin number from 2 to TargetDataInterleavedBins + 1 maps
        /// to index BinNumber - 2 and gets a fresh timestamp; other bin numbers are ignored. A
        /// target is counted only when its bin differs from the last counted bin, and each counted
        /// target raises that bin's Count and the shared DetectionCount. Outside Angle mode the bin
        /// is also highlighted and later expired here; in Angle mode ConfigUpdate_Tick does the
        /// highlighting.
        /// </summary>
        private void DetectorHandler_TargetMessageReceived(object sender, EventArgs e)
        {
            int BinNumber;
            bool DetectionFlag;
            bool DetectionCounted;
            int BinCounter;

            foreach (Target target in DetectorHandler.Targets)
            {
                DetectionFlag = false;
                BinNumber = target.Bin;
                DetectionCounted = false;

                if (BinNumber > 1 && BinNumber <= (int)Bins.TargetDataInterleavedBins + 1)
                {
                    BinStates[BinNumber - 2].Timestamp = target.Timestamp;      // Freshen the bin

                    if (ConfigMode != ConfigTypes.Angle)
                    {
                        // Both modes use the same counting rule; only the highlighting differs.
                        if (BinNumber != LastDetectBin)                                     // Stops multiple counting of the same vehicle
                            DetectionCounted = true;
                        BinStates[BinNumber - 2].Highlighted = true;                       
                    }
                    else                                                                    // In angle state highlighting handled elsewhere
                    {
                        if (BinNumber != LastDetectBin)
                            DetectionCounted = true;
                    }

                    if (DetectionCounted)
                    {
                        BinStates[BinNumber - 2].Count += 1;
                        DetectionCount += 1;
                        DetectionFlag = true;
                        LastDetectBin = BinNumber;
                    }
                }

                for (BinCounter = 0; BinCounter < (int)Bins.TargetDataInterleavedBins; BinCounter++)
                {
                    // Occupancy is the bin's share of all counted detections as a percentage,
                    // recomputed for every bin after each counted target. For example, with
                    // DetectionCount 8 and a bin Count of 2, it is 100 / 8 * 2 = 25.
                    // Convert.ToInt32 rounds the double to the nearest whole number.
                    if (DetectionFlag)
                        BinStates[BinCounter].Occupancy = Convert.ToInt32(100 / (double)DetectionCount * BinStates[BinCounter].Count);


                    // The expiry check runs once per target in a message, so highlights are only
                    // cleared while messages keep arriving.
                    if (ConfigMode != ConfigTypes.Angle && BinStates[BinCounter].Highlighted)                              // analysis  on current road state (detection indicator)
                        if (BinStates[BinCounter].Timestamp.AddMilliseconds(DetectionHoldTimeMS) < DateTime.Now)
                            BinStates[BinCounter].Highlighted = false;
                }
            }

            // Only Validation follows the detector's road state; other modes keep the value they
            // set.
            if(ConfigMode == ConfigTypes.Validation)
                RoadState = DetectorHandler.RoadState;      // Coarse road state
            // Clearing the shared Targets list means each message handles only the targets added
            // since the previous one.
            DetectorHandler.Targets.Clear();
        }

        // This is a callback from a timer that is used for adjusting the angle of the radar
        private void ConfigUpdate_Tick(object sender, EventArgs e)
        {
            // Runs each second, but acts only in Angle mode. A copy of BinStates is sorted by
            // occupancy, highest first; the copy holds the same Bin objects, so highlighting
            // through it shows in BinStates. Of the top four bins, those with Count above 5 are
            // highlighted and checked against the angle zone, and all other bins are cleared. Any
            // checked bin outside the zone gives a tilt suggestion and disables Continue;
            // otherwise at least two in-zone bins enable it.
            ObservableCollection<Bin> array;

            if (ConfigMode == ConfigTypes.Angle)
            {
                // OrderByDescending is stable, so bins with equal occupancy keep their order,
                // lower bin numbers first.
                array = new ObservableCollection<Bin>(BinStates.OrderByDescending(dBin => dBin.Occupancy));   // sort the bin state array desc      

                // Only the top bin's Count is tested: if even the highest-occupancy bin has no
                // count, nothing has been recorded since the last reset.
                if (array.ElementAt(0).Count > 0)                           //only process if there is some data
                {
                    bool ChangeSuggestion = false;
                    int  HighlightCounter = 0;

                    for (int counter = 0; counter < (int)Bins.TargetDataInterleavedBins; counter++)     // for the top 4 highlight, clear the rest
                    {
                        if (counter < 4)                                                                                                          // manage the top 4 occupancy
                        {
                            Bin TopBin = array.ElementAt(counter);
                            // Example with zone 2 to 6: the top bins are 3 (Count 9), 4 (7), 8 (2)
                            // and 5 (6). Bin 8 has too few counts and is cleared, while 3, 4 and 5
                            // fall inside the zone, so HighlightCounter ends at 3 and Continue is
                            // enabled. Had bin 8 had Count 6, it would set Tilt Radar Down and
                            // keep Continue disabled.
                            if (TopBin.Count > 5)
                            {
                                TopBin.Highlighted = true;
                                // AngleZoneEnd is one past the zone, as SetupScreen paints it,
                                // so a bin equal to it counts as outside. If top bins fall on both
                                // sides, the lower-ranked one sets the final suggestion.
                                if (TopBin.BinNumber < AngleZoneStart)
                                {
                                    SuggestionText = "Tilt Radar Up";        
                                    ChangeSuggestion =  true;
                                }
                                else if (TopBin.BinNumber >= AngleZoneEnd)
                                {
                                    SuggestionText = "Tilt Radar Down";
                                    ChangeSuggestion = true;
                                }
                                else
                                    HighlightCounter++;
                            }
                            else
                                TopBin.Highlighted = false;
                        }
                        else
                        {
                            array.ElementAt(counter).Highlighted = false;
                        }
                    }

                    if (ChangeSuggestion == false)                                                                             // only provide continue suggestion if each of the 4 bins are ok, also only change suggestion if below
                    {
                        // With fewer than two qualifying in-zone bins, the screen keeps waiting
                        // and shows the dot animation.
                        if (HighlightCounter >= 2)
                        {
                            SuggestionText = "Coarse angle setup complete. Further fine-tuning may be required!";
                            ContinueEnabled = true;
                        }
                        else
                        {
                            SuggestionText = "Wait for more vehicles";
                            // Runs a four-step cycle: no dots, then one, two and three dots, then
                            // back to none. At one tick per second the pattern repeats every four
                            // seconds.
                            if (AngleAnimationCounter == 0)
                                AngleAnimationCounter++;
                            else if (AngleAnimationCounter == 1)
                            {
                                SuggestionText += ".";
                                AngleAnimationCounter++;
                            }
                            else if (AngleAnimationCounter == 2)
                            {
                                SuggestionText += "..";
                                AngleAnimationCounter++;
                            }
                            else if (AngleAnimationCounter == 3)
                            {
                                SuggestionText += "...";
                                AngleAnimationCounter = 0;
                            }
                            ContinueEnabled = false;
                        }
                    }
                    else
                        ContinueEnabled = false;
                }
                else            // no data received so clear everything
                {
                    // Shows the message and the dot cycle; ContinueEnabled is left as it was.
                    SuggestionText = "Wait for moving vehicles";
                    if (AngleAnimationCounter == 0)
                        AngleAnimationCounter++;
                    else if (AngleAnimationCounter == 1)
                    {
                        SuggestionText += ".";
                        AngleAnimationCounter++;
                    }
                    else if (AngleAnimationCounter == 2)
                    {
                        SuggestionText += "..";
                        AngleAnimationCounter++;
                    }
                    else if (AngleAnimationCounter == 3)
                    {
                        SuggestionText += "...";
                        AngleAnimationCounter = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the counting state for a fresh graph, keeping bin colours, highlight colours and
        /// timestamps. LastDetectBin is not reset, so a first target in the same bin as the last
        /// counted one is still not counted.
        /// </summary>
        private void ResetBins()
        {
            for (int i = 0; i < (int)Bins.TargetDataInterleavedBins; i++)
            {
                BinStates[i].Occupancy = 0;
                BinStates[i].Count = 0;
                BinStates[i].Highlighted = false;
            }
            DetectionCount = 0;
        }

        /// <summary>
        /// Sends a lane choice to the detector only after RoadConfigured is set, which Validation
        /// does and Initialisation and Angle undo. The detector is stopped for the upload and
        /// started again, all on the calling thread.
        /// </summary>
        private void LaneChanged (object param)
        {
            if (RoadConfigured == true)
            {
                DetectorHandler.Stop();
                StoreGuiParams();
                DetectorHandler.Run();
            }
        }

        #endregion

        #region Detector/Gui Synchronisation

        /// <summary>
        /// Downloads the stored road settings and translates them into the view's types. Only a
        /// Failed result gets a second try, after three seconds; any other result that is not
        /// Success returns false at once. When called from DownloadParameters this runs on the GUI
        /// thread, so the wait holds the window. A value that matches no case leaves the
        /// corresponding property as it was.
        /// </summary>
        private bool ReadGuiParams()
        {
            Detector.GuiParameters Params;
            Detector.DownloadResults result = DetectorHandler.DownloadGuiParameters(out Params);

            if (result == Detector.DownloadResults.Failed)      // No need to retry if we have no configuration !
            {
                // This is to handle intermittent issue with detector message reconstruction
                Thread.Sleep(3000);      // Sleep for 3 Seconds
                result = DetectorHandler.DownloadGuiParameters(out Params);
            }

            if (result == Detector.DownloadResults.Success)
            {
                switch (Params.DetectionMode)           // translate from model to viewmodel
                {
                    case Detector.DetectionModes.SingleLane:
                        this.BinMode = DetectionModes.SingleLane;
                        break;
                    case Detector.DetectionModes.DualLane:
                        this.BinMode = DetectionModes.DualLane;
                        break;
                }


                // The stop-line flag and lane count pick the road type; a lane count other than 1
                // or 2 leaves RoadType unchanged.
                if (Params.AdvancedStopLine == false && Params.LaneCount == 1)
                    RoadType = RoadTypes.Single;
                else if (Params.AdvancedStopLine == true && Params.LaneCount == 1)
                    RoadType = RoadTypes.SingleWithCycle;
                else if (Params.AdvancedStopLine == false && Params.LaneCount == 2)
                    RoadType = RoadTypes.Multiple;
                else if (Params.AdvancedStopLine == true && Params.LaneCount == 2)
                    RoadType = RoadTypes.MultipleWithCycle;

                // Arrows come from FilterLanes only on multiple-lane roads in single-lane
                // detection mode. Dual-lane mode shows no arrows, and single-carriageway roads
                // always get one straight arrow.
                if (RoadType != RoadTypes.Single && RoadType != RoadTypes.SingleWithCycle)                      // Single Carriageway controls do not extend beyond the lanes
                {
                    if (this.BinMode == DetectionModes.SingleLane)
                    {
                        switch (Params.FilterLanes)                          // On Both Lanes on the Detector ?
                        {
                            case Detector.RoadFilters.Both:
                                ArrowOne = ArrowTypes.TurnLeft;
                                ArrowTwo = ArrowTypes.TurnRight;
                                break;
                            case Detector.RoadFilters.LeftOnly:
                                ArrowOne = ArrowTypes.TurnLeft;
                                ArrowTwo = ArrowTypes.Straight;
                                break;
                            case Detector.RoadFilters.RightOnly:
                                ArrowOne = ArrowTypes.Straight;
                                ArrowTwo = ArrowTypes.TurnRight;
                                break;
                            case Detector.RoadFilters.None:
                                ArrowOne = ArrowTypes.Straight;
                                ArrowTwo = ArrowTypes.Straight;
                                break;
                        }
                    }
                    else
                    {
                        ArrowOne = ArrowTypes.None;         // no directions on dual lane
                        ArrowTwo = ArrowTypes.None;
                    }
                }
                else
                {
                    ArrowOne = ArrowTypes.Straight;
                    ArrowTwo = ArrowTypes.None;
                }
                    

                switch (Params.SelectedLane)
                {
                    case Detector.Lanes.Lane1:
                        Lane = Lanes.Lane1;
                        break;
                    case Detector.Lanes.Lane2:
                        Lane = Lanes.Lane2;
                        break;
                }

                this.StopLineDistance = Params.StoplineDistance;

                switch (Params.TrafficDiscipline)
                {
                    case Detector.Discipline.Left:
                        RightHandTraffic = false;
                        break;
                    case Detector.Discipline.Right:
                        RightHandTraffic = true;
                        break;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Works as the inverse of ReadGuiParams: it builds GuiParameters from the view properties,
        /// uploads them and returns the upload result.
        /// </summary>
        private bool StoreGuiParams()
        {
            Detector.GuiParameters Params = new Detector.GuiParameters();

            switch (BinMode)            // translate from viewmodel to model
            {
                case DetectionModes.SingleLane:
                    Params.DetectionMode = Detector.DetectionModes.SingleLane;
                    break;
                case DetectionModes.DualLane:
                    Params.DetectionMode = Detector.DetectionModes.DualLane;
                    break;
            }

            switch (RoadType)
            {
                case RoadTypes.Single:
                    Params.AdvancedStopLine = false;
                    Params.LaneCount = 1;
                    break;
                case RoadTypes.SingleWithCycle:
                    Params.AdvancedStopLine = true;
                    Params.LaneCount = 1;
                    break;
                case RoadTypes.Multiple:
                    Params.AdvancedStopLine = false;
                    Params.LaneCount = 2;
                    break;
                case RoadTypes.MultipleWithCycle:
                    Params.AdvancedStopLine = true;
                    Params.LaneCount = 2;
                    break;
            }


            // FilterLanes is derived from the arrows: TurnLeft on ArrowOne with TurnRight on
            // ArrowTwo gives Both, TurnLeft alone gives LeftOnly, TurnRight alone gives RightOnly,
            // and anything else gives None. These are the pairs ReadGuiParams sets, so a download
            // followed by an upload keeps the filter.
            if (RoadType != RoadTypes.Single && RoadType != RoadTypes.SingleWithCycle)                      // Single Carriageway controls do not extend beyond the lanes
            {
                if (ArrowOne == ArrowTypes.TurnLeft && ArrowTwo == ArrowTypes.TurnRight)
                    Params.FilterLanes = Detector.RoadFilters.Both;
                else if (ArrowOne == ArrowTypes.TurnLeft)
                    Params.FilterLanes = Detector.RoadFilters.LeftOnly;
                else if (ArrowTwo == ArrowTypes.TurnRight)
                    Params.FilterLanes = Detector.RoadFilters.RightOnly;
                else
                    Params.FilterLanes = Detector.RoadFilters.None;
            }
            else
                Params.FilterLanes = Detector.RoadFilters.None;

            
            switch (Lane)
            {
                case Lanes.Lane1:
                    Params.SelectedLane = Detector.Lanes.Lane1;
                    break;
                case Lanes.Lane2:
                    Params.SelectedLane = Detector.Lanes.Lane2;
                    break;
            }

            Params.StoplineDistance = StopLineDistance;

            // Anything other than right-hand traffic is stored as Left.
            if (RightHandTraffic==true)
                Params.TrafficDiscipline = Detector.Discipline.Right;
            else
                Params.TrafficDiscipline = Detector.Discipline.Left;

            return DetectorHandler.UploadGuiParameters(Params);
        }

        /// <summary>
        /// Clears the counts and colours of every bin and reruns the full download with editing
        /// requested, so the road selector appears even when settings are already stored.
        /// </summary>
        private void ResetGui()
        {
            for (int i = 0; i < (int)Bins.TargetDataInterleavedBins; i++)
            {
                BinStates[i].Occupancy = 0;
                BinStates[i].Count = 0;
                BinStates[i].Highlighted = false;
                BinStates[i].BinColour = Bin.BinColours.DefaultBin;
                BinStates[i].HighlightColour = Bin.HighlightColours.Default;
            }
            DownloadParameters(true, 5);
        }

 #endregion

        #region Button Handling

        // Standard Command is used for most of the toolbar buttons
        private void ProcessStandardCommand(object param)
        {
            // Unknown or non-string parameters match no case and are ignored.
            string ButtonContent = param as string;
      
            switch (ButtonContent)
            {

                case "Continue":
                    // Continue only acts from Initialisation or Angle, relying on the ConfigTypes
                    // order.
                    if(ConfigMode < ConfigTypes.Validation)
                        DisplayValidationScreen();
                    break;

                // Leaves any edit mode, and DisplayValidationScreen reverts the view's zone and
                // loop to the device's values.
                case "Cancel":
                    EditLoop = false;
                    EditZone = false;
                    DisplayValidationScreen();
                    break;

                // Toggles between Angle and Validation. Entering Angle first clears the graph and
                // disables Continue, so the tick handler must enable Continue again from new
                // counts.
                case "Screen":
                    if (ConfigMode == ConfigTypes.Angle)
                        DisplayValidationScreen();
                    else
                    {
                        ResetBins();
                        ContinueEnabled = false;
                        ConfigMode = ConfigTypes.Angle;
                    }
                    break;

                case "Terminal":
                    Mediator.Instance.SendMessage("Terminal Window", DetectorHandler);
                    break;

                case "Commands":
                    // The Commands window returns a bool, and true reloads all settings from the
                    // detector.
                    if ((bool)Mediator.Instance.SendMessage("Commands Window", DetectorHandler) == true)
                        ResetGui();
                    break;

                case "ResetGraph":
                    ResetBins();
                    break;

                // Stops the detector, waits half a second on the GUI thread, then reloads
                // everything through ResetGui.
                case "Refresh":
                    DetectorHandler.Stop();
                    System.Threading.Thread.Sleep(500);
                    ResetGui();
                    break;

                case "Save":
                    SaveZone();
                    break;

                case "Exit":
                    App.Current.Shutdown();
                    break;
            }
        }

        /// <summary>
        /// SetupScreen makes the same copies when Validation is entered, so the Validation screen
        /// always starts from the detector's stored zone and loop.
        /// </summary>
        private void DisplayValidationScreen()
        {
            // Reset gui parameters
            GuiZoneStart = DetectorZoneStart;
            GuiZoneEnd = DetectorZoneEnd;
            GuiLoopBin = DetectorLoopBin;
            ConfigMode = ConfigTypes.Validation;
        }

        #endregion

        #region Zone Handling

        /// <summary>
        /// Uploads the view's zone and loop on a worker while the toolbar is disabled. Only a
        /// successful upload copies them into the Detector* fields. Either way, the completion
        /// leaves edit mode and enters Validation, which copies Detector* back into the Gui*
        /// fields, so after a failure the display reverts to the device's previous zone. The
        /// detector is started again at the end.
        /// </summary>
        private void SaveZone()
        {
            ToolbarEnabled(ToolbarStates.Disabled);
            SpinnerText = " Saving Zone Settings ";
            SpinnerSubText = "This may take a few seconds...";
            SpinnerVisibility = Visibility.Visible;

            BackgroundWorker Worker = new BackgroundWorker();
            Worker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                // restart required as soon as zone settings sent
                if (DetectorHandler.UploadZone(GuiZoneStart, GuiLoopBin, GuiZoneEnd) == true)
                    e.Result = true;
                else
                    e.Result = false;
            };
            Worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                // e.Result carries the upload outcome from DoWork. This handler runs on the GUI
                // thread because the worker was started there.
                if ((bool)e.Result == false)
                    Mediator.Instance.SendMessage("MessageBox Window", "Warning\r\rZone parameters could not be set.");
                else
                {
                    DetectorZoneStart = GuiZoneStart;
                    DetectorZoneEnd = GuiZoneEnd;
                    DetectorLoopBin = GuiLoopBin;
                }

                SpinnerVisibility = Visibility.Hidden;
                ToolbarEnabled(ToolbarStates.RunningScreen);
                EditLoop = false;
                EditZone = false;
                ConfigMode = WindowMainVM.ConfigTypes.Validation;
                DetectorHandler.Run();          // restore detector reading
            };
            Worker.RunWorkerAsync();
        }

        #endregion

        #region Application Mode

        /// <summary>
        /// Switches between the Validation screen and loop or zone editing. Configuration has no
        /// case in SetupScreen, so the banner, balloon and toolbar are set here, and the
        /// ConfigUpdate timer stays as the previous mode left it. Leaving through Standard enters
        /// Validation again, which discards unsaved zone and loop edits.
        /// </summary>
        private void ChangeApplicationMode(object param)
        {
            string mode = param as string;

            switch (mode)
            {
                case ("EditLoop"):
                    {
                        ConfigMode = ConfigTypes.Configuration;
                        RoadState = Detector.RoadStates.StateFlowing;
                        ToolbarEnabled(ToolbarStates.ConfigScreen);
                        BannerText = "Loop Configuration";
                        InfoBalloonText = "The virtual loop provides a simulated loop output \rfor detections occuring at a desired distance  ";
                        InfoBalloonVisibility = System.Windows.Visibility.Visible;
                        EditZone = false;
                        EditLoop = true;

                        break;
                    }

                // The automatic zone uses the counts gathered in BinStates so far. Zone editing is
                // entered whether or not it succeeds, and any partial zone AutoGenerateZoneBins
                // wrote stays on screen.
                case ("EditZone,Auto"):
                    {
                        ConfigMode = ConfigTypes.Configuration;
                        RoadState = Detector.RoadStates.StateFlowing;
                        ToolbarEnabled(ToolbarStates.ConfigScreen);
                        BannerText = "Zone Configuration";
                        InfoBalloonText = "Tip: The boxes at each end of the zone must have \ra high occupancy rating  ";
                        InfoBalloonVisibility = System.Windows.Visibility.Visible;

                        // attempt to update zone automatically
                        if (AutoGenerateZoneBins() == false)
                            Mediator.Instance.SendMessage("MessageBox Window", "Warning\r\rLivewire could not automatically distinguish a valid zone.");
                        else
                            Mediator.Instance.SendMessage("MessageBox Window", "Operation Complete\r\rZone has been generated, please verify and save.");

                        EditLoop = false;
                        EditZone = true;
                        break;
                    }

                case ("EditZone,Manual"):
                    {
                        ConfigMode = ConfigTypes.Configuration;
                        RoadState = Detector.RoadStates.StateFlowing;
                        ToolbarEnabled(ToolbarStates.ConfigScreen);
                        BannerText = "Zone Configuration";
                        InfoBalloonText = "Tip: The boxes at each end of the zone must have \ra high occupancy rating  ";
                        InfoBalloonVisibility = System.Windows.Visibility.Visible;

                        EditLoop = false;
                        EditZone = true;
                        break;
                    }

                case ("Standard"):
                    {
                        ConfigMode = ConfigTypes.Validation;
                        BannerText = "Setup Validation";
                        ToolbarEnabled(ToolbarStates.RunningScreen);

                        EditLoop = false;
                        EditZone = false;

                        break;
                    }

            }       // switch ...
        }

        /// <summary>
        /// Sets the ten toolbar flags for a screen state, indexed in the toolbar's button order.
        /// Disabled leaves only index 3, Documents, on, matching the constructor's initial pattern.
        /// ConfigScreen turns off Screen, Commands, Terminal, Refresh and Exit while editing.
        /// </summary>
        private void ToolbarEnabled(ToolbarStates State)
        {
            switch (State)
            {
                case ToolbarStates.Disabled:
                    for (int i = 0; i < ToolbarItemEnabled.Count; i++)
                    {
                        if (i == 3)
                            ToolbarItemEnabled[3] = true;
                        else
                            ToolbarItemEnabled[i] = false;
                    }
                    break;

                case ToolbarStates.AngleScreen:
                    ToolbarItemEnabled[0] = true;             // Screen
                    ToolbarItemEnabled[1] = false;              // Commands
                    ToolbarItemEnabled[2] = true;             // Terminal
                    ToolbarItemEnabled[3] = true;             // Documents
                    ToolbarItemEnabled[4] = false;              // Zone
                    ToolbarItemEnabled[5] = false;              // Loop
                    ToolbarItemEnabled[6] = true;            // Reset Graph
                    ToolbarItemEnabled[7] = true;             // Refresh
                    ToolbarItemEnabled[8] = false;              // Save
                    ToolbarItemEnabled[9] = true;              // Exit
                    break;

                case ToolbarStates.RunningScreen:
                    ToolbarItemEnabled[0] = true;            // Screen
                    ToolbarItemEnabled[1] = true;            // Commands
                    ToolbarItemEnabled[2] = true;            // Terminal
                    ToolbarItemEnabled[3] = true;            // Documents
                    ToolbarItemEnabled[4] = true;            // Zone
                    ToolbarItemEnabled[5] = true;            // Loop
                    ToolbarItemEnabled[6] = true;            // Reset Graph
                    ToolbarItemEnabled[7] = true;            // Refresh
                    ToolbarItemEnabled[8] = false;              // Save
                    ToolbarItemEnabled[9] = true;              // Exit
                    break;

                case ToolbarStates.ConfigScreen:
                    ToolbarItemEnabled[0] = false;             // Screen
                    ToolbarItemEnabled[1] = false;              // Commands
                    ToolbarItemEnabled[2] = false;             // Terminal
                    ToolbarItemEnabled[3] = true;              // Documents
                    ToolbarItemEnabled[4] = true;              // Zone
                    ToolbarItemEnabled[5] = true;              // Loop
                    ToolbarItemEnabled[6] = true;              // Reset Graph
                    ToolbarItemEnabled[7] = false;              // Refresh
                    ToolbarItemEnabled[8] = true;              // Save
                    ToolbarItemEnabled[9] = false;              // Exit
                    break;
            }
        }

        #endregion

        #region

        /// <summary>
        /// Builds a zone from the counted bins, scanning upward; a bin qualifies with Occupancy
        /// above 10 and Count above 3. The first qualifying bin sets both GuiZoneStart and
        /// GuiZoneEnd to its bin number, each later one moves GuiZoneEnd, and bins in between are
        /// included whether they qualify or not. Returns true only if at least two bins qualify; a
        /// single qualifying bin still leaves a one-bin zone, and none leaves the zone untouched.
        /// </summary>
        private bool AutoGenerateZoneBins()
        {
            bool StartFound = false;
            bool EndFound = false;

            for (int i = 0; i < (int)Bins.TargetDataInterleavedBins; i++)
            {
                if (StartFound == false)
                {
                    if (BinStates[i].Occupancy > 10 && BinStates[i].Count > 3)
                    {
                        StartFound = true;
                        // For example, if indices 1, 2 and 5 qualify, the zone becomes bins 3 to 7
                        // and the method returns true.
                        GuiZoneEnd = GuiZoneStart = i + 2;
                    }
                }
                else
                {
                    if (BinStates[i].Occupancy > 10 && BinStates[i].Count > 3)
                    {
                        GuiZoneEnd = i + 2;
                        EndFound = true;
                        // A loop bin of 0 stays 0; any other loop bin follows the zone end and
                        // finishes on the last qualifying bin.
                        if (GuiLoopBin != 0)
                            GuiLoopBin = GuiZoneEnd;             // don't allow loop not set
                    }
                }
            }

            return EndFound;
        }

        #endregion

        #region

        /// <summary>
        /// Runs as the window closes. If a loop or zone edit is open, the bool from the
        /// SaveBeforeExit window decides whether the view's values are uploaded, on this thread and
        /// without checking the result. The timer is then stopped, and a connected detector is
        /// stopped before it is disconnected.
        /// </summary>
        private void ProcessWindowClosingCommand(object param)
        {
            if (EditLoop == true || EditZone == true)
            {
                if ((bool)Mediator.Instance.SendMessage("SaveBeforeExit Window", null) == true)
                    DetectorHandler.UploadZone(GuiZoneStart, GuiLoopBin, GuiZoneEnd);
            }

            ConfigUpdate.Stop();

            if (DetectorHandler.Connected == true)
            {
                DetectorHandler.Stop();
                DetectorHandler.Disconnect();
            }
        }
        #endregion
    }
}
