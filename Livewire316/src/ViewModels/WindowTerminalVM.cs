/*
 * Mirrors a detector's raw replies into an observable list of terminal lines and forwards each
 * typed command to the same detector. The constructor clears the detector's messages, subscribes
 * to its raw receiver, sets DecoupleMessageHandler and starts a one-second timer that keeps the
 * list near BufferLength. The closing command undoes these steps, and unless it runs when the
 * window closes, the subscription, the flag and the timer all stay in place.
 */
using AgdTerminal;
using System;
using System.Windows.Input;
using Livewire316.Base;
using Livewire316.Models;
using Livewire316.Utilities;
using System.Collections.ObjectModel;
using ComsLibrary.Connection;
using System.Threading;
using System.Windows.Threading;

namespace Livewire316.ViewModels
{
    class WindowTerminalVM : PropertyChangedNotifier
    {
        #region Commands
        RelayCommand _UserInputCommand;
        public ICommand UserInputCommand
        {
            get
            {
                if (_UserInputCommand == null) 
                { 
                    _UserInputCommand = new RelayCommand(new Action<object>(ProcessUserInputCommand));
                }
                return _UserInputCommand;
            }
        }

        RelayCommand _WindowClosingCommand;
        public ICommand WindowClosingCommand
        {
            get
            {
                if (_WindowClosingCommand == null) 
                { 
                    _WindowClosingCommand = new RelayCommand(new Action<object>(ProcessWindowClosingCommand));
                }
                return _WindowClosingCommand;
            }
        }
        #endregion

        #region Public Properties
        public ObservableCollection<TerminalLine> _TerminalData;
        public ObservableCollection<TerminalLine> TerminalData
        {
            get { return _TerminalData; }
            set
            {
                _TerminalData = value;
            }
        }

        /// <summary>
        /// Maximum number of lines kept after each trim; the list can grow past it between timer
        /// ticks.
        /// </summary>
        public int BufferLength { get { return _BufferLength; } set { _BufferLength = value; } } public int _BufferLength = 40 ;
        #endregion

        #region Private and Protected Members
        Detector DetectorHandler = null;
        ComsEventHandler RXevent = null;
        DispatcherTimer BufferTrimmer = null;
        #endregion

        #region Constructor
        public WindowTerminalVM(Detector CurrentDetector)
        {
            DetectorHandler = CurrentDetector;
            TerminalData = new ObservableCollection<TerminalLine>();

            DetectorHandler.ClearAllMessages();
            // The delegate is kept in RXevent so that this exact instance is removed when the
            // window closes.
            RXevent = DetectorHandler_MessageReceived;
            DetectorHandler.RawMessageReceiver += RXevent;
            DetectorHandler.DecoupleMessageHandler = true;
            BufferTrimmer = new DispatcherTimer();
            BufferTrimmer.Interval = new TimeSpan(0, 0, 0, 1);
            BufferTrimmer.Tick += BufferTrimmer_Tick;
            BufferTrimmer.Start();
        }
        #endregion

        #region Events and Event Handling
        /// <summary>
        /// Removes the oldest lines first until the count is at most BufferLength; with 55 lines
        /// and the default of 40, the 15 oldest are removed.
        /// </summary>
        void BufferTrimmer_Tick(object sender, EventArgs e)
        {
            while (TerminalData.Count > BufferLength)
            {
                TerminalData.RemoveAt(0);
            }
        }
        #endregion


        #region Command Event Processing
        void ProcessUserInputCommand(object param)
        {
            string command = param as string;
            // TrimEnd removes every trailing carriage return, not just one, before the text is
            // sent.
            command = command.TrimEnd('\r');
            DetectorHandler.SendCommand(command);
        }

        /// <summary>
        /// Stops trimming, sends an empty command and waits 50 ms, then calls Run before clearing
        /// DecoupleMessageHandler and unsubscribing. The subscription is still active during that
        /// wait, so replies arriving then are still appended to the terminal list.
        /// </summary>
        void ProcessWindowClosingCommand(object param)
        {
            BufferTrimmer.Stop();
            DetectorHandler.SendCommand("");
 
            System.Threading.Thread.Sleep(50);
            DetectorHandler.Run();
            
            DetectorHandler.DecoupleMessageHandler = false;
            DetectorHandler.RawMessageReceiver -= RXevent;
        }
        #endregion

        #region Delegate Event Handling

        /// <summary>
        /// Appends one line for each string in AllMessagesReceived on every notification, so the
        /// list receives whatever that collection holds at the time.
        /// </summary>
        void DetectorHandler_MessageReceived(object sender, EventArgs e)
        {
            foreach (string s in DetectorHandler.AllMessagesReceived)
            {
                TerminalLine newline = new AgdTerminal.TerminalLine();
                newline.Text = s;
                TerminalData.Add(newline);
            }
        }
        #endregion
    }
}
