using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Keys = System.Windows.Forms.Keys;

namespace DalteVel
{
    /// <summary>
    /// Macro scripts: read from their .Q files, recorded from the keyboard hook, and played with
    /// keyboard and mouse input until their cycle ends or their stop key is pressed.
    /// </summary>
    public static class MacroPlayer
    {
        const int KEYEVENTF_KEYUP = 2;

        [DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        [DllImport("user32.dll")]
        static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, int dwExtraInfo);

        [DllImport("user32.dll")]
        static extern bool SetCursorPos(int x, int y);

        static volatile bool stopRequested;

        /// <summary>
        /// A script as the macro editor writes it: [General] Enable, Description, StartKey, StopKey;
        /// [Cycle] Type, Value; [Script] lines Key Down "A", MouseLeft Down (x, y), Delay 500.
        /// </summary>
        public static DataCenter.Stript ReadScript(string file)
        {
            var script = new DataCenter.Stript
            {
                FileName = Path.GetFileNameWithoutExtension(file),
                Step = new List<DataCenter.StriptStep>(),
                Cycle = new DataCenter.StriptCycle { Type = DataCenter.CycleType.none },
            };
            string section = "";
            foreach (string raw in File.ReadAllLines(file, System.Text.Encoding.Default))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Trim('[', ']');
                    continue;
                }
                int equals = line.IndexOf('=');
                string key = equals > 0 ? line.Substring(0, equals) : "", value = equals > 0 ? line.Substring(equals + 1) : "";
                if (section == "General")
                {
                    if (key == "Enable") script.IsSelected = value == "1";
                    if (key == "Description") script.Description = value;
                    if (key == "StartKey") script.StartKey = value;
                    if (key == "StopKey") script.StopKey = value;
                }
                else if (section == "Cycle")
                {
                    if (key == "Type") script.Cycle.Type = (DataCenter.CycleType)Enum.Parse(typeof(DataCenter.CycleType), value);
                    if (key == "Value" && int.TryParse(value, out int number))
                    {
                        script.Cycle.Frequency = number;
                        script.Cycle.millisecond = number;
                        script.Cycle.Hour = number / 3600000;
                        script.Cycle.Minute = number / 60000 % 60;
                        script.Cycle.Second = number / 1000 % 60;
                    }
                }
                else if (section == "Script" && line.Length > 0)
                {
                    DataCenter.StriptStep step = ReadStep(line);
                    step.ID = script.Step.Count;
                    script.Step.Add(step);
                }
            }
            return script;
        }

        static DataCenter.StriptStep ReadStep(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3);
            var step = new DataCenter.StriptStep { Type = words[0], Value = line };
            if (step.Type == "Delay")
            {
                step.DT = double.Parse(words[1]);
                return step;
            }
            step.Action = words[1];
            string rest = words.Length > 2 ? words[2] : "";
            if (step.Type.IndexOf("Key") >= 0)
            {
                step.KeyCode = (Keys)Enum.Parse(typeof(Keys), rest.Trim('"'));
            }
            else
            {
                string[] xy = rest.Trim('(', ')').Split(',');
                step.X = int.Parse(xy[0].Trim());
                step.Y = int.Parse(xy[1].Trim());
            }
            return step;
        }

        /// <summary>
        /// The steps of one key press or release seen while recording: the time since the step
        /// before as a delay, then the key.
        /// </summary>
        public static IEnumerable<DataCenter.StriptStep> RecordKey(Keys key, bool down, double millisecondsSinceLast, string downText, string upText)
        {
            if (millisecondsSinceLast > 0)
                yield return new DataCenter.StriptStep { Type = "Delay", DT = millisecondsSinceLast, Value = "Delay " + (int)millisecondsSinceLast };
            string label = DataCenter.GetHotKeyString(key.ToString());
            yield return new DataCenter.StriptStep
            {
                Type = "Key", Action = down ? "Down" : "Up", KeyCode = key,
                Value = (down ? downText : upText) + " \"" + label + "\"",
            };
        }

        /// <summary>
        /// Whether a script plays once more: a frequency cycle its count of times, an interval
        /// cycle until its time is up, a termination cycle (or none, once) until its stop key.
        /// </summary>
        public static bool PlayAgain(DataCenter.StriptCycle cycle, int timesPlayed, TimeSpan elapsed, bool stopped)
        {
            if (stopped)
                return false;
            switch (cycle?.Type ?? DataCenter.CycleType.none)
            {
                case DataCenter.CycleType.frequency: return timesPlayed < Math.Max(1, cycle.Frequency);
                case DataCenter.CycleType.interval: return elapsed.TotalMilliseconds < cycle.millisecond;
                case DataCenter.CycleType.termination: return true;
                default: return timesPlayed < 1;
            }
        }

        /// <summary>Plays the script on a thread of its own; a script already playing is stopped first.</summary>
        public static void Start(DataCenter.Stript script)
        {
            Stop();
            stopRequested = false;
            DataCenter.PlayScript = script;
            DataCenter.PlayCycle = script.Cycle?.Type ?? DataCenter.CycleType.none;
            DataCenter.Status = DataCenter.StatusFlag.Play;
            DataCenter.Thread_Playback = new Thread(() => Play(script)) { IsBackground = true };
            DataCenter.Thread_Playback.Start();
        }

        public static void Stop()
        {
            stopRequested = true;
            DataCenter.Thread_Playback?.Join(2000);
            DataCenter.Thread_Playback = null;
        }

        static void Play(DataCenter.Stript script)
        {
            DateTime started = DateTime.Now;
            DataCenter.iPlayCount = 0;
            while (PlayAgain(script.Cycle, DataCenter.iPlayCount, DateTime.Now - started, stopRequested))
            {
                foreach (DataCenter.StriptStep step in script.Step)
                {
                    if (stopRequested)
                        break;
                    Send(step);
                }
                DataCenter.iPlayCount++;
                DataCenter.iPlayMillisecond = (int)(DateTime.Now - started).TotalMilliseconds;
            }
            DataCenter.Status = DataCenter.StatusFlag.Iddle;
        }

        static void Send(DataCenter.StriptStep step)
        {
            bool up = step.Action == "Up";
            switch (step.Type)
            {
                case "Delay":
                    for (DateTime end = DateTime.Now.AddMilliseconds(step.DT); DateTime.Now < end && !stopRequested;)
                        Thread.Sleep(10);
                    break;
                case "Key":
                    keybd_event((byte)step.KeyCode, 0, up ? KEYEVENTF_KEYUP : 0, 0);
                    break;
                case "MouseLeft":
                case "MouseRight":
                case "MouseMiddle":
                    DataCenter.MouseEventFlag flag = step.Type == "MouseLeft" ? (up ? DataCenter.MouseEventFlag.LeftUp : DataCenter.MouseEventFlag.LeftDown)
                        : step.Type == "MouseRight" ? (up ? DataCenter.MouseEventFlag.RightUp : DataCenter.MouseEventFlag.RightDown)
                        : (up ? DataCenter.MouseEventFlag.MiddleUp : DataCenter.MouseEventFlag.MiddleDown);
                    if (step.X != 0 || step.Y != 0) // the editor gives its steps no position
                        SetCursorPos(step.X, step.Y);
                    mouse_event((int)flag, 0, 0, 0, 0);
                    break;
                case "MouseWheel":
                    mouse_event((int)DataCenter.MouseEventFlag.Wheel, 0, 0, up ? 120 : -120, 0);
                    break;
            }
        }
    }
}
