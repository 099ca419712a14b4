// Stand-in for Xamarin.Android's Android.Widget namespace (Mono.Android): the views the layouts hold,
// list adapters and toasts.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Text;
using Android.Views;
using StandIn.Device;

namespace Android.Widget
{
    /// <summary>Shows a text; setting Text raises AfterTextChanged.</summary>
    public class TextView : View
    {
        string text = "";

        internal TextView() { }

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public virtual string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        /// <summary>Sets the text without listeners, as inflating a layout does.</summary>
        internal void InitText(string value) => text = value ?? "";

        /// <summary>
        /// Height is a fixed 48 for each line of text here, unlike Android, which measures the text
        /// with its font, padding and wrapping.
        /// </summary>
        internal override int MeasureHeight() => 48 * text.Split('\n').Length;
    }

    public class EditText : TextView
    {
        internal int Selection;

        internal EditText() { }

        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length)
                throw new IndexOutOfRangeException("setSelection " + index + " out of range for length " + Text.Length);
            Selection = index;
        }
    }

    internal sealed class Button : TextView
    {
    }

    /// <summary>A button with a checked state; a new state raises CheckedChange.</summary>
    public abstract class CompoundButton : TextView
    {
        bool isChecked;

        internal CompoundButton() { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                if (value && Parent is RadioGroup group && this is RadioButton)
                    group.Checked(this);
            }
        }

        internal virtual void Toggle() => Checked = !Checked;

        internal override void PerformClick()
        {
            Toggle();
            base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            internal CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        internal CheckBox() { }
    }

    public class ToggleButton : CompoundButton
    {
        internal ToggleButton() { }
    }

    /// <summary>A tap checks it; only its RadioGroup unchecks it again.</summary>
    public class RadioButton : CompoundButton
    {
        internal RadioButton() { }

        internal override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }
    }

    /// <summary>Keeps at most one of its radio buttons checked.</summary>
    internal sealed class RadioGroup : ViewGroup
    {
        internal void Checked(CompoundButton now)
        {
            foreach (View v in Children)
                if (v != now && v is RadioButton r && r.Checked)
                    r.Checked = false;
        }
    }

    public class ImageView : View
    {
        internal ImageView() { }
    }

    public abstract class AdapterView : ViewGroup
    {
        internal AdapterView() { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal void RaiseItemClick(View view, int position, long id) => ItemClick?.Invoke(this, new ItemClickEventArgs(position, id));

        public class ItemClickEventArgs : EventArgs
        {
            internal ItemClickEventArgs(int position, long id)
            {
                Position = position;
                Id = id;
            }

            public int Position { get; }
            public long Id { get; }
        }
    }

    public enum ChoiceMode
    {
        Multiple = 2,
    }

    /// <summary>Rows from its adapter; with ChoiceMode.Multiple a row tap toggles the row's check.</summary>
    public class ListView : AdapterView
    {
        readonly HashSet<int> checkedRows = new HashSet<int>();
        IListAdapter adapter;

        internal ListView() { }

        public virtual IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                checkedRows.Clear();
            }
        }

        public virtual ChoiceMode ChoiceMode { get; set; }

        public virtual int DividerHeight { get; set; } = 2;

        public virtual void SetItemChecked(int position, bool value)
        {
            // Any mode but Multiple ignores the call here, while Android ignores it only when the
            // choice mode is none and also keeps a check in single mode.
            if (ChoiceMode != ChoiceMode.Multiple)
                return;
            if (value)
                checkedRows.Add(position);
            else
                checkedRows.Remove(position);
        }

        public virtual bool IsItemChecked(int position) => checkedRows.Contains(position);

        internal void PerformItemClick(int position)
        {
            if (ChoiceMode == ChoiceMode.Multiple)
                SetItemChecked(position, !IsItemChecked(position));
            // The view passed on is a fresh row from the adapter, not the row shown on the screen
            // as Android passes it.
            RaiseItemClick(adapter.GetView(position, null, this), position, position);
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>One text row per item (the item's ToString()).</summary>
    public class ArrayAdapter<T> : Java.Lang.Object, IListAdapter
    {
        readonly IList<T> objects;

        /// <summary>
        /// The context and the layout id are ignored: every row is a bare TextView, where Android
        /// inflates each row from that layout.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.objects = objects;
        }

        public virtual int Count => objects.Count;

        public virtual View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView as TextView ?? new TextView { Tag = "TextView" };
            row.InitText(Convert.ToString(objects[position]));
            return row;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        /// <summary>As on Android, a toast needs a context.</summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
            => context == null ? throw new NullReferenceException("Toast.MakeText: context is null") : new Toast(text);

        /// <summary>The device prints "TOAST: text".</summary>
        public virtual void Show() => AndroidDevice.Current.Print("TOAST: " + text);
    }
}
