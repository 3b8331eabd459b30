/*
 * Part of the ComsLibrary stand-in: one simulated detector. It keeps its own state for as long as
 * the program runs (its name, whether the application firmware is present, the zone, the road
 * setup, the presence time) and answers each protocol line from that state.
 */
using System.Linq;

namespace ComsLibrary.Connection
{
    internal class SimulatedDetector
    {
        private const string Version = "MI-133-05";

        private readonly object State = new object();
        private readonly bool DualLane;
        private bool ApplicationPresent;
        private int FirmwareLines;
        private string Zone = "3,0,7";
        private string Setup;
        private int Presence = 3;

        public string Name { get; private set; }

        public SimulatedDetector(string name, bool dualLane, bool applicationPresent)
        {
            Name = name;
            DualLane = dualLane;
            ApplicationPresent = applicationPresent;
        }

        private string CurrentVersion
        {
            get { return ApplicationPresent ? Version : "BOOT"; }
        }

        private string Banner
        {
            get { return "316 DSP Software version " + CurrentVersion; }
        }

        /// <summary>
        /// Gives the reply to one line, or null where none is sent; running says whether target lines
        /// are streamed. Once the application is erased, every line that is not a boot command is
        /// kept as firmware.
        /// </summary>
        public string Answer(string line, ref bool running)
        {
            lock (State)
            {
                switch (line)
                {
                    case "":
                        running = false;
                        return null;
                    case "*VER?":
                        return "#VER?," + CurrentVersion;
                    case "*REBOOT!":
                        running = false;
                        return Banner;
                    case "*ERASEFLASH!":
                        ApplicationPresent = false;
                        FirmwareLines = 0;
                        return "#ERASEFLASH!OK";
                    case "*LOADAPP!":
                        if (FirmwareLines == 0)
                            return "#LOADAPP!ERR";
                        ApplicationPresent = true;
                        FirmwareLines = 0;
                        return Banner;
                }
                if (!ApplicationPresent)
                {
                    FirmwareLines++;
                    return null;
                }

                switch (line)
                {
                    case "*TYPE?":
                        return "#TYPE?," + (DualLane ? 1 : 0);
                    case "*ZONE?":
                        return "#ZONE?," + Zone;
                    case "*SETUP?":
                        return "#SETUP?," + (Setup ?? "NONE");
                    case "*BTNAME?":
                        return "#BTNAME?," + Name;
                    case "*PRESENCE?":
                        return "#PRESENCE?," + Presence;
                    case "*RUN!":
                        running = true;
                        return "#RUN!OK";
                    case "*STOP!":
                        running = false;
                        return "#STOP!OK";
                }

                string value;
                int number;
                if (Writes(line, "*ZONE=", out value) && value.Split(',').Length == 3 && value.Split(',').All(v => int.TryParse(v, out number)))
                    Zone = value;
                else if (Writes(line, "*SETUP=", out value) && value.Split(',').Length == 7)
                    Setup = value;
                else if (Writes(line, "*BTNAME=", out value) && value.Length > 0)
                    Name = value;
                else if (Writes(line, "*PRESENCE=", out value) && int.TryParse(value, out number))
                    Presence = number;
                else
                    return "#ERR";
                return line.Substring(0, line.IndexOf('=') + 1).Replace('*', '#') + "OK";
            }
        }

        /// <summary>
        /// One step of a repeating approach: a vehicle from bin 10 down to bin 4 (flowing), held at
        /// bin 3 (queued), bin 2 (flowing), then an empty road (waiting).
        /// </summary>
        public static string TargetLine(int step)
        {
            int index = step % 16;

            if (index < 7)
                return "$TGT," + (10 - index) + ",2";
            if (index < 11)
                return "$TGT,3,1";
            if (index == 11)
                return "$TGT,2,2";
            return "$TGT,0,0";
        }

        private static bool Writes(string line, string command, out string value)
        {
            value = line.StartsWith(command) ? line.Substring(command.Length) : null;
            return value != null;
        }
    }
}
