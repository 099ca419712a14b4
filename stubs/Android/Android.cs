// Stand-in for Xamarin.Android's Android.Manifest.Permission names and Android.Resource ids (Mono.Android).
namespace Android
{
    public static class Manifest
    {
        /// <summary>
        /// This stub defines only ten permission names; the real Manifest.Permission class has many
        /// more.
        /// </summary>
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string BatteryStats = "android.permission.BATTERY_STATS";
            public const string ForegroundService = "android.permission.FOREGROUND_SERVICE";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
            public const string WakeLock = "android.permission.WAKE_LOCK";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Layout
        {
            // android.R.layout.simple_list_item_multiple_choice (0x01090010)
            public const int SimpleListItemMultipleChoice = 17367056;
        }
    }
}
