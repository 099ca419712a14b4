// Part of the stand-in device (not an Android API): the phone that runs a Xamarin.Android app on the
// stand-in. It starts the app's [Application] and launcher [Activity], runs services and broadcast
// receivers as Android does, serves the system services from the device state, and prints what the app
// shows. The commands it takes are in AndroidDevice.Commands.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views.InputMethods;

namespace StandIn.Device
{
    public sealed partial class AndroidDevice
    {
        internal static AndroidDevice Current;
        internal readonly MainThread Main;
        readonly Assembly app;
        readonly TextWriter output;
        readonly string permissionsFile;
        readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        Application application;
        Activity activity;
        bool paused;

        // Device state, set by the commands.
        internal volatile bool Online = true;
        internal volatile bool BluetoothOn = true;
        internal volatile bool KeyboardShown;
        internal volatile Address GeocoderAnswer;
        volatile int plugged;
        readonly List<KeyValuePair<string, string>> bonded = new List<KeyValuePair<string, string>>();
        readonly HashSet<string> connected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // What the app registered.
        readonly HashSet<string> granted = new HashSet<string>();
        readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();
        readonly Dictionary<Type, ServiceRecord> services = new Dictionary<Type, ServiceRecord>();
        readonly Dictionary<IServiceConnection, Type> bindings = new Dictionary<IServiceConnection, Type>();
        readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> registered = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        readonly List<KeyValuePair<PendingIntent, Timer>> alarms = new List<KeyValuePair<PendingIntent, Timer>>();
        readonly List<KeyValuePair<ILocationListener, MainThread>> locationListeners = new List<KeyValuePair<ILocationListener, MainThread>>();
        readonly List<ISensorEventListener> sensorListeners = new List<ISensorEventListener>();
        readonly Dictionary<int, string> notifications = new Dictionary<int, string>();
        AlertDialog lastDialog;
        PermissionRequest pendingRequest;

        sealed class ServiceRecord
        {
            internal Service Instance;
            internal bool Started;
            internal IBinder Binder;
            internal int LastStartId;
        }

        sealed class PermissionRequest
        {
            internal Activity Activity;
            internal string[] Permissions;
            internal int RequestCode;
        }

        /// <summary>A device for the app in <paramref name="app"/>; its data folder (the app's HOME) is
        /// <paramref name="dataDir"/>, and what the app shows is written to <paramref name="output"/>.</summary>
        public AndroidDevice(Assembly app, string dataDir, TextWriter output)
        {
            this.app = app;
            this.output = output;
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            // The app's personal folder is the data folder: Xamarin reads HOME, .NET on Unix reads the
            // XDG documents folder for SpecialFolder.Personal.
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", DataDir);
            permissionsFile = Path.Combine(DataDir, "runtime-permissions.txt");
            if (File.Exists(permissionsFile))
                granted.UnionWith(File.ReadAllLines(permissionsFile).Where(l => l.Length > 0));
            AppResources.Use(app);
            Main = new MainThread(Crash);
            Current = this;
        }

        /// <summary>The data folder (absolute).</summary>
        public string DataDir { get; }

        /// <summary>True once the app killed its process, the device quit, or the app crashed.</summary>
        public bool Ended => ended.IsSet;

        public WaitHandle EndedHandle => ended.WaitHandle;

        /// <summary>0, or 1 after an uncaught exception on the main thread.</summary>
        public int ExitCode { get; private set; }

        /// <summary>Starts the app: the application and the launcher activity (OnCreate, OnResume), or with
        /// <paramref name="boot"/> the application and the boot-completed broadcast only.</summary>
        public void Start(bool boot)
        {
            Main.Invoke(() =>
            {
                Type appType = app.GetTypes().First(t => typeof(Application).IsAssignableFrom(t) && t.IsDefined(typeof(ApplicationAttribute)));
                // The Application is built through its (IntPtr, JniHandleOwnership) constructor
                // with a zero handle, so no Java object stands behind it, unlike Android, where
                // the runtime passes the handle of the Java application object.
                application = (Application)appType.GetConstructor(new[] { typeof(IntPtr), typeof(JniHandleOwnership) })
                    .Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer });
                application.OnCreate();
                if (boot)
                {
                    Broadcast(new Intent(Intent.ActionBootCompleted));
                    return;
                }
                Type launcher = app.GetTypes().First(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                activity = (Activity)Activator.CreateInstance(launcher);
                activity.PerformCreate();
                activity.PerformResume();
            });
            Settle();
        }

        /// <summary>Writes one output line (nothing more once the device has ended).</summary>
        internal void Print(string line)
        {
            lock (output)
            {
                if (ended.IsSet)
                    return;
                output.WriteLine(line);
                output.Flush();
            }
        }

        /// <summary>Lets the main thread finish what the last command caused.</summary>
        void Settle() => Main.WaitIdle(60, 5000);

        void Crash(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null)
                e = t.InnerException;
            Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
            End(1);
        }

        internal void Kill()
        {
            // The process's location listeners die with it, so the GPS goes off as on Android.
            lock (locationListeners)
                if (locationListeners.Count > 0)
                {
                    locationListeners.Clear();
                    Print("GPS: off");
                }
            Print("EXIT");
            End(0);
        }

        void End(int code)
        {
            lock (output)
            {
                if (ended.IsSet)
                    return;
                ExitCode = code;
                Main.Stop();
                ended.Set();
            }
            lock (alarms)
                foreach (var a in alarms)
                    a.Value.Dispose();
        }

        //----- system services ---------------------------------------------------------------------

        internal Java.Lang.Object GetSystemService(string name)
        {
            lock (systemServices)
            {
                if (!systemServices.TryGetValue(name, out var service))
                {
                    switch (name)
                    {
                        case Context.AlarmService: service = new AlarmManager(); break;
                        case Context.ConnectivityService: service = new ConnectivityManager(); break;
                        case Context.InputMethodService: service = new InputMethodManager(); break;
                        case Context.LocationService: service = new LocationManager(); break;
                        case Context.PowerService: service = new PowerManager(); break;
                        case Context.SensorService: service = new SensorManager(); break;
                        // Any other name gives null here, although Android serves many more system
                        // services, such as the notification service.
                        default: return null;
                    }
                    systemServices[name] = service;
                }
                return service;
            }
        }

        //----- permissions, activities, dialogs, notifications -------------------------------------

        internal bool IsGranted(string permission)
        {
            lock (granted)
                return granted.Contains(permission);
        }

        internal void RequestPermissions(Activity requester, string[] permissions, int requestCode)
        {
            Print("PERMISSIONS: " + string.Join(", ", permissions));
            pendingRequest = new PermissionRequest { Activity = requester, Permissions = permissions, RequestCode = requestCode };
        }

        /// <summary>The user grants or denies the pending request; a grant is kept in the data folder.</summary>
        void Grant(bool allow)
        {
            PermissionRequest r = pendingRequest;
            if (r == null)
            {
                Console.Error.WriteLine("grant/deny: no permission request is pending");
                return;
            }
            pendingRequest = null;
            if (allow)
                lock (granted)
                {
                    granted.UnionWith(r.Permissions);
                    File.WriteAllLines(permissionsFile, granted.OrderBy(p => p));
                }
            // All permissions of the request get the one answer here, where Android asks about
            // each permission group in turn and the user can grant some and deny others.
            r.Activity.OnRequestPermissionsResult(r.RequestCode, r.Permissions, r.Permissions.Select(p => allow ? Permission.Granted : Permission.Denied).ToArray());
        }

        /// <summary>
        /// Nothing is started: the intent is only printed, unlike Android, which would open the
        /// activity.
        /// </summary>
        internal void StartActivity(Intent intent) => Print("ACTIVITY: " + intent.Describe());

        internal void ShowDialog(AlertDialog dialog)
        {
            dialog.Showing = true;
            lastDialog = dialog;
            Print("DIALOG: " + dialog.Message + string.Concat(dialog.Buttons.Values.Select(b => " [" + b.Key + "]")));
        }

        /// <summary>Shows the notification in the status bar; printed when what it shows changes.</summary>
        internal void ShowNotification(int id, Notification notification)
        {
            string line = "NOTIFICATION " + id + ": " + notification.Title + " | " + notification.Text;
            lock (notifications)
            {
                if (notifications.TryGetValue(id, out string shown) && shown == line)
                    return;
                notifications[id] = line;
            }
            Print(line);
        }

        //----- services ----------------------------------------------------------------------------

        static Type Explicit(Intent intent) => intent.Component ?? throw new ArgumentException("Service Intent must be explicit: " + intent.Action);

        ComponentName Name(Type t) => new ComponentName(AppResources.Instance.PackageName, t.FullName);

        /// <summary>The one instance of the service, created (OnCreate) on first use. Main thread only.</summary>
        ServiceRecord Ensure(Type type)
        {
            if (!services.TryGetValue(type, out ServiceRecord r))
            {
                r = new ServiceRecord { Instance = (Service)Activator.CreateInstance(type) };
                services[type] = r;
                r.Instance.OnCreate();
            }
            return r;
        }

        internal ComponentName StartService(Intent intent)
        {
            Type type = Explicit(intent);
            Main.Post(() =>
            {
                ServiceRecord r = Ensure(type);
                r.Started = true;
                r.Instance.OnStartCommand(intent, 0, ++r.LastStartId);
            });
            return Name(type);
        }

        internal bool StopService(Intent intent)
        {
            Type type = Explicit(intent);
            Main.Post(() =>
            {
                if (services.TryGetValue(type, out ServiceRecord r))
                {
                    r.Started = false;
                    DestroyIfUnused(type);
                }
            });
            // Always true here, even when no such service is running, where Android returns false
            // then.
            return true;
        }

        internal bool BindService(Intent intent, IServiceConnection conn, Bind flags)
        {
            // The flags are ignored, so the service is always created, where Android creates it
            // for a binding only with Bind.AutoCreate.
            Type type = Explicit(intent);
            lock (bindings)
                bindings[conn] = type;
            Main.Post(() =>
            {
                ServiceRecord r = Ensure(type);
                if (r.Binder == null)
                    r.Binder = r.Instance.OnBind(intent);
                IBinder binder = r.Binder;
                Main.Post(() =>
                {
                    lock (bindings)
                        if (!bindings.TryGetValue(conn, out Type bound) || bound != type)
                            return; // unbound meanwhile
                    conn.OnServiceConnected(Name(type), binder);
                });
            });
            return true;
        }

        internal void UnbindService(IServiceConnection conn)
        {
            Type type;
            lock (bindings)
            {
                if (!bindings.TryGetValue(conn, out type))
                    throw new ArgumentException("Service not registered: " + conn);
                bindings.Remove(conn);
            }
            // Unbinding never calls OnUnbind here, while Android calls it once all clients have
            // unbound, before OnDestroy.
            Main.Post(() => DestroyIfUnused(type));
        }

        /// <summary>A service that is neither started nor bound is destroyed (OnDestroy).</summary>
        void DestroyIfUnused(Type type)
        {
            lock (bindings)
                if (bindings.ContainsValue(type))
                    return;
            if (services.TryGetValue(type, out ServiceRecord r) && !r.Started)
            {
                services.Remove(type);
                r.Instance.OnDestroy();
            }
        }

        //----- broadcasts and alarms ---------------------------------------------------------------

        /// <summary>Delivers the broadcast, on the main thread, to its explicit target or to the receivers
        /// whose [IntentFilter] (or registered filter) has its action.</summary>
        internal void Broadcast(Intent intent)
        {
            var targets = new List<Func<BroadcastReceiver>>();
            if (intent.Component != null)
                targets.Add(() => (BroadcastReceiver)Activator.CreateInstance(intent.Component));
            else
            {
                var declared = app.GetTypes()
                    .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled == true)
                    .SelectMany(t => t.GetCustomAttributes<IntentFilterAttribute>().Where(f => f.Actions.Contains(intent.Action)).Select(f => (t, f.Priority)))
                    .OrderByDescending(r => r.Priority);
                foreach (var (type, _) in declared)
                    targets.Add(() => (BroadcastReceiver)Activator.CreateInstance(type));
                lock (registered)
                    foreach (var r in registered.Where(r => r.Value.Actions.Contains(intent.Action)))
                        targets.Add(() => r.Key);
            }
            foreach (var target in targets)
                Main.Post(() => target().OnReceive(application, intent));
        }

        internal Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null)
                lock (registered)
                    registered.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            return filter.Actions.Contains(Intent.ActionBatteryChanged) ? BatteryState() : null;
        }

        Intent BatteryState() => new Intent(Intent.ActionBatteryChanged).Put(BatteryManager.ExtraPlugged, plugged);

        internal void SetAlarm(long delayMs, long intervalMs, PendingIntent operation)
        {
            lock (alarms)
            {
                CancelAlarm(operation);
                if (!Ended)
                    alarms.Add(new KeyValuePair<PendingIntent, Timer>(operation,
                        new Timer(_ => Send(operation), null, Math.Max(0, delayMs), Math.Max(1, intervalMs))));
            }
        }

        internal void CancelAlarm(PendingIntent operation)
        {
            lock (alarms)
            {
                foreach (var a in alarms.Where(a => a.Key.SameAs(operation)))
                    a.Value.Dispose();
                alarms.RemoveAll(a => a.Key.SameAs(operation));
            }
        }

        void Send(PendingIntent operation)
        {
            if (Ended)
                return;
            if (operation.Broadcast)
                Broadcast(operation.Intent);
            else
                StartActivity(operation.Intent);
        }

        //----- location, sensors, bluetooth --------------------------------------------------------

        internal void RequestLocationUpdates(ILocationListener listener, Looper looper)
        {
            lock (locationListeners)
            {
                bool wasOn = locationListeners.Count > 0;
                locationListeners.RemoveAll(l => l.Key == listener);
                locationListeners.Add(new KeyValuePair<ILocationListener, MainThread>(listener, looper.Thread));
                if (!wasOn)
                    Print("GPS: on");
            }
        }

        internal void RemoveLocationUpdates(ILocationListener listener)
        {
            lock (locationListeners)
                if (locationListeners.RemoveAll(l => l.Key == listener) > 0 && locationListeners.Count == 0)
                    Print("GPS: off");
        }

        void DeliverLocation(Location location)
        {
            lock (locationListeners)
                foreach (var l in locationListeners)
                    l.Value.Post(() =>
                    {
                        lock (locationListeners)
                            if (!locationListeners.Any(x => x.Key == l.Key))
                                return;
                        l.Key.OnLocationChanged(location);
                    });
        }

        internal bool RegisterSensorListener(ISensorEventListener listener)
        {
            lock (sensorListeners)
                if (!sensorListeners.Contains(listener))
                    sensorListeners.Add(listener);
            return true;
        }

        internal void UnregisterSensorListener(ISensorEventListener listener)
        {
            lock (sensorListeners)
                sensorListeners.Remove(listener);
        }

        /// <summary>Bonded devices (or the connected ones among them); none while Bluetooth is off.</summary>
        internal List<BluetoothDevice> BluetoothDevices(bool connectedOnly)
        {
            lock (bonded)
                return BluetoothOn
                    ? bonded.Where(b => !connectedOnly || connected.Contains(b.Key)).Select(b => new BluetoothDevice(b.Key, b.Value)).ToList()
                    : new List<BluetoothDevice>();
        }
    }
}
