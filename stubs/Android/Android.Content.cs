// Stand-in for Xamarin.Android's Android.Content, Android.Content.PM and Android.Content.Res namespaces (Mono.Android).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using StandIn.Device;

namespace Android.Content
{
    /// <summary>The app's view of the device: system services, services, receivers, resources.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string PowerService = "power";
        public const string SensorService = "sensor";

        protected Context() { }

        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Resources Resources => Resources.Instance;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual string PackageName => AppResources.Instance.PackageName;

        public virtual Java.Lang.Object GetSystemService(string name) => AndroidDevice.Current.GetSystemService(name);

        public virtual ComponentName StartService(Intent service) => AndroidDevice.Current.StartService(service);

        public virtual bool StopService(Intent name) => AndroidDevice.Current.StopService(name);

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => AndroidDevice.Current.BindService(service, conn, flags);

        public virtual void UnbindService(IServiceConnection conn) => AndroidDevice.Current.UnbindService(conn);

        /// <summary>With a null receiver this answers the sticky broadcast that matches the filter (the battery state).</summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => AndroidDevice.Current.RegisterReceiver(receiver, filter);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionPowerConnected = "android.intent.action.ACTION_POWER_CONNECTED";
        public const string ActionPowerDisconnected = "android.intent.action.ACTION_POWER_DISCONNECTED";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        internal Type Component;
        internal Android.Net.Uri Data;
        internal readonly List<string> Categories = new List<string>();
        internal readonly List<KeyValuePair<string, object>> Extras = new List<KeyValuePair<string, object>>();
        ActivityFlags flags;

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// Only the target class is kept as Component; the context is ignored, while Android also
        /// takes the package from it.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public virtual string Action { get; }

        public virtual Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public virtual Intent SetFlags(ActivityFlags flags)
        {
            this.flags = flags;
            return this;
        }

        public virtual Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public virtual Intent PutExtra(string name, string value) => Put(name, value);

        public virtual int GetIntExtra(string name, int defaultValue)
        {
            foreach (var e in Extras)
                if (e.Key == name && e.Value is int i)
                    return i;
            return defaultValue;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent("android.intent.action.CHOOSER").Put("android.intent.extra.INTENT", target).Put("android.intent.extra.TITLE", title);
        }

        internal Intent Put(string name, object value)
        {
            Extras.RemoveAll(e => e.Key == name);
            Extras.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }

        /// <summary>"action data extras", as the device prints a started activity.</summary>
        internal string Describe()
        {
            var parts = new List<string> { Action ?? Component?.FullName ?? "" };
            if (Data != null)
                parts.Add(Data.ToString());
            foreach (var e in Extras)
                parts.Add(e.Key + "=" + (e.Value is Intent i ? "(" + i.Describe() + ")" : Convert.ToString(e.Value)));
            return string.Join(" ", parts);
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter(string action)
        {
            Actions.Add(action);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>Declares a receiver in the manifest; its [IntentFilter]s say which broadcasts it gets.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        internal ComponentName(string package, string className)
        {
            Package = package;
            ClassName = className;
        }

        internal string Package { get; }
        internal string ClassName { get; }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1,
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 67108864,
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which)
        {
            Which = which;
        }

        internal int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1,
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string versionName)
        {
            VersionName = versionName;
        }

        public string VersionName { get; }
    }

    /// <summary>The installed app's package (from its AndroidManifest.xml) and its permissions.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        PackageManager() { }

        public virtual Permission CheckPermission(string permName, string pkgName)
        {
            // Any package other than the app's own, or no current device, gives Denied in this
            // stub; Android answers for every installed package.
            return pkgName == AppResources.Instance.PackageName && AndroidDevice.Current != null && AndroidDevice.Current.IsGranted(permName)
                ? Permission.Granted : Permission.Denied;
        }

        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // This stub throws ArgumentException for any other package, while Android throws
            // PackageManager.NameNotFoundException.
            if (packageName != AppResources.Instance.PackageName)
                throw new ArgumentException("package not installed: " + packageName);
            return new PackageInfo(AppResources.Instance.VersionName);
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources: strings from Resources/values/Strings.xml, names through the designer class.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        Resources() { }

        public virtual Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public virtual string GetString(int id) => AppResources.Instance.GetString(id);

        public class NotFoundException : Exception
        {
            internal NotFoundException(string message) : base(message) { }
        }
    }
}
