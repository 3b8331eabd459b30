/*
 * The radar detector reached over Bluetooth. It finds detectors, opens the serial link to one and
 * speaks its line protocol: commands end with \r and replies with \r\n, a query *NAME? is answered
 * by #NAME?,values and a write *NAME=values by #NAME=OK. Replies arrive on the link's thread, and a
 * command that waits for one blocks only on its own event, so it may be sent from the UI thread.
 * While the detector runs, its target lines fill Targets and RoadState; with
 * DecoupleMessageHandler set every line is handed on raw instead, on the SynchronizationContext the
 * Detector was created on. No WPF type is used here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using ComsLibrary.Connection;
using Livewire316.CustomTypes;

namespace Livewire316.Models
{
    public class Detector
    {
        #region Types

        /// <summary>
        /// Target data covers bins 2 to 10.
        /// </summary>
        public enum DetectorMaximumBins { TargetDataInterleavedBins = 9 };

        public enum RoadStates { StateWaiting, StateQueued, StateFlowing };

        public enum DeviceValidity { Success, MissingFirmware, InvalidDevice };

        public enum DetectionModes { SingleLane, DualLane };

        /// <summary>
        /// NoConfiguration means the detector holds no road setup yet.
        /// </summary>
        public enum DownloadResults { Success, Failed, NoConfiguration };

        public enum RoadFilters { None, LeftOnly, RightOnly, Both };

        public enum Lanes { Lane1, Lane2 };

        public enum Discipline { Left, Right };

        /// <summary>
        /// The road setup stored on the detector, sent in this order with enums as their numbers.
        /// </summary>
        public class GuiParameters
        {
            public DetectionModes DetectionMode;
            public bool AdvancedStopLine;
            public int LaneCount;
            public RoadFilters FilterLanes;
            public Lanes SelectedLane;
            public double StoplineDistance;
            public Discipline TrafficDiscipline;
        }

        #endregion

        #region Class Attributes

        public readonly char[] StandardCommandDelimiters = { ',', '\r', '\n' };

        public event EventHandler SearchDiscovery;
        public event EventHandler SearchComplete;
        public event EventHandler ConnectionComplete;
        public event EventHandler TargetMessageReceiver;
        public event ComsEventHandler RawMessageReceiver;

        public List<Client> Clients = new List<Client>();
        public List<Target> Targets = new List<Target>();
        /// <summary>
        /// Holds the raw lines being handed on while RawMessageReceiver runs.
        /// </summary>
        public List<string> AllMessagesReceived = new List<string>();
        public bool DecoupleMessageHandler;

        public bool Connected { get; private set; }
        public RoadStates RoadState { get; private set; }
        public int ZoneStart { get; private set; }
        public int LoopBin { get; private set; }
        public int ZoneEnd { get; private set; }

        private const int DefaultTimeoutMS = 3000;

        private readonly BluetoothLink Link = new BluetoothLink();
        private readonly SynchronizationContext Context = SynchronizationContext.Current;
        private readonly List<string> PendingMessages = new List<string>();
        private readonly object CommandLock = new object();
        private readonly ManualResetEvent ReplyReceived = new ManualResetEvent(false);
        private string ExpectedReply;
        private string Reply;
        private string ReceiveBuffer = "";
        private bool SearchStopped;

        #endregion

        public Detector()
        {
            Link.DataReceived += Link_DataReceived;
        }

        #region Discovery & Connection

        public bool SetupBluetooth()
        {
            return BluetoothLink.RadioPresent;
        }

        /// <summary>
        /// Runs one discovery on its own thread, merges what it finds into Clients by address and
        /// raises SearchDiscovery, then SearchComplete, on that thread.
        /// </summary>
        public void SearchStart()
        {
            SearchStopped = false;
            Thread thread = new Thread(Search);
            thread.IsBackground = true;
            thread.Start();
        }

        public void SearchStop()
        {
            SearchStopped = true;
        }

        private void Search()
        {
            Dictionary<string, string> found = BluetoothLink.Discover();

            if (SearchStopped == false)
            {
                lock (Clients)
                {
                    foreach (KeyValuePair<string, string> device in found)
                    {
                        Client client = Clients.Find(known => known.Address == device.Key);
                        if (client == null)
                            Clients.Add(new Client { Address = device.Key, Name = device.Value });
                        else
                            client.Name = device.Value;
                    }
                }
                if (SearchDiscovery != null)
                    SearchDiscovery(this, EventArgs.Empty);
            }
            if (SearchComplete != null)
                SearchComplete(this, EventArgs.Empty);
        }

        /// <summary>
        /// ConnectionComplete is raised on the calling thread whether or not the link opened.
        /// </summary>
        public void Connect(Client client)
        {
            Connected = client != null && Link.Open(client.Address);
            if (ConnectionComplete != null)
                ConnectionComplete(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            Link.Close();
            Connected = false;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Writes the command ended by one \r; false when not connected.
        /// </summary>
        public bool SendCommand(string command)
        {
            if (Connected == false)
                return false;
            Link.Write(command.EndsWith("\r") ? command : command + "\r");
            return true;
        }

        public bool SendCommand(string command, string expected)
        {
            string response;
            return SendCommand(command, expected, out response, DefaultTimeoutMS);
        }

        public bool SendCommand(string command, string expected, int timeoutMS)
        {
            string response;
            return SendCommand(command, expected, out response, timeoutMS);
        }

        public bool SendCommand(string command, string expected, out string response)
        {
            return SendCommand(command, expected, out response, DefaultTimeoutMS);
        }

        /// <summary>
        /// Writes the command and waits for a received line that contains expected, which comes back
        /// as response; false, with an empty response, when not connected or on time-out.
        /// </summary>
        public bool SendCommand(string command, string expected, out string response, int timeoutMS)
        {
            bool replied;

            lock (CommandLock)
            {
                lock (ReplyReceived)
                {
                    ExpectedReply = expected;
                    ReplyReceived.Reset();
                }
                replied = SendCommand(command) && ReplyReceived.WaitOne(timeoutMS);
                lock (ReplyReceived)
                {
                    ExpectedReply = null;
                    response = replied ? Reply : "";
                }
            }
            return replied;
        }

        public DeviceValidity isValidDetector()
        {
            string response;

            if (SendCommand("*VER?", "#VER?", out response) == false)
                return DeviceValidity.InvalidDevice;
            if (response.Contains("MI-133"))
                return DeviceValidity.Success;
            if (response.Contains("BOOT"))
                return DeviceValidity.MissingFirmware;
            return DeviceValidity.InvalidDevice;
        }

        public DetectionModes? ReadDetectorType()
        {
            double[] values = Numbers(Query("*TYPE?"), 1);

            if (values == null)
                return null;
            return (DetectionModes)values[0];
        }

        /// <summary>
        /// Fills ZoneStart, LoopBin and ZoneEnd from the detector.
        /// </summary>
        public bool DownloadZone()
        {
            double[] values = Numbers(Query("*ZONE?"), 3);

            if (values == null)
                return false;
            ZoneStart = (int)values[0];
            LoopBin = (int)values[1];
            ZoneEnd = (int)values[2];
            return true;
        }

        public bool UploadZone(int start, int loop, int end)
        {
            return SendCommand(string.Format("*ZONE={0},{1},{2}", start, loop, end), "#ZONE=OK");
        }

        public DownloadResults DownloadGuiParameters(out GuiParameters parameters)
        {
            string[] tokens = Query("*SETUP?");
            double[] values = Numbers(tokens, 7);

            parameters = null;
            if (tokens != null && tokens.Length == 2 && tokens[1] == "NONE")
                return DownloadResults.NoConfiguration;
            if (values == null)
                return DownloadResults.Failed;

            parameters = new GuiParameters();
            parameters.DetectionMode = (DetectionModes)values[0];
            parameters.AdvancedStopLine = values[1] != 0;
            parameters.LaneCount = (int)values[2];
            parameters.FilterLanes = (RoadFilters)values[3];
            parameters.SelectedLane = (Lanes)values[4];
            parameters.StoplineDistance = values[5];
            parameters.TrafficDiscipline = (Discipline)values[6];
            return DownloadResults.Success;
        }

        public bool UploadGuiParameters(GuiParameters parameters)
        {
            string command = string.Format(CultureInfo.InvariantCulture, "*SETUP={0},{1},{2},{3},{4},{5},{6}",
                (int)parameters.DetectionMode, parameters.AdvancedStopLine ? 1 : 0, parameters.LaneCount,
                (int)parameters.FilterLanes, (int)parameters.SelectedLane, parameters.StoplineDistance,
                (int)parameters.TrafficDiscipline);

            return SendCommand(command, "#SETUP=OK");
        }

        /// <summary>
        /// The name is "" when it cannot be read.
        /// </summary>
        public bool GetBluetoothName(out string name)
        {
            const string Header = "#BTNAME?,";
            string response;
            bool read = SendCommand("*BTNAME?", "#BTNAME?", out response) && response.StartsWith(Header);

            name = read ? response.Substring(Header.Length) : "";
            return read;
        }

        public bool SetBluetoothName(string name)
        {
            return SendCommand("*BTNAME=" + name, "#BTNAME=OK");
        }

        public bool Run()
        {
            return SendCommand("*RUN!", "#RUN!OK");
        }

        public bool Stop()
        {
            return SendCommand("*STOP!", "#STOP!OK");
        }

        /// <summary>
        /// Drops the raw lines not yet handed on.
        /// </summary>
        public void ClearAllMessages()
        {
            lock (PendingMessages)
                PendingMessages.Clear();
        }

        /// <summary>
        /// Sends a query such as *ZONE? and gives the tokens of its #ZONE? reply, or null.
        /// </summary>
        private string[] Query(string command)
        {
            string response;

            if (SendCommand(command, "#" + command.Substring(1), out response) == false)
                return null;
            return response.Split(StandardCommandDelimiters);
        }

        /// <summary>
        /// Reads the count numbers that follow the reply's header, or gives null.
        /// </summary>
        private double[] Numbers(string[] tokens, int count)
        {
            if (tokens == null || tokens.Length != count + 1)
                return null;

            double[] values = new double[count];
            for (int i = 0; i < count; i++)
                if (double.TryParse(tokens[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]) == false)
                    return null;
            return values;
        }

        #endregion

        #region Received Data

        private void Link_DataReceived(string text)
        {
            int end;

            ReceiveBuffer += text;
            while ((end = ReceiveBuffer.IndexOf('\n')) >= 0)
            {
                string line = ReceiveBuffer.Substring(0, end).TrimEnd('\r');
                ReceiveBuffer = ReceiveBuffer.Substring(end + 1);
                if (line.Length > 0)
                    LineReceived(line);
            }
        }

        private void LineReceived(string line)
        {
            lock (ReplyReceived)
            {
                if (ExpectedReply != null && line.Contains(ExpectedReply))
                {
                    Reply = line;
                    ExpectedReply = null;
                    ReplyReceived.Set();
                }
            }

            if (DecoupleMessageHandler)
            {
                lock (PendingMessages)
                    PendingMessages.Add(line);
                if (Context != null)
                    Context.Post(state => HandOnMessages(), null);
                else
                    HandOnMessages();
            }
            else if (line.StartsWith("$TGT,"))
                TargetReceived(line);
        }

        /// <summary>
        /// A target line $TGT,bin,state sets RoadState and, for any bin but 0 (an empty road), adds a
        /// Target.
        /// </summary>
        private void TargetReceived(string line)
        {
            double[] values = Numbers(line.Split(StandardCommandDelimiters), 2);

            if (values == null)
                return;
            RoadState = (RoadStates)values[1];
            if (values[0] != 0)
                Targets.Add(new Target { Bin = (int)values[0], Timestamp = DateTime.Now });
            if (TargetMessageReceiver != null)
                TargetMessageReceiver(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the pending lines into AllMessagesReceived for one RawMessageReceiver call, so each
        /// line reaches the handler once.
        /// </summary>
        private void HandOnMessages()
        {
            lock (PendingMessages)
            {
                AllMessagesReceived.AddRange(PendingMessages);
                PendingMessages.Clear();
                if (AllMessagesReceived.Count > 0 && RawMessageReceiver != null)
                    RawMessageReceiver(this, EventArgs.Empty);
                AllMessagesReceived.Clear();
            }
        }

        #endregion
    }
}
