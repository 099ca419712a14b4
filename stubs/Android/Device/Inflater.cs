// Part of the stand-in device (not an Android API): Xamarin.Android's layout inflater. Each element of an
// .axml layout becomes a view of its element's type; android:id, text (literal or @string/x),
// visibility, enabled, checked and layout_height are read.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace StandIn.Device
{
    internal static class Inflater
    {
        internal static View Inflate(XElement root, Activity owner) => Create(root, null, owner);

        static View Create(XElement e, ViewGroup parent, Activity owner)
        {
            string tag = e.Name.LocalName;
            View v = New(tag, e.HasElements);
            v.Tag = tag;
            v.Parent = parent;
            v.Owner = owner;
            string id = Attr(e, "id");
            if (id != null)
            {
                v.IdName = id.Substring(id.IndexOf('/') + 1);
                v.Id = AppResources.Instance.Id("Id", v.IdName);
                if (v.Id == -1)
                    Console.Error.WriteLine("layout: Resource.Id." + v.IdName + " is missing from the designer");
            }
            string text = Attr(e, "text");
            if (v is TextView t && text != null)
                t.InitText(text.StartsWith("@string/") ? AppResources.Instance.GetString(text.Substring(8)) : text);
            if (v is CompoundButton c && Attr(e, "checked") == "true")
                c.Checked = true;
            v.Enabled = Attr(e, "enabled") != "false";
            v.Visibility = Attr(e, "visibility") == "gone" ? ViewStates.Gone : Attr(e, "visibility") == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            v.LayoutParameters = new ViewGroup.LayoutParams(Size(Attr(e, "layout_height")));
            if (v is ViewGroup g)
                foreach (XElement child in e.Elements())
                    g.Children.Add(Create(child, g, owner));
            return v;
        }

        static View New(string tag, bool hasChildren)
        {
            switch (tag)
            {
                case "TextView": return new TextView();
                case "EditText": return new EditText();
                case "Button": return new Button();
                case "CheckBox": return new CheckBox();
                case "RadioButton": return new RadioButton();
                case "RadioGroup": return new RadioGroup();
                case "ToggleButton": return new ToggleButton();
                case "ImageView": return new ImageView();
                case "ListView": return new ListView();
                // An unknown tag gives a plain ViewGroup or View here, whereas Android's inflater
                // throws an InflateException.
                default: return hasChildren ? new ViewGroup() : new View(); // LinearLayout, ScrollView, ...
            }
        }

        static string Attr(XElement e, string name) => (string)e.Attribute(AppResources.AndroidNs + name);

        static int Size(string value)
        {
            if (value == "match_parent" || value == "fill_parent")
                return -1;
            // A dp or sp size keeps its number unscaled, where Android multiplies it by the screen
            // density.
            if (value != null && int.TryParse(value.TrimEnd('d', 'p', 'x', 's'), out int n))
                return n;
            return -2; // wrap_content
        }

        /// <summary>The view with that id in the tree, or null.</summary>
        internal static View Find(View root, int id)
        {
            View found = null;
            Walk(root, false, v =>
            {
                if (found == null && v.Id == id && id != -1)
                    found = v;
            });
            return found;
        }

        /// <summary>Visits the tree in layout order; with visibleOnly, hidden subtrees are left out.</summary>
        internal static void Walk(View v, bool visibleOnly, Action<View> visit)
        {
            if (v == null || (visibleOnly && v.Visibility != ViewStates.Visible))
                return;
            visit(v);
            if (v is ViewGroup g)
                foreach (View child in new List<View>(g.Children))
                    Walk(child, visibleOnly, visit);
        }
    }
}
