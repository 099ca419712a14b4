// Stand-in for Xamarin.Android's Android.Bluetooth namespace (Mono.Android): the adapter, bonded
// devices and the headset profile proxy.
using System.Collections.Generic;
using Android.Content;
using StandIn.Device;

namespace Android.Bluetooth
{
    public enum ProfileType
    {
        Headset = 1,
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }
        public string Name { get; }
    }

    public interface IBluetoothProfile
    {
        IList<BluetoothDevice> ConnectedDevices { get; }
    }

    public interface IBluetoothProfileServiceListener
    {
        void OnServiceConnected(ProfileType profile, IBluetoothProfile proxy);
        void OnServiceDisconnected(ProfileType profile);
    }

    /// <summary>The device's Bluetooth: on/off, bonded devices (pair) and connected headsets (connect).</summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        static readonly BluetoothAdapter instance = new BluetoothAdapter();

        BluetoothAdapter() { }

        /// <summary>
        /// Never null in this stub, unlike Android, where the default adapter is null on a device
        /// without Bluetooth.
        /// </summary>
        public static BluetoothAdapter DefaultAdapter => instance;

        public bool IsEnabled => AndroidDevice.Current.BluetoothOn;

        public ICollection<BluetoothDevice> BondedDevices => AndroidDevice.Current.BluetoothDevices(false);

        /// <summary>The proxy reaches the listener later, on the main thread.</summary>
        public bool GetProfileProxy(Context context, IBluetoothProfileServiceListener listener, ProfileType profile)
        {
            // The profile argument is ignored and every call gets a headset proxy, unlike Android,
            // which gives a proxy of the requested profile.
            AndroidDevice.Current.Main.Post(() => listener.OnServiceConnected(profile, new HeadsetProxy()));
            return true;
        }

        sealed class HeadsetProxy : Java.Lang.Object, IBluetoothProfile
        {
            public IList<BluetoothDevice> ConnectedDevices => AndroidDevice.Current.BluetoothDevices(true);
        }
    }
}
