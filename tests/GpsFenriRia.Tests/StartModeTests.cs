using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Bluetooth;
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using GM_PersonalDevice;
using GM_PersonalDevice.App;
using StandIn.Device;
using Xunit;
using Mode = GpsFenriRia.GpsCollectorService.eLogStartMode;
using Log = GpsFenriRia.GpsCollectorService.eLogMode;

namespace GpsFenriRia.Tests
{
    // Start modes run by the 30 s alarm, and stopping GPS again.
    public class StartModeJobTest
    {
        [Fact]
        public void EachStartModeStartsAndStopsGps()
        {
            using var server = Server.Start();
            using var device = Device.Start(server);
            device.WaitFor("^PERMISSIONS: ");
            device.RegisterNewCustomer();
            device.Do("pair AA:BB:CC:DD:EE:01 Headset");

            // Power plug: plugged in, the alarm starts GPS; pulled, the 10 s check stops it.
            Choose(device, "rbUsePowerPlugEvent");
            device.Do("tap btLogMode");
            device.Do("tap btLogMode");
            device.WaitFor("^GPS: off$");
            device.Do("power ac");
            device.Do("alarm");
            device.WaitFor("^GPS: on$");
            device.Do("power off");
            device.WaitFor("^GPS: off$", 15);

            // Every X minutes: an alarm starts GPS, the next one within 3 minutes stops it.
            Choose(device, "rbEachXminutes");
            device.Do("alarm");
            device.WaitFor("^GPS: on$");
            device.Do("alarm");
            device.WaitFor("^GPS: off$");

            // Bluetooth: the chosen headset connected starts GPS and its MAC goes into the rows.
            Choose(device, "rbUseBluetoothPairing", "item lvBluetoothList 0");
            device.Do("connect AA:BB:CC:DD:EE:01");
            device.Do("alarm");
            device.WaitFor("^GPS: on$");
            device.Do("gps 52.5 13.4 10 90");
            device.Do("gps 52.51 13.4 10 90");
            server.WaitFor(@"gccloggerpositions .*52\.510000,13\.400000 FAHRTENBUCH .*bt=AA:BB:CC:DD:EE:01", 20);
            device.Do("disconnect AA:BB:CC:DD:EE:01");
            device.Do("alarm");
            device.WaitFor("^GPS: off$");
            // Free log is kept while no chosen headset is connected.
            device.Do("tap btLogMode");
            device.WaitFor("^GPS: on$");
            Assert.DoesNotContain("GPS: off", Block(device, "alarm"));
            device.Do("tap btLogMode");
            device.WaitFor("^GPS: off$");

            // Motion sensor: an alarm at rest keeps GPS off, an alarm while moving starts it
            // (a periodic alarm may restart the check once, so the movement lasts long enough).
            Choose(device, "rbUseAccelerometer");
            device.Do("wait 5");
            Assert.DoesNotContain("GPS: on", Block(device, "alarm", "rest 2"));
            device.Do("alarm");
            device.Do("move 34");
            device.WaitFor("^GPS: on$", 40);
        }

        static void Choose(Device device, params string[] commands)
        {
            device.Do("tap btSettings");
            foreach (var c in commands)
                device.Do(c.StartsWith("item") ? c : "tap " + c);
            device.Do("back");
        }

        static string Block(Device device, params string[] commands)
        {
            foreach (var c in commands)
                device.Send(c);
            device.Send("wait 1");
            return string.Join("\n", device.LinesUntil("^> wait 1$"));
        }
    }

    // The rules the start modes rest on, on a GpsCollectorService built in this process over a stand-in
    // device (no activity or screen): MotionDetector, CheckGpsAcquisition, RaiseMotionCheckAlarm.
    [Collection("AppStatics")]
    public class StartModeRuleTests : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly string dir = Directory.CreateTempSubdirectory("startmode-").FullName;
        readonly AndroidDevice phone;
        readonly GpsCollectorService svc = new GpsCollectorService();
        readonly PowerManager.WakeLock wl;
        float x;

        public StartModeRuleTests()
        {
            string home = Environment.GetEnvironmentVariable("HOME"), docs = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
            phone = new AndroidDevice(typeof(GpsCollectorService).Assembly, dir, new StringWriter());
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", docs);
            _M.Main = new MyApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            _M.Main.Activity = (MainActivity)RuntimeHelpers.GetUninitializedObject(typeof(MainActivity));
            svc._sensorManager = (SensorManager)svc.GetSystemService(Context.SensorService);
            svc.MotionDetector = new MotionDetector(svc);
            Set(svc, "_locationManager", svc.GetSystemService(Context.LocationService));
            BluetoothAdapter.DefaultAdapter.GetProfileProxy(svc, svc, ProfileType.Headset);
            phone.Execute("wait 0");
            svc.UserProfile = new UserProfile();
            GpsAlarmService.wl = wl = ((PowerManager)svc.GetSystemService(Context.PowerService)).NewWakeLock(WakeLockFlags.Partial, "");
        }

        public void Dispose()
        {
            phone.Execute("quit");
            _M.Main = null;
            GpsAlarmService.wl = null;
            GpsAlarmService.pm = null;
            Directory.Delete(dir, true);
        }

        static object Get(object o, string field) => o.GetType().GetField(field, Any).GetValue(o);
        static void Set(object o, string field, object value) => o.GetType().GetField(field, Any).SetValue(o, value);
        bool GpsOn => (bool)Get(svc, "GpsIsOn");
        int Held => (int)Get(wl, "count");
        void Check() => typeof(GpsCollectorService).GetMethod("CheckGpsAcquisition", Any).Invoke(svc, null);
        static PositionEvent At(double lat) => new PositionEvent { Lat = lat, Lon = 13.4 };

        /// <summary>The alarm as GpsAlarmService.OnReceive gives it: the wake lock acquired, then RaiseMotionCheckAlarm.</summary>
        void Alarm()
        {
            wl.Acquire();
            svc.RaiseMotionCheckAlarm();
        }

        void Sample(float value) => svc.OnSensorChanged((SensorEvent)Activator.CreateInstance(typeof(SensorEvent), Any, null,
            new object[] { svc._sensorManager.GetDefaultSensor(SensorType.Accelerometer), new[] { value, 0f, 9.81f } }, null));

        /// <summary>One second of samples whose x changes by step each sample (jolt: one sample that far
        /// off and back); the last sample closes the second.</summary>
        void Second(float step, float jolt = 0, int samples = 25)
        {
            Set(svc.MotionDetector, "lastMeasuredSecond", DateTime.Now);
            for (int i = 1; i <= samples; i++)
            {
                if (i == samples)
                    Set(svc.MotionDetector, "lastMeasuredSecond", DateTime.Now.AddSeconds(-2));
                x += (i % 2 == 0 ? step : -step) + (i == 2 ? jolt : i == 3 ? -jolt : 0);
                Sample(x);
            }
        }

        /// <summary>A motion check started by the alarm, its first sample the baseline.</summary>
        void StartCheck()
        {
            Alarm();
            Assert.Equal(1, Held);
            Sample(x);
        }

        [Fact]
        public void MotionDetectorJudgesEachSecondOnItsOwnAverage()
        {
            // 0.045 per sample is movement, 0.035 is not: the check ends false and lets the lock go.
            StartCheck();
            Second(0.045f);
            Assert.Equal(1, Held);
            Second(0.035f);
            Assert.Equal(0, Held);
            Assert.False(GpsOn);

            // One jolt is capped, so a still second with it is still.
            StartCheck();
            Second(0f, jolt: 2f);
            Assert.Equal(0, Held);

            // A check started long after the last one ended: its first still sample ends no second.
            Set(svc.MotionDetector, "lastMeasuredSecond", DateTime.Now.AddSeconds(-30));
            StartCheck();
            Sample(x);
            Assert.Equal(1, Held);
            Second(0f);
            Assert.Equal(0, Held);

            // A still second after ten moving ones is still (the sums start again each second).
            StartCheck();
            for (int i = 0; i < 10; i++)
                Second(0.6f);
            Assert.Equal(1, Held);
            Second(0.004f);
            Assert.Equal(0, Held);
            Assert.False(GpsOn);
            Assert.False(svc.MotionDetector.CheckIsStarted);

            // Moving seconds: still checking after 15, GPS on at the 16th; a restart counts afresh.
            StartCheck();
            for (int i = 0; i < 8; i++)
                Second(0.6f);
            svc.MotionDetector.StartDetectMotion();
            Sample(x);
            for (int i = 0; i < 15; i++)
                Second(0.6f);
            Assert.False(GpsOn);
            Assert.Equal(1, Held);
            Second(0.6f);
            Assert.True(GpsOn);
            Assert.Equal(0, Held);
            Assert.True(svc.MotionDetector.MaxVolume >= 0.041f);
        }

        [Fact]
        public void CheckStopsGpsOnlyWhenItsStartConditionIsGone()
        {
            // Motion: stopped after 3 minutes without a stored row, not before; free log never.
            svc.StartGpsAcquisition();
            Set(svc, "lastStoredLocationTime", DateTime.Now.AddSeconds(-175));
            Check();
            Assert.True(GpsOn);
            svc.LogMode = Log.FreeLog;
            Set(svc, "lastStoredLocationTime", DateTime.Now.AddMinutes(-10));
            Check();
            Assert.True(GpsOn);
            svc.LogMode = Log.LogBook;
            Check();
            Assert.False(GpsOn);

            // False motion start: 50-120 s after the start, nothing stored for 50 s and the fix
            // within 10 m of the last row; checked once per start.
            void Started(double secondsAgo, double fixLat)
            {
                svc.IndependentLocation = null;
                svc.StartGpsAcquisition();
                Set(svc, "FixedTimeOfGpsStart", DateTime.Now.AddSeconds(-secondsAgo));
                Set(svc, "lastStoredLocationTime", DateTime.Now.AddSeconds(-55));
                Set(svc, "LastStoredPositionEvent", At(52.5));
                svc.IndependentLocation = At(fixLat);
                Check();
            }
            Started(60, 52.50005);
            Assert.False(GpsOn);
            Assert.Equal(1, (int)Get(svc, "offByFix"));
            Started(60, 52.5002);
            Assert.True(GpsOn);
            svc.IndependentLocation = At(52.5);
            Check();
            Assert.True(GpsOn);
            svc.StopGpsAcquisition();
            Started(125, 52.5);
            Assert.True(GpsOn);
            svc.IndependentLocation = null;

            // Bluetooth: stopped once the headset is gone.
            svc.LogStartMode = Mode.BluetoothDevices;
            svc.BluetoothIsON = true;
            Check();
            Assert.True(GpsOn);
            svc.BluetoothIsON = false;
            Check();
            Assert.False(GpsOn);

            // Power plug: stopped once the plug is pulled.
            svc.LogStartMode = Mode.PowerCharger;
            phone.Execute("power usb");
            svc.StartGpsAcquisition();
            Check();
            Assert.True(GpsOn);
            phone.Execute("power off");
            Check();
            Assert.False(GpsOn);
        }

        [Fact]
        public void ServiceCreatedAgainInTheSameProcessInitialisesAgain()
        {
            string home = Environment.GetEnvironmentVariable("HOME"), docs = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
            Environment.SetEnvironmentVariable("HOME", dir);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", dir);
            GpsCollectorService.InitIsAllowed = true;
            try
            {
                var first = new GpsCollectorService();
                first.Init();
                first.OnDestroy();
                var second = new GpsCollectorService();
                second.Init();
                Assert.NotNull(second.DBengine);
                second.OnDestroy();
            }
            finally
            {
                GpsCollectorService.InitIsAllowed = false;
                Environment.SetEnvironmentVariable("HOME", home);
                Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", docs);
            }
        }

        [Fact]
        public void AlarmBranchesReleaseTheWakeLockOnce()
        {
            // Every X minutes: the first alarm starts GPS, the next within 3 minutes stops it.
            svc.LogStartMode = Mode.EachXminutes;
            Alarm();
            Assert.True(GpsOn);
            Alarm();
            Assert.False(GpsOn);
            Assert.Equal(0, Held);

            // Power plug: nothing while unplugged; plugged, logbook and GPS on.
            svc.LogStartMode = Mode.PowerCharger;
            svc.LogMode = Log.FreeLog;
            Alarm();
            Assert.False(GpsOn);
            phone.Execute("power ac");
            Alarm();
            Assert.True(GpsOn);
            Assert.Equal(Log.LogBook, svc.LogMode);
            Assert.Equal(0, Held);

            // Bluetooth: an unchosen headset keeps free log on; in logbook GPS is stopped; the
            // chosen one (MAC in either case) starts logbook GPS and names its MAC.
            svc.LogStartMode = Mode.BluetoothDevices;
            svc.EnabledBluetoothDevices.Add(new BluetoothDevice { MAC = "AA:BB:CC:DD:EE:01" });
            phone.Execute("pair aa:bb:cc:dd:ee:01 Car");
            phone.Execute("pair 11:22:33:44:55:66 Phone");
            phone.Execute("connect 11:22:33:44:55:66");
            svc.IndependentLocation = At(52.5);
            svc.LogMode = Log.FreeLog;
            Alarm();
            Assert.True(GpsOn);
            Assert.False(svc.BluetoothIsON);
            svc.LogMode = Log.LogBook;
            Alarm();
            Assert.False(GpsOn);
            svc.IndependentLocation = null;
            phone.Execute("connect aa:bb:cc:dd:ee:01");
            svc.LogMode = Log.FreeLog;
            Alarm();
            Assert.True(GpsOn);
            Assert.True(svc.BluetoothIsON);
            Assert.Equal("AA:BB:CC:DD:EE:01", svc.EnabledBluetoothMAC);
            Assert.Equal(Log.LogBook, svc.LogMode);
            Assert.Equal(0, Held);
            // Before the headset proxy has connected the alarm fails, and still lets the lock go.
            Set(svc, "_bluetoothHeadSetProxy", null);
            Alarm();
            Assert.Equal(0, Held);

            // An alarm in a process that has no service takes no lock.
            GpsAlarmService.pm = (PowerManager)svc.GetSystemService(Context.PowerService);
            GpsAlarmService.Service = null;
            new GpsAlarmService().OnReceive(svc, null);
            Assert.Equal(0, Held);

            // Motion sensor: no check while GPS is on, in free log, or within 5 s of a stop; else the
            // check keeps the lock until it ends.
            svc.LogStartMode = Mode.MotionSensor;
            Alarm();
            svc.StopGpsAcquisition();
            Alarm();
            Set(svc, "FixedTimeOfGpsStop", DateTime.Now.AddSeconds(-6));
            svc.LogMode = Log.FreeLog;
            Alarm();
            Assert.Equal(0, Held);
            svc.LogMode = Log.LogBook;
            Alarm();
            Assert.Equal(1, Held);
        }
    }
}
