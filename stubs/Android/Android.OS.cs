// Stand-in for Xamarin.Android's Android.OS namespace (Mono.Android).
using System;
using StandIn.Device;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    /// <summary>A local binder: what a service's OnBind hands to the client in the same process.</summary>
    public class Binder : Java.Lang.Object, IBinder
    {
        public Binder() { }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device runs Android 9 (API 28).</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    /// <summary>The main looper: the main thread's queue.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        internal readonly MainThread Thread;

        Looper(MainThread thread)
        {
            Thread = thread;
        }

        public static Looper MainLooper => new Looper(AndroidDevice.Current.Main);
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>Killing the own process ends the device program (it prints EXIT).</summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                AndroidDevice.Current?.Kill();
        }
    }

    public static class BatteryManager
    {
        public const string ExtraPlugged = "plugged";
    }

    public enum BatteryPlugged
    {
        Ac = 1,
        Usb = 2,
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        internal PowerManager() { }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        /// <summary>A reference-counted lock that keeps the CPU awake while held.</summary>
        public sealed class WakeLock : Java.Lang.Object
        {
            int count;

            internal WakeLock() { }

            public void Acquire()
            {
                lock (this)
                    count++;
            }

            public void Release()
            {
                lock (this)
                {
                    if (count == 0)
                        throw new InvalidOperationException("WakeLock under-locked");
                    count--;
                }
            }
        }
    }
}
