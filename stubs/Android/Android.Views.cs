// Stand-in for Xamarin.Android's Android.Views and Android.Views.InputMethods namespaces (Mono.Android).
using System;
using System.Collections.Generic;
using Android.OS;
using StandIn.Device;

namespace Android.Views
{
    public enum Keycode
    {
        Back = 4,
    }

    public sealed class KeyEvent : Java.Lang.Object
    {
        internal KeyEvent(Keycode keyCode)
        {
            KeyCode = keyCode;
        }

        internal Keycode KeyCode { get; }
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 16,
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
    }

    public class Window : Java.Lang.Object
    {
        internal SoftInput SoftInputMode;

        internal Window() { }

        public virtual void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }

    /// <summary>A view inflated from a layout: id, click, enabled state, visibility, focus and size.</summary>
    public class View : Java.Lang.Object
    {
        internal int Id = -1;
        internal string IdName;
        internal string Tag;
        internal ViewGroup Parent;
        internal Android.App.Activity Owner;
        ViewGroup.LayoutParams layoutParameters;
        bool enabled = true;

        internal View() { }

        public event EventHandler Click;

        public virtual bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        public virtual ViewGroup.LayoutParams LayoutParameters
        {
            get => layoutParameters;
            set => layoutParameters = value;
        }

        public virtual ViewStates Visibility { get; set; }

        public int MeasuredHeight { get; private set; }

        /// <summary>The token of the window the view is shown in, or null when it is not on screen.</summary>
        public IBinder WindowToken => Owner != null && IsIn(Owner.Content) ? Owner.WindowToken : null;

        public bool RequestFocus()
        {
            if (WindowToken == null || !IsShown)
                return false;
            Owner.Focus = this;
            return true;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => MeasuredHeight = MeasureHeight();

        /// <summary>Nothing is drawn on this device, so there is no layout pass to schedule.</summary>
        public void RequestLayout() { }

        internal virtual int MeasureHeight() => 0;

        internal bool IsShown
        {
            get
            {
                for (View v = this; v != null; v = v.Parent)
                    if (v.Visibility != ViewStates.Visible)
                        return false;
                return true;
            }
        }

        bool IsIn(View root)
        {
            View v = this;
            while (v.Parent != null)
                v = v.Parent;
            return v == root;
        }

        /// <summary>A tap: a compound button changes state first, then the click listeners run.</summary>
        internal virtual void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | ((int)mode & unchecked((int)0xc0000000));
        }
    }

    /// <summary>A view holding child views (any layout element with children).</summary>
    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        internal ViewGroup() { }

        public class LayoutParams : Java.Lang.Object
        {
            internal LayoutParams(int height)
            {
                Height = height;
            }

            public virtual int Height { get; set; }
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        NotAlways = 2,
    }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }

        /// <summary>Hides the keyboard shown for that window; true when it was shown.</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            AndroidDevice device = AndroidDevice.Current;
            if (windowToken == null || !device.KeyboardShown)
                return false;
            device.KeyboardShown = false;
            return true;
        }
    }
}
