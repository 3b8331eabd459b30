/*
 * Stand-in for the ComsLibrary Bluetooth serial link. No radio and no detector can be had here, so
 * this radio is always present and finds three simulated detectors in range, the third without its
 * application firmware. Text written to an open link reaches its detector, which answers on the
 * link's own thread, as a serial link would, and reports one target line about every 250 ms while
 * it runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ComsLibrary.Connection
{
    public class BluetoothLink
    {
        private static readonly Dictionary<string, SimulatedDetector> InRange = new Dictionary<string, SimulatedDetector>
        {
            { "00:1A:7D:31:60:01", new SimulatedDetector("DET-316-0001", true, true) },
            { "00:1A:7D:31:60:02", new SimulatedDetector("DET-316-0002", false, true) },
            { "00:1A:7D:31:60:03", new SimulatedDetector("DET-316-0003", false, false) }
        };

        private const int TargetPeriodMS = 250;

        private BlockingCollection<string> Outgoing;

        /// <summary>Raised on the link's thread with the text the detector sends.</summary>
        public event Action<string> DataReceived;

        public static bool RadioPresent
        {
            get { return true; }
        }

        /// <summary>Runs one inquiry and gives the name of each detector in range by address.</summary>
        public static Dictionary<string, string> Discover()
        {
            Thread.Sleep(1000);
            return InRange.ToDictionary(device => device.Key, device => device.Value.Name);
        }

        public bool Open(string address)
        {
            SimulatedDetector device;

            Close();
            if (address == null || !InRange.TryGetValue(address, out device))
                return false;

            BlockingCollection<string> outgoing = Outgoing = new BlockingCollection<string>();
            Thread thread = new Thread(() => Serve(device, outgoing));
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        public void Close()
        {
            if (Outgoing != null)
                Outgoing.CompleteAdding();
            Outgoing = null;
        }

        public void Write(string text)
        {
            Outgoing.Add(text);
        }

        /// <summary>
        /// Gathers what is written into lines ended by \r, answers each from the detector's state and,
        /// while running, sends the next target line once its period is up.
        /// </summary>
        private void Serve(SimulatedDetector device, BlockingCollection<string> outgoing)
        {
            string line = "";
            bool running = false;
            int step = 0;
            DateTime nextTarget = DateTime.MaxValue;

            while (!outgoing.IsCompleted)
            {
                string text;
                if (outgoing.TryTake(out text, 20))
                {
                    foreach (char c in text)
                    {
                        if (c != '\r')
                        {
                            line += c;
                            continue;
                        }
                        bool wasRunning = running;
                        Send(device.Answer(line, ref running));
                        line = "";
                        if (running && !wasRunning)
                            nextTarget = DateTime.Now.AddMilliseconds(TargetPeriodMS);
                    }
                }
                if (running && DateTime.Now >= nextTarget)
                {
                    Send(SimulatedDetector.TargetLine(step++));
                    nextTarget = nextTarget.AddMilliseconds(TargetPeriodMS);
                }
            }
        }

        private void Send(string line)
        {
            if (line != null && DataReceived != null)
                DataReceived(line + "\r\n");
        }
    }
}
