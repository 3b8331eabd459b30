/*
 * Drives Detector objects against three simulated detectors reached by fixed addresses, covering
 * discovery, connection, validation, zone and road-setup transfer, presence, Bluetooth naming,
 * target streaming, terminal mode and firmware loading. The helpers wrap common steps: Connected
 * asserts the link came up, WaitFor polls a condition until a deadline, and Discover runs one
 * search that must raise exactly one discovery event and then one completion event. A test that
 * writes a detector's stored values either restores them or writes values that no other test
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Livewire316.CustomTypes;
using Livewire316.Models;
using Xunit;

namespace Livewire316.Tests
{
    // The simulated detectors keep their state for the whole run, so these tests run one at a time
    // and each detector's stored values are written by one test only.
    public class DetectorTests
    {
        /// <summary>
        /// These select the dual-lane detector, the single-lane detector and the one without
        /// application firmware, as the type and validity tests below assert.
        /// </summary>
        const string DualLaneAddress = "00:1A:7D:31:60:01";
        const string SingleLaneAddress = "00:1A:7D:31:60:02";
        const string NoFirmwareAddress = "00:1A:7D:31:60:03";

        /// <summary>
        /// Fails the calling test at once if the link did not come up, so later assertions never
        /// run against a disconnected Detector.
        /// </summary>
        static Detector Connected(string address)
        {
            var detector = new Detector();
            detector.Connect(new Client { Address = address });
            Assert.True(detector.Connected);
            return detector;
        }

        /// <summary>
        /// Polls every 20 ms. The condition is checked again after the loop, so one that turns true
        /// at the deadline still counts. On time-out it returns false rather than throwing, and the
        /// caller asserts.
        /// </summary>
        static bool WaitFor(Func<bool> condition, int timeoutMS = 10000)
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMS);
            while (!condition() && DateTime.Now < until)
                Thread.Sleep(20);
            return condition();
        }

        /// <summary>
        /// Handlers are added on each call and never removed, so a second call on the same Detector
        /// also fills the earlier lists. Only this call's list is checked.
        /// </summary>
        static void Discover(Detector detector)
        {
            var events = new List<string>();
            detector.SearchDiscovery += (s, e) => events.Add("discovery");
            detector.SearchComplete += (s, e) => events.Add("complete");
            detector.SearchStart();
            Assert.True(WaitFor(() => events.Contains("complete")));
            Assert.Equal(new[] { "discovery", "complete" }, events);
        }

        [Fact]
        public void DiscoveryListsEveryDetectorWithNamesAndAddresses()
        {
            var detector = new Detector();
            Assert.True(detector.SetupBluetooth());

            Discover(detector);

            // Sorted by address because the order of discovery is not asserted.
            Assert.Equal(new[] { (DualLaneAddress, "DET-316-0001"), (SingleLaneAddress, "DET-316-0002"), (NoFirmwareAddress, "DET-316-0003") },
                detector.Clients.Select(c => (c.Address, c.Name)).OrderBy(c => c.Address));
        }

        [Fact]
        public void ConnectValidateDownloadAndUploadTheZone()
        {
            var detector = new Detector();
            var completedOn = -1;
            detector.ConnectionComplete += (s, e) => completedOn = Environment.CurrentManagedThreadId;

            detector.Connect(new Client { Address = DualLaneAddress });

            Assert.True(detector.Connected);
            Assert.Equal(Environment.CurrentManagedThreadId, completedOn);
            Assert.Equal(Detector.DeviceValidity.Success, detector.isValidDetector());
            Assert.True(detector.DownloadZone());
            // The simulated zone starts as 3,0,7, so downloading 4,6,8 afterwards shows the
            // detector stored the write rather than the Detector caching it.
            Assert.True(detector.UploadZone(4, 6, 8));
            Assert.True(detector.DownloadZone());
            Assert.Equal((4, 6, 8), (detector.ZoneStart, detector.LoopBin, detector.ZoneEnd));
            detector.Disconnect();
        }

        [Fact]
        public void RoadSetupIsFirstNotStoredThenReadsBackAllSevenValues()
        {
            var detector = Connected(SingleLaneAddress);
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, 12.5 formats as "12,5", which would add an eighth comma-separated field
            // to a seven-field setup line. The round trip therefore only passes if the Detector
            // formats numbers independently of the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // No setup has been written yet, so the detector replies "#SETUP?,NONE", which
                // must map to NoConfiguration rather than to Failed.
                Assert.Equal(Detector.DownloadResults.NoConfiguration, detector.DownloadGuiParameters(out _));
                var stored = new Detector.GuiParameters
                {
                    DetectionMode = Detector.DetectionModes.DualLane, AdvancedStopLine = true, LaneCount = 2,
                    FilterLanes = Detector.RoadFilters.RightOnly, SelectedLane = Detector.Lanes.Lane2,
                    StoplineDistance = 12.5, TrafficDiscipline = Detector.Discipline.Right
                };
                Assert.True(detector.UploadGuiParameters(stored));

                Assert.Equal(Detector.DownloadResults.Success, detector.DownloadGuiParameters(out var read));
                // Compares property by property, so every one of the seven values must survive the
                // round trip.
                Assert.Equivalent(stored, read);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                detector.Disconnect();
            }
        }

        [Fact]
        public void DetectorTypeTellsDualFromSingleLane()
        {
            var dual = Connected(DualLaneAddress);
            // Two Detector instances hold separate links at the same time.
            var single = Connected(SingleLaneAddress);

            Assert.Equal(Detector.DetectionModes.DualLane, dual.ReadDetectorType());
            Assert.Equal(Detector.DetectionModes.SingleLane, single.ReadDetectorType());
            dual.Disconnect();
            single.Disconnect();
        }

        // The same commands, replies and parsing as WindowAdvancedSettingsVM.
        [Fact]
        public void PresenceIsReadAndWrittenAsTheAdvancedSettingsSendIt()
        {
            var detector = Connected(SingleLaneAddress);
            int Presence()
            {
                // The result is the whole reply line. For example, "#PRESENCE?,3" splits so that
                // element 1 is "3".
                Assert.True(detector.SendCommand("*PRESENCE?", "#PRESENCE?", out string result));
                return int.Parse(result.Split(detector.StandardCommandDelimiters)[1]);
            }

            Assert.True(detector.Stop());
            // The simulated detector starts with 3, and this test is its only writer.
            Assert.Equal(3, Presence());
            Assert.True(detector.SendCommand(string.Format("*PRESENCE={0}\r", 7), "#PRESENCE="));
            Assert.Equal(7, Presence());
            detector.Disconnect();
        }

        [Fact]
        public void BluetoothNameIsReadWrittenAndSeenByTheNextDiscovery()
        {
            var detector = Connected(DualLaneAddress);
            // Discovering first fills Clients with the original name, so the second discovery
            // shows the rename.
            Discover(detector);
            try
            {
                Assert.True(detector.GetBluetoothName(out string name));
                Assert.Equal("DET-316-0001", name);
                Assert.True(detector.SetBluetoothName("DET-316-RENAMED"));
                Assert.True(detector.GetBluetoothName(out name));
                Assert.Equal("DET-316-RENAMED", name);

                Discover(detector);
                // The count stays at three, so the renamed detector replaces its entry instead of
                // adding one.
                Assert.Equal(3, detector.Clients.Count);
                Assert.Equal("DET-316-RENAMED", detector.Clients.Single(c => c.Address == DualLaneAddress).Name);
            }
            finally
            {
                // Restoring the name in finally keeps the discovery test's expected names true
                // whatever order the tests run in.
                detector.SetBluetoothName("DET-316-0001");
                detector.Disconnect();
            }
        }

        [Fact]
        public void RunDeliversTargetsAndRoadStatesUntilStop()
        {
            var detector = Connected(DualLaneAddress);
            var bins = new List<int>();
            var states = new HashSet<Detector.RoadStates>();
            var messages = 0;
            detector.TargetMessageReceiver += (s, e) =>
            {
                // As WindowMainVM's handler: read the new targets, then clear them.
                bins.AddRange(detector.Targets.Select(t => t.Bin));
                states.Add(detector.RoadState);
                // Clearing after each message means each target's bin is counted only once.
                detector.Targets.Clear();
                messages++;
            };

            Assert.True(detector.Run());
            // The simulated stream repeats every 16 steps: bins 10 down to 4 in state 2, bin 3
            // four times in state 1, bin 2 in state 2, then four empty lines in state 0. One cycle
            // therefore yields three distinct states and every bin from 2 to 10.
            Assert.True(WaitFor(() => states.Count == 3));
            Assert.True(detector.Stop());
            var afterStop = messages;
            // If the message count still grows during this pause, streaming did not end with Stop.
            Thread.Sleep(600);

            Assert.Equal(afterStop, messages);
            Assert.All(bins, bin => Assert.InRange(bin, 2, 10));
            Assert.Equal(Enumerable.Range(2, 9), bins.Distinct().OrderBy(b => b));
            detector.Disconnect();
        }

        /// <summary>
        /// Counts every Post and then defers to the base class, which queues the callback to the
        /// thread pool, so handlers still run.
        /// </summary>
        class RecordingContext : SynchronizationContext
        {
            public int Posts;

            public override void Post(SendOrPostCallback callback, object state)
            {
                Interlocked.Increment(ref Posts);
                base.Post(callback, state);
            }
        }

        // As WindowTerminalVM: every raw line reaches the handler once, through the context the
        // Detector was made on.
        [Fact]
        public void TerminalModeHandsOnEachRawLineOnceThroughTheContext()
        {
            var context = new RecordingContext();
            var previous = SynchronizationContext.Current;
            // The Detector captures the current context when it is constructed. Restoring the
            // previous context straight afterwards leaves only the Detector holding the recorder.
            SynchronizationContext.SetSynchronizationContext(context);
            var detector = new Detector();
            SynchronizationContext.SetSynchronizationContext(previous);
            detector.Connect(new Client { Address = DualLaneAddress });
            var lines = new List<string>();

            // Clearing first keeps replies from the connection out of the lines the handler
            // copies.
            detector.ClearAllMessages();
            detector.RawMessageReceiver += (s, e) => lines.AddRange(detector.AllMessagesReceived);
            detector.DecoupleMessageHandler = true;
            detector.SendCommand("*VER?");
            detector.SendCommand("*TYPE?");
            // An unknown command matches no query or write, so the simulated detector answers
            // "#ERR".
            detector.SendCommand("*BOGUS?");

            Assert.True(WaitFor(() => lines.Count >= 3));
            // The extra wait catches late duplicates, which would make the exact list below fail.
            Thread.Sleep(200);
            Assert.Equal(new[] { "#VER?,MI-133-05", "#TYPE?,1", "#ERR" }, lines);
            // The count is at least three, because other posts may come through the same context.
            Assert.True(context.Posts >= 3);
            detector.Disconnect();
        }

        // The sequence WindowFirmwareUploaderVM sends, with its expected replies and time-outs.
        [Fact]
        public void ADetectorWithoutFirmwareIsErasedAndLoaded()
        {
            var detector = Connected(NoFirmwareAddress);
            Assert.Equal(Detector.DeviceValidity.MissingFirmware, detector.isValidDetector());

            // The reply is the banner "316 DSP Software version BOOT", which matches by substring.
            Assert.True(detector.SendCommand("*REBOOT!", "DSP Software version", 20000));
            Assert.True(detector.SendCommand("*ERASEFLASH!", "#ERASEFLASH!OK", 20000));
            Assert.Equal(Detector.DeviceValidity.MissingFirmware, detector.isValidDetector());
            // With no firmware lines received, the reply is "#LOADAPP!ERR". It lacks "316", so the
            // wait fails after 1 s.
            Assert.False(detector.SendCommand("*LOADAPP!", "316", 1000));

            // While the application is absent, each non-boot line is counted as firmware and gets
            // no reply. The call passes because it waits for none.
            foreach (var line in new[] { ":10000000DEADBEEF", ":10001000CAFEF00D", ":00000001FF" })
                Assert.True(detector.SendCommand(line));
            // The banner now carries the application version, and the detector stays valid for the
            // rest of the run.
            Assert.True(detector.SendCommand("*LOADAPP!", "316", 10000));
            Assert.Equal(Detector.DeviceValidity.Success, detector.isValidDetector());
            Assert.True(detector.DownloadZone());
            detector.Disconnect();
        }

        [Fact]
        public void ConnectingANullOrUnknownClientFailsAndStillCompletes()
        {
            var detector = new Detector();
            var completions = 0;
            detector.ConnectionComplete += (s, e) => completions++;

            // A null client neither throws nor skips the completion event, so both failures raise
            // it.
            detector.Connect(null);
            Assert.False(detector.Connected);
            detector.Connect(new Client { Address = "00:00:00:00:00:00", Name = "Nobody" });
            Assert.False(detector.Connected);
            Assert.Equal(2, completions);
        }

        [Fact]
        public void CommandsFailWhenDisconnectedOrUnanswered()
        {
            var detector = new Detector();

            Assert.False(detector.SendCommand("*VER?"));
            Assert.False(detector.SendCommand("*VER?", "#VER?", out string response));
            // A failed call leaves the response as an empty string, not null.
            Assert.Equal("", response);
            Assert.False(detector.GetBluetoothName(out string name));
            Assert.Equal("", name);
            Assert.Equal(Detector.DeviceValidity.InvalidDevice, detector.isValidDetector());
            Assert.Equal(Detector.DownloadResults.Failed, detector.DownloadGuiParameters(out _));
            Assert.Null(detector.ReadDetectorType());

            detector.Connect(new Client { Address = DualLaneAddress });
            var started = DateTime.Now;
            // "#NEVER" never arrives. The elapsed-time range below shows that the 300 ms time-out
            // was used rather than a longer default.
            Assert.False(detector.SendCommand("*VER?", "#NEVER", out response, 300));
            Assert.Equal("", response);
            Assert.InRange((DateTime.Now - started).TotalMilliseconds, 250, 2000);
            detector.Disconnect();
        }
    }
}
