// Stand-in for Xamarin.Android's Android.Media, Android.Net, Android.Text and Android.Util namespaces
// (Mono.Android): media player, connectivity, Uri, Html, text events, log and display metrics.
using System;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using StandIn.Device;

namespace Android.Media
{
    /// <summary>Plays a raw resource: the device prints "SOUND: name".</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        readonly string name;

        MediaPlayer(string name)
        {
            this.name = name;
        }

        /// <summary>Null when the resource id names no raw resource, as on Android.</summary>
        public static MediaPlayer Create(Context context, int resid)
        {
            string name = AppResources.Instance.Name("Raw", resid);
            return name == null ? null : new MediaPlayer(name);
        }

        public virtual void Start() => AndroidDevice.Current.Print("SOUND: " + name);
    }
}

namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }

        public virtual bool IsConnected => AndroidDevice.Current.Online;
    }

    /// <summary>The active network exists while the device is online.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }

        public virtual NetworkInfo ActiveNetworkInfo => AndroidDevice.Current.Online ? new NetworkInfo() : null;
    }

    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);

        sealed class StringUri : Uri
        {
            readonly string text;

            internal StringUri(string text)
            {
                this.text = text;
            }

            public override string ToString() => text;
        }
    }
}

namespace Android.Text
{
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
    }

    public interface ISpanned
    {
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        internal AfterTextChangedEventArgs() { }
    }

    /// <summary>Html.FromHtml(...).ToString(): the text without tags, &lt;br&gt; as a line break, entities decoded.</summary>
    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            string s = Regex.Replace(source ?? "", @"\s+", " ");
            s = Regex.Replace(s, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]*>", "");
            return new Spanned(WebUtility.HtmlDecode(s));
        }

        sealed class Spanned : ISpanned
        {
            readonly string text;

            internal Spanned(string text)
            {
                this.text = text;
            }

            public override string ToString() => text;
        }
    }
}

namespace Android.Util
{
    /// <summary>Logcat: the device writes log lines to standard error.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            string line = "D/" + tag + ": " + msg;
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>The device's screen has 2 pixels per dp.</summary>
        internal float Density = 2f;
    }

    public enum ComplexUnitType
    {
        Dip = 1,
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
            => unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }
}
