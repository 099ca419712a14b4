// Part of the stand-in device (not an Android API): the user's commands (one a line, see GUIDE.md,
// "The start: stubs/Device") and the console start that reads them.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Locations;
using Android.Views;
using Android.Widget;

namespace StandIn.Device
{
    public sealed partial class AndroidDevice
    {
        /// <summary>The start command: <c>[--data DIR] [--boot]</c>, then one command a line from
        /// <paramref name="input"/> until quit, its end, or the app ending its process.</summary>
        public static int Run(Assembly app, string[] args, TextReader input, TextWriter output)
        {
            string data = "device-data";
            bool boot = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else if (args[i] == "--boot")
                    boot = true;
                else
                {
                    Console.Error.WriteLine("usage: Device [--data DIR] [--boot]");
                    return 2;
                }
            }
            var device = new AndroidDevice(app, data, output);
            var reader = new Thread(() =>
            {
                device.Start(boot);
                string line;
                while (!device.Ended && (line = input.ReadLine()) != null)
                    device.Execute(line);
                device.End(device.ExitCode);
            }) { IsBackground = true, Name = "input" };
            reader.Start();
            device.ended.Wait();
            return device.ExitCode;
        }

        /// <summary>Echoes and runs one command line, then lets the main thread settle.
        /// False once the device has ended.</summary>
        public bool Execute(string commandLine)
        {
            if (Ended)
                return false;
            string line = commandLine.TrimEnd('\r', '\n');
            if (line.Trim().Length == 0)
                return true;
            Print("> " + line);
            line = line.TrimStart();
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1);
            string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                Run(command, rest, words);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.Error.WriteLine(command + ": " + e.Message);
            }
            Settle();
            return !Ended;
        }

        void Run(string command, string rest, string[] words)
        {
            switch (command)
            {
                case "show": Main.Invoke(Show); break;
                case "type":
                    {
                        int space = rest.IndexOf(' ');
                        string text = space < 0 ? "" : rest.Substring(space + 1);
                        Main.Invoke(() =>
                        {
                            if (ScreenView(words[0]) is EditText edit)
                            {
                                KeyboardShown = true;
                                // The whole text is set at once, so listeners see one
                                // AfterTextChanged, where typing on a phone changes the text, and
                                // raises the event, once per key.
                                edit.Text = text;
                            }
                            else
                                Console.Error.WriteLine("type: " + words[0] + " is no edit box on the screen");
                        });
                        break;
                    }
                case "tap": Main.Invoke(() => ScreenView(words[0])?.PerformClick()); break;
                case "item":
                    {
                        int position = int.Parse(words[1], CultureInfo.InvariantCulture);
                        Main.Invoke(() =>
                        {
                            if (ScreenView(words[0]) is ListView list && list.Adapter != null && position >= 0 && position < list.Adapter.Count)
                                list.PerformItemClick(position);
                            else
                                Console.Error.WriteLine("item: no row " + position + " in " + words[0]);
                        });
                        break;
                    }
                case "back":
                    // Only the key-down of Back reaches the activity and no key-up follows, unlike
                    // a phone, which sends both.
                    if (activity != null && !paused)
                        Main.Invoke(() => activity.OnKeyDown(Keycode.Back, new KeyEvent(Keycode.Back)));
                    break;
                case "dialog":
                    {
                        int which = words[0] == "positive" ? AlertDialog.Positive : words[0] == "negative" ? AlertDialog.Negative
                            : words[0] == "neutral" ? AlertDialog.Neutral : throw new ArgumentException("neutral, positive or negative");
                        Main.Invoke(() => lastDialog?.Press(which));
                        break;
                    }
                case "grant": Main.Invoke(() => Grant(true)); break;
                case "deny": Main.Invoke(() => Grant(false)); break;
                case "pause":
                    if (activity != null && !paused)
                    {
                        paused = true;
                        Main.Invoke(activity.PerformPause);
                    }
                    break;
                case "resume":
                    if (activity != null && paused)
                    {
                        paused = false;
                        Main.Invoke(activity.PerformResume);
                    }
                    break;
                case "gps":
                    {
                        // Accuracy is a fixed 5 m and the time is the computer's clock; speed and
                        // bearing are set only when the command gives them.
                        var fix = new Location
                        {
                            Latitude = Number(words[0]),
                            Longitude = Number(words[1]),
                            HasAccuracy = true,
                            Accuracy = 5,
                            Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        };
                        if (words.Length > 2)
                        {
                            fix.HasSpeed = true;
                            fix.Speed = (float)Number(words[2]);
                        }
                        if (words.Length > 3)
                        {
                            fix.HasBearing = true;
                            fix.Bearing = (float)Number(words[3]);
                        }
                        DeliverLocation(fix);
                        break;
                    }
                case "move": Accelerometer(Number(words[0]), true); break;
                case "rest": Accelerometer(Number(words[0]), false); break;
                case "online": Online = OnOff(words[0]); break;
                case "bluetooth": BluetoothOn = OnOff(words[0]); break;
                case "power":
                    {
                        int now = words[0] == "ac" ? 1 : words[0] == "usb" ? 2 : words[0] == "off" ? 0 : throw new ArgumentException("ac, usb or off");
                        int before = plugged;
                        plugged = now;
                        if (before != now)
                            Broadcast(BatteryState());
                        if (before == 0 && now != 0)
                            Broadcast(new Intent(Intent.ActionPowerConnected));
                        if (before != 0 && now == 0)
                            Broadcast(new Intent(Intent.ActionPowerDisconnected));
                        break;
                    }
                case "pair":
                    {
                        string name = rest.Substring(rest.IndexOf(words[0], StringComparison.Ordinal) + words[0].Length).Trim();
                        lock (bonded)
                        {
                            bonded.RemoveAll(b => string.Equals(b.Key, words[0], StringComparison.OrdinalIgnoreCase));
                            bonded.Add(new System.Collections.Generic.KeyValuePair<string, string>(words[0], name));
                        }
                        break;
                    }
                case "connect":
                    lock (bonded)
                    {
                        if (bonded.Any(b => string.Equals(b.Key, words[0], StringComparison.OrdinalIgnoreCase)))
                            connected.Add(words[0]);
                        else
                            Console.Error.WriteLine("connect: " + words[0] + " is not paired");
                    }
                    break;
                case "disconnect":
                    lock (bonded)
                        connected.Remove(words[0]);
                    break;
                case "address":
                    {
                        string[] p = rest.Split(';');
                        GeocoderAnswer = new Address
                        {
                            Thoroughfare = p[0].Trim(),
                            SubThoroughfare = p[1].Trim(),
                            CountryCode = p[2].Trim(),
                            PostalCode = p[3].Trim(),
                            Locality = p[4].Trim(),
                        };
                        break;
                    }
                case "alarm":
                    // Fires every set alarm at once, without waiting for its time; the alarms stay
                    // set afterwards.
                    lock (alarms)
                        foreach (var a in alarms.ToList())
                            Send(a.Key);
                    break;
                case "wait": ended.Wait(TimeSpan.FromSeconds(Number(words[0]))); break;
                case "quit": End(0); break;
                default: Console.Error.WriteLine("unknown command: " + command); break;
            }
        }

        static double Number(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        static bool OnOff(string s) => s == "on" ? true : s == "off" ? false : throw new ArgumentException("on or off");

        /// <summary>The shown, enabled view with that id name on the current screen (main thread).</summary>
        View ScreenView(string idName)
        {
            View found = null;
            if (activity != null && !paused)
                Inflater.Walk(activity.Content, true, v =>
                {
                    if (found == null && v.IdName == idName)
                        found = v;
                });
            if (found == null)
                Console.Error.WriteLine(idName + ": no such view on the screen");
            else if (!found.Enabled)
            {
                Console.Error.WriteLine(idName + ": disabled");
                found = null;
            }
            return found;
        }

        /// <summary>SCREEN &lt;layout&gt;, then each shown view with an id: type, id, "text", [checked], [disabled];
        /// list rows under their list with [x] for checked ones.</summary>
        void Show()
        {
            if (activity?.Content == null || paused)
                return;
            Print("SCREEN " + activity.LayoutName);
            Inflater.Walk(activity.Content, true, v =>
            {
                if (v.IdName == null)
                    return;
                string line = "  " + v.Tag + " " + v.IdName;
                if (v is TextView t)
                    line += " \"" + OneLine(t.Text) + "\"";
                if (v is CompoundButton c && c.Checked)
                    line += " [checked]";
                if (!v.Enabled)
                    line += " [disabled]";
                Print(line);
                if (v is ListView list && list.Adapter != null)
                    for (int i = 0; i < list.Adapter.Count; i++)
                        Print("    " + (list.IsItemChecked(i) ? "[x] " : "[ ] ") + OneLine(((TextView)list.Adapter.GetView(i, null, list)).Text));
            });
        }

        static string OneLine(string text) => text.Replace("\r\n", "\n").Replace("\n", "\\n");

        /// <summary>Accelerometer samples, about 25 a second for the given seconds, to the registered listeners.</summary>
        void Accelerometer(double seconds, bool moving)
        {
            var clock = Stopwatch.StartNew();
            // Readings alternate between two fixed vectors rather than coming from a sensor, paced
            // by the stopwatch: sample n is due at (n+1)*40 ms, so after a slow step the next one
            // follows without a wait.
            for (long n = 0; clock.Elapsed.TotalSeconds < seconds && !Ended; n++)
            {
                float s = n % 2 == 0 ? 1 : -1;
                float[] values = moving ? new[] { 0.6f * s, -0.5f * s, 9.81f + 0.4f * s } : new[] { 0.002f * s, 0.001f, 9.81f };
                lock (sensorListeners)
                    foreach (ISensorEventListener l in sensorListeners)
                        Main.Post(() =>
                        {
                            lock (sensorListeners)
                                if (!sensorListeners.Contains(l))
                                    return;
                            l.OnSensorChanged(new SensorEvent(Sensor.Accelerometer, values));
                        });
                long due = (n + 1) * 40 - clock.ElapsedMilliseconds;
                if (due > 0)
                    ended.Wait((int)due);
            }
        }
    }

    /// <summary>For tests only: nothing in the app or the device calls this. After
    /// <see cref="AnswerPaid"/> the billing stand-in (Plugin.InAppBilling) answers PurchaseAsync with a
    /// paid purchase, which GetPurchasesAsync lists from then on; before it, every purchase is unpaid (null).</summary>
    public static class TestStore
    {
        public static void AnswerPaid() => Plugin.InAppBilling.InAppBillingImplementation.AnswerPaid = true;
    }
}
