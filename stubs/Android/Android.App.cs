// Stand-in for Xamarin.Android's Android.App namespace (Mono.Android): application, activity, service,
// alarms, pending intents, notifications, dialogs and the manifest attributes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using StandIn.Device;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public int Priority { get; set; }
    }

    public enum Result
    {
    }

    public enum StartCommandResult
    {
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public class Application : Context
    {
        static Context context;

        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            context = this;
        }

        /// <summary>The application context.</summary>
        public static Context Context => context;

        public virtual void OnCreate() { }
    }

    /// <summary>A screen: its content view, focus, key and permission callbacks, run on the main thread.</summary>
    public class Activity : Context
    {
        internal View Content;
        internal string LayoutName;
        internal View Focus;
        internal readonly Binder WindowToken = new Binder();
        Window window;

        public Activity() { }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        internal void PerformCreate() => OnCreate(null);

        internal void PerformResume() => OnResume();

        internal void PerformPause() => OnPause();

        /// <summary>
        /// Only reports whether no content view is set yet; a late call returns false in this stub,
        /// whereas Android throws when a feature is requested after content was added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => Content == null;

        public virtual Window Window => window ?? (window = new Window());

        public virtual View CurrentFocus => Focus;

        public void RequestPermissions(string[] permissions, int requestCode) => AndroidDevice.Current.RequestPermissions(this, permissions, requestCode);

        public virtual void StartActivity(Intent intent) => AndroidDevice.Current.StartActivity(intent);

        /// <summary>Inflates Resources/layout/&lt;name&gt;.axml, the name being the designer's Layout constant.</summary>
        public virtual void SetContentView(int layoutResID)
        {
            string name = AppResources.Instance.Name("Layout", layoutResID);
            if (name == null)
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + layoutResID.ToString("x"));
            Content = Inflater.Inflate(AppResources.Instance.LoadLayout(name), this);
            LayoutName = name;
            Focus = null;
        }

        public T FindViewById<T>(int id) where T : View => (T)Inflater.Find(Content, id);

        public void RunOnUiThread(Action action)
        {
            MainThread main = AndroidDevice.Current.Main;
            if (main.IsCurrent)
                action();
            else
                main.Post(action);
        }
    }

    public abstract class Service : Context
    {
        protected Service() { }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy() { }

        /// <summary>Shows the notification as the service's ongoing one.</summary>
        public void StartForeground(int id, Notification notification) => AndroidDevice.Current.ShowNotification(id, notification);
    }

    public enum AlarmType
    {
        ElapsedRealtimeWakeup = 2,
    }

    public sealed class AlarmManager : Java.Lang.Object
    {
        internal AlarmManager() { }

        /// <summary>Fires the pending intent at triggerAtMillis (time since boot) and then every intervalMillis.</summary>
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
            => AndroidDevice.Current.SetAlarm(triggerAtMillis - Environment.TickCount64, intervalMillis, operation);

        public void Cancel(PendingIntent operation) => AndroidDevice.Current.CancelAlarm(operation);
    }

    [Flags]
    public enum PendingIntentFlags
    {
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        internal readonly bool Broadcast;
        internal readonly int RequestCode;
        internal readonly Intent Intent;

        PendingIntent(bool broadcast, int requestCode, Intent intent)
        {
            Broadcast = broadcast;
            RequestCode = requestCode;
            Intent = intent;
        }

        /// <summary>
        /// Context and flags are ignored, and every call builds a new object. Android returns an
        /// existing matching pending intent; here SameAs does the matching, and it compares fewer
        /// fields than Android's intent equality, which also checks data and categories.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(true, requestCode, intent);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(false, requestCode, intent);

        /// <summary>Two pending intents are the same when kind, request code, action and target class match.</summary>
        internal bool SameAs(PendingIntent other)
            => Broadcast == other.Broadcast && RequestCode == other.RequestCode && Intent.Action == other.Intent.Action && Intent.Component == other.Intent.Component;
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title = "";
        internal string Text = "";

        Notification() { }

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();

            public Builder(Context context) { }

            public Builder(Context context, string channelId) { }

            /// <summary>
            /// This stub drops the ongoing flag, content intent, small icon and time; only title
            /// and text reach the built notification. Android uses all four, and it will not post a
            /// notification that lacks a small icon.
            /// </summary>
            public virtual Builder SetOngoing(bool ongoing) => this;

            public virtual Builder SetContentIntent(PendingIntent intent) => this;

            public virtual Builder SetSmallIcon(int icon) => this;

            public virtual Builder SetWhen(long when) => this;

            public virtual Builder SetContentTitle(string title)
            {
                n.Title = title ?? "";
                return this;
            }

            public virtual Builder SetContentText(string text)
            {
                n.Text = text ?? "";
                return this;
            }

            public virtual Notification Build() => new Notification { Title = n.Title, Text = n.Text };
        }
    }

    public enum NotificationImportance
    {
        Low = 2,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
    }

    public class NotificationManager : Java.Lang.Object
    {
        static readonly NotificationManager instance = new NotificationManager();

        NotificationManager() { }

        public static NotificationManager FromContext(Context context) => instance;

        /// <summary>
        /// Does nothing in this stub, whereas Android registers the channel with the system.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }

        /// <summary>Shows the notification in the status bar (the device prints it when it changes).</summary>
        public void Notify(int id, Notification notification) => AndroidDevice.Current.ShowNotification(id, notification);
    }

    public class AlertDialog : Java.Lang.Object
    {
        internal const int Positive = -1, Negative = -2, Neutral = -3;
        internal string Message = "";
        internal readonly SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons
            = new SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
        internal bool Showing;

        AlertDialog() { }

        /// <summary>Presses one of the dialog's buttons: the dialog closes and the button's handler runs.</summary>
        internal void Press(int which)
        {
            if (!Showing || !Buttons.TryGetValue(which, out var button))
                return;
            Showing = false;
            button.Value?.Invoke(this, new DialogClickEventArgs(which));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public virtual Builder SetMessage(string message)
            {
                dialog.Message = message ?? "";
                return this;
            }

            public virtual Builder SetMessage(int messageId) => SetMessage(AppResources.Instance.GetString(messageId));

            public virtual Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(Neutral, text, handler);

            public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(Positive, text, handler);

            public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(Negative, text, handler);

            Builder Button(int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons[which] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
                return this;
            }

            public virtual AlertDialog Show()
            {
                AndroidDevice.Current.ShowDialog(dialog);
                return dialog;
            }
        }
    }
}
