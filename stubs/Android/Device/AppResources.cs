// Part of the stand-in device (not an Android API): the installed app's resources as Xamarin.Android's
// build would package them. Names come from the designer class that [assembly: ResourceDesigner] names;
// files (Resources/layout/*.axml, Resources/values/Strings.xml, Properties/AndroidManifest.xml) from
// the app assembly's output folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.Runtime;
using NotFoundException = Android.Content.Res.Resources.NotFoundException;

namespace StandIn.Device
{
    internal sealed class AppResources
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static AppResources instance;
        readonly Type designer;
        readonly string folder;
        readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>>();
        Dictionary<string, string> strings;
        XElement manifest;

        AppResources(Type designer)
        {
            this.designer = designer ?? throw new InvalidOperationException("no [assembly: ResourceDesigner] class found");
            folder = Path.GetDirectoryName(designer.Assembly.Location);
        }

        internal static AppResources Instance
        {
            get
            {
                if (instance == null)
                    instance = new AppResources(FindDesigner(null));
                return instance;
            }
        }

        internal static void Use(Assembly app) => instance = new AppResources(FindDesigner(app));

        /// <summary>The designer class of the given assembly, or of the loaded application assembly.</summary>
        internal static Type FindDesigner(Assembly app)
        {
            foreach (Assembly a in app != null ? new[] { app } : AppDomain.CurrentDomain.GetAssemblies())
            {
                ResourceDesignerAttribute attr;
                try
                {
                    attr = a.GetCustomAttribute<ResourceDesignerAttribute>();
                }
                catch (Exception)
                {
                    continue;
                }
                if (attr != null && (app != null || attr.IsApplication))
                    return a.GetType(attr.FullName);
            }
            return null;
        }

        Dictionary<int, string> Kind(string kind)
        {
            lock (names)
            {
                if (!names.TryGetValue(kind, out var map))
                {
                    map = new Dictionary<int, string>();
                    Type nested = designer.GetNestedType(kind);
                    if (nested != null)
                        foreach (FieldInfo f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                            map.TryAdd((int)f.GetRawConstantValue(), f.Name);
                    names[kind] = map;
                }
                return map;
            }
        }

        /// <summary>The constant's name in the designer's nested class (Layout, Id, String, Raw), or null.</summary>
        internal string Name(string kind, int id) => Kind(kind).TryGetValue(id, out string name) ? name : null;

        /// <summary>The constant's value, or -1 (no id) when the designer lacks the name.</summary>
        internal int Id(string kind, string name)
        {
            foreach (var e in Kind(kind))
                if (e.Value == name)
                    return e.Key;
            return -1;
        }

        internal string GetString(int id)
        {
            string name = Name("String", id);
            if (name == null)
                throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            return GetString(name);
        }

        internal string GetString(string name)
        {
            lock (names)
            {
                if (strings == null)
                {
                    strings = new Dictionary<string, string>();
                    // Only this one values file is read, so strings kept in other values files or
                    // in qualified folders such as values-de are never found here, while Android
                    // merges every values file and picks the folder that matches the device's
                    // configuration.
                    string path = FindFile("Resources", "values", "Strings.xml");
                    if (path != null)
                        foreach (XElement s in XDocument.Load(path).Root.Elements("string"))
                            strings[(string)s.Attribute("name")] = Unescape(s.Value);
                }
            }
            if (!strings.TryGetValue(name, out string value))
                throw new NotFoundException("String resource not found: " + name);
            return value;
        }

        internal XElement LoadLayout(string name)
        {
            string path = FindFile("Resources", "layout", name + ".axml")
                ?? throw new NotFoundException("layout file Resources/layout/" + name + ".axml");
            return XDocument.Load(path).Root;
        }

        internal string PackageName => (string)Manifest.Attribute("package") ?? "";

        internal string VersionName => (string)Manifest.Attribute(AndroidNs + "versionName") ?? "";

        XElement Manifest
        {
            get
            {
                if (manifest == null)
                {
                    string path = FindFile("Properties", "AndroidManifest.xml");
                    // With no manifest file this is an empty manifest element, so PackageName and
                    // VersionName give empty strings, whereas an installed Android app always has
                    // a package name.
                    manifest = path == null ? new XElement("manifest") : XDocument.Load(path).Root;
                }
                return manifest;
            }
        }

        /// <summary>A file under the app's folder (or the program's), names matched without regard to case.</summary>
        string FindFile(params string[] parts)
        {
            foreach (string root in new[] { folder, AppContext.BaseDirectory })
            {
                string path = root;
                foreach (string part in parts)
                {
                    if (path == null || !Directory.Exists(path))
                    {
                        path = null;
                        break;
                    }
                    path = Directory.EnumerateFileSystemEntries(path)
                        .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                }
                if (path != null && File.Exists(path))
                    return path;
            }
            return null;
        }

        /// <summary>Android string resource rules: backslash escapes, quotes keep white space, else runs of
        /// white space become one space and the ends are trimmed.</summary>
        static string Unescape(string raw)
        {
            var sb = new StringBuilder();
            bool quoted = false, space = false;
            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (c == '\\' && i + 1 < raw.Length)
                {
                    char n = raw[++i];
                    sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
                    space = false;
                }
                else if (c == '"')
                    quoted = !quoted;
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (!space)
                        sb.Append(' ');
                    space = true;
                }
                else
                {
                    sb.Append(c);
                    space = false;
                }
            }
            return sb.ToString().Trim(' ');
        }
    }
}
