/*
 * Runs a program of the repository as a child dotnet process and turns what it prints into a queue
 * of lines that a test reads in order. Output and error lines go into one shared list under a
 * lock, and each new line wakes any waiter. WaitFor reads forward from a cursor, so each line is
 * matched at most once, and lines passed over on the way are gone for later waits. Server and
 * Device add the start-up for the two programs: the server gets a free loopback port and is ready
 * once it prints a listening line, and the device gets a data folder, a language and the server's
 * address through its environment.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace GpsFenriRia.Tests
{
    /// <summary>
    /// A program of the repository run as a process (the device or the server replacement), with
    /// its printed lines collected so a test can wait for them.
    /// </summary>
    public class AppRun : IDisposable
    {
        /// <summary>
        /// Walks up from the test's output folder until a folder holds GpsFenriRia.sln; the program
        /// paths and every child's working directory hang off it.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The output folder is bin/&lt;configuration&gt;/net10.0, so its parent's name picks the
        /// program DLLs built with the same configuration.
        /// </summary>
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        readonly Process process;
        readonly List<string> lines = new List<string>();
        /// <summary>
        /// Index of the first line no WaitFor has looked at yet; it only moves forward and is used
        /// only under the lines lock.
        /// </summary>
        int cursor;

        protected AppRun(string project, string args, Dictionary<string, string> env = null)
        {
            // The program is expected at
            // stubs/<project>/bin/<configuration>/net10.0/<project>.dll; standard input is
            // redirected so Send can drive it.
            var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll")}\" {args}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = Root,
            };
            foreach (var kv in env ?? new Dictionary<string, string>())
                info.Environment[kv.Key] = kv.Value;
            process = Process.Start(info);
            // Both handlers run on reader threads, and PulseAll wakes a WaitFor blocked on the
            // list; a null Data ends the stream and is not stored.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add("STDERR " + e.Data); Monitor.PulseAll(lines); } };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>Everything printed so far.</summary>
        public string Output { get { lock (lines) return string.Join("\n", lines); } }

        /// <summary>Waits for the next printed line matching the pattern and returns it.</summary>
        public string WaitFor(string pattern, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            lock (lines)
            {
                while (true)
                {
                    // Lines that don't match are passed over for good; the matching line is
                    // returned and the cursor left one past it.
                    for (; cursor < lines.Count; cursor++)
                        if (Regex.IsMatch(lines[cursor], pattern))
                            return lines[cursor++];
                    var left = until - DateTime.UtcNow;
                    // Once the process has exited, one more wait of 200 ms catches lines still
                    // being delivered; if no line arrives in it, nothing more can match, so the
                    // wait fails now instead of at the deadline.
                    if (left <= TimeSpan.Zero || (process.HasExited && !Monitor.Wait(lines, 200)))
                        throw new TimeoutException($"no line matching '{pattern}' in:\n{string.Join("\n", lines)}");
                    Monitor.Wait(lines, left);
                }
            }
        }

        /// <summary>Lines printed from now on until the given line is printed, which ends the block.</summary>
        public List<string> LinesUntil(string pattern, int seconds = 30)
        {
            int start;
            lock (lines) start = cursor;
            WaitFor(pattern, seconds);
            // Example: cursor 4 and a match at index 7 leave the cursor at 8, so the range is
            // indexes 4 to 6, three lines, without the ending line.
            lock (lines) return lines.GetRange(start, cursor - start - 1);
        }

        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            // Flush makes the line reach the child at once rather than waiting in the writer's
            // buffer.
            process.StandardInput.Flush();
        }

        public bool WaitForExit(int seconds = 30) => process.WaitForExit(seconds * 1000);

        public virtual void Dispose()
        {
            // Kill(true) ends the whole process tree; an exception, such as the process exiting
            // between the check and the kill, is ignored so the handle is still freed.
            try { if (!process.HasExited) process.Kill(true); } catch { }
            process.Dispose();
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped right away so the
            // child can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "GpsFenriRia.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>The GCC server replacement on a free loopback port.</summary>
    public class Server : AppRun
    {
        public readonly string Url;

        Server(string url, string args) : base("GccServer", $"--urls {url} {args}") { Url = url; }

        public static Server Start(string args = "")
        {
            var server = new Server($"http://127.0.0.1:{FreePort()}", args);
            // Start returns only after a line containing "listening", waiting up to 60 seconds.
            server.WaitFor("Now listening|listening", 60);
            return server;
        }
    }

    /// <summary>The device running the app, started as the README's start command does.</summary>
    public class Device : AppRun
    {
        public readonly string Data;

        Device(string data, string args, Dictionary<string, string> env) : base("Device", args, env) { Data = data; }

        public static Device Start(Server server, string data = null, string args = "", string lang = "en_US.UTF-8")
        {
            // Without a folder the device gets a new empty one, a first start; passing an earlier
            // Data folder restarts on what that run stored.
            data ??= Directory.CreateTempSubdirectory("device-").FullName;
            // Without a server, GCC_SERVER points at a loopback address the tests use where
            // nothing answers.
            var env = new Dictionary<string, string> { ["LANG"] = lang, ["GCC_SERVER"] = server?.Url ?? "http://127.0.0.1:9" };
            return new Device(data, $"--data \"{data}\" {args}", env);
        }

        /// <summary>Sends a command and waits for its echo.</summary>
        public void Do(string command, int seconds = 30)
        {
            Send(command);
            // The device echoes each command as "> command"; the escape keeps dots and other
            // characters in the command literal.
            WaitFor("^> " + Regex.Escape(command) + "$", seconds);
        }

        /// <summary>Registers a new customer (password "secret") through the form and waits until its profile is loaded.</summary>
        public void RegisterNewCustomer(string email = "max@example.com", string plate = "B-XY 123", string company = null)
        {
            Do("grant");
            Do("tap btNewCustomer");
            foreach (string field in new[] { "etUserName Max", "etUserSurname Muster", "etEmail " + email,
                "etUserPassword1 secret", "etUserPassword2 secret", "etCarLicensePlate " + plate })
                Do("type " + field);
            if (company != null)
                Do("type etCompanyBindingID " + company);
            Do("tap btCreateUser");
            WaitFor("^GPS: on$");
            Do("wait 1");
        }

        /// <summary>The lines that 'show' prints.</summary>
        public string Show()
        {
            Do("show");
            // The echo of this second command marks where show's output ends, since commands are
            // handled in order; LinesUntil waits for that echo and leaves it out.
            Send("wait 0");
            return string.Join("\n", LinesUntil("^> wait 0$"));
        }
    }
}
