// Stand-in for Xamarin.Android's Java.Lang.Object and Java.Util.Locale (Mono.Android).
using System;
using System.Globalization;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every Java-backed class.</summary>
    public class Object : IDisposable
    {
        public Object() { }

        public Object(IntPtr handle, JniHandleOwnership transfer) { }

        /// <summary>On Android this releases the JNI handle; no Java peer exists here, so nothing is held.</summary>
        public void Dispose() { }
    }
}

namespace Java.Util
{
    /// <summary>A language and a country; the default one comes from the process culture (LANG).</summary>
    public sealed class Locale : Java.Lang.Object
    {
        Locale(string language, string country)
        {
            Language = language;
            Country = country;
        }

        public string Language { get; }
        public string Country { get; }

        public static Locale German { get; } = new Locale("de", "");

        public static Locale Default
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentCulture;
                if (c.Name == "")
                    return new Locale("en", "");
                string[] parts = c.Name.Split('-');
                string country = parts.Length > 1 && parts[parts.Length - 1].Length == 2 ? parts[parts.Length - 1].ToUpperInvariant() : "";
                return new Locale(c.TwoLetterISOLanguageName, country);
            }
        }
    }
}
