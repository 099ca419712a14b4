/*
 * Runs an Android service that records GPS fixes into a local DBreeze store, one table per user
 * profile, and uploads them in batches to a server. RaiseMotionCheckAlarm and the motion
 * detector's result decide when GPS starts, depending on LogStartMode; CheckGpsAcquisition, run by
 * a 10-second timer after SendEventsToServer, decides when it stops. Fixes arrive in
 * LocationChanged, which filters them by distance, bearing and speed before SaveLogBookPosition
 * and SaveLocationDB write them under ascending UTC DateTime keys into table "p"+ProfileId. The
 * upload reads forward from lastSentPositionEventDate and moves that cursor only after the server
 * answers OK, persisting it in the configuration engine. Init must run, with InitIsAllowed set,
 * before the engines, system managers and profile exist; ChangeProfile resets every per-profile
 * field.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using DBreeze;
using DBreeze.Transactions;
using GM_PersonalDevice;
using RensaRel;
using RensaRel.Serialization;
using WSN.Xamarin.Common;
using System.Linq;
using Android.Locations;
using Android.Hardware;
using Android.Net;
using Android.Bluetooth;
using Android.Media;
using GM_PersonalDevice.App;
using System.Timers;
using System.Text;

namespace GpsFenriRia
{
    /// <summary>
    /// The service instance is itself the listener passed to LocationManager and to the headset
    /// profile proxy request, and the one removed from SensorManager in OnDestroy, so the callbacks
    /// at the end of the class all run against this object's shared fields.
    /// </summary>
    [Service]
    public class GpsCollectorService : Service, ILocationListener, ISensorEventListener, Android.Bluetooth.IBluetoothProfileServiceListener
    {
        /// <summary>
        /// Created and armed by Init; UnsubscribeGpsAlarm cancels it with the same service
        /// instance.
        /// </summary>
        private GpsAlarmService alarmService;
        /// <summary>
        /// Replaced in Init by the stored configuration and by GlobalConfiguration_Save after a
        /// commit; PlayGpsOnSound is read from it on each GPS start and stop.
        /// </summary>
        public GlobalConfiguration GlobalConfiguration = new GlobalConfiguration();
        /// <summary>
        /// Holds the position tables "p"+ProfileId and the WTA tables "wta"+ProfileId, each keyed
        /// by DateTime.
        /// </summary>
        public DBreezeEngine DBengine;
        /// <summary>
        /// Holds the configuration table "c" (string keys) and the profile table "u" (ProfileId
        /// keys); kept apart from the event engine by the migration in InitDBreeze.
        /// </summary>
        public DBreezeEngine DBengineConfiguration;
        /// <summary>
        /// Created by ChangeProfile with a 10-second interval; each tick sends pending events and
        /// then checks whether GPS should stop.
        /// </summary>
        private Timer tmr;

        /// <summary>
        /// Rebuilt for each profile from its server address, login and password; SendEventsToServer
        /// also replaces it after any exception.
        /// </summary>
        private YadroHttpClient httpClient;
        public UserProfile UserProfile;

        /// <summary>
        /// The three fields below only feed GetVisualStatistic: a timestamped status line, the time
        /// of the last send attempt and the localized last send message.
        /// </summary>
        private string SendStatistic = "";
        private DateTime STAT_LAST_SEND_TRY = DateTime.Now;
        private string STAT_SEND_SRV_MSG = "";

        public SensorManager _sensorManager;


        public MotionDetector MotionDetector;

        /// <summary>
        /// Read by IsOnline before every upload; a null manager counts as offline.
        /// </summary>
        ConnectivityManager _connectivitymanager;
        /// <summary>
        /// Stays null until OnServiceConnected delivers the headset proxy after Init's asynchronous
        /// GetProfileProxy request.
        /// </summary>
        IBluetoothProfile _bluetoothHeadSetProxy;
        public bool PrivateRouteIsOn = false;

        public eLogMode LogMode = eLogMode.LogBook;
        public enum eLogMode { LogBook, FreeLog }
        public eLogStartMode LogStartMode = eLogStartMode.MotionSensor;
        /// <summary>
        /// The numbers are stored as int under the "c" key LogStartMode, so renumbering changes
        /// what stored settings mean; InitDBreeze applies a stored value only when it is above
        /// zero.
        /// </summary>
        public enum eLogStartMode { MotionSensor = 1, BluetoothDevices = 2, PowerCharger = 3, EachXminutes = 4 }

        /// <summary>
        /// Local time of the latest GPS start; the false-start check measures its 50 to 120 second
        /// window from here.
        /// </summary>
        DateTime FixedTimeOfGpsStart = DateTime.Now;
        /// <summary>
        /// Starts in 1970 so the 5-second wait after a stop in RaiseMotionCheckAlarm does not hold
        /// back the first motion check.
        /// </summary>
        DateTime FixedTimeOfGpsStop = new DateTime(1970, 1, 1);
        /// <summary>
        /// Compared with DateTime.UtcNow; the 1970 start lets the first EachXminutes alarm turn GPS
        /// on.
        /// </summary>
        DateTime LastEachXminLog = new DateTime(1970, 1, 1);
        /// <summary>
        /// Local time of the latest stored row or GPS start; CheckGpsAcquisition stops GPS in
        /// MotionSensor mode once it is 3 minutes old.
        /// </summary>
        DateTime lastStoredLocationTime = DateTime.Now;

        /// <summary>
        /// The last row written by SaveLocationDB; the false-start check measures how far the
        /// current fix is from it.
        /// </summary>
        PositionEvent LastStoredPositionEvent = null;
        object lock_lastInsertedEventTime = new object();
        /// <summary>
        /// Key of the newest stored row, guarded by lock_lastInsertedEventTime. Starting one second
        /// above MinValue keeps it greater than the initial upload cursor, so the first
        /// SendPositionEvents call reads the table instead of reporting nothing to send.
        /// </summary>
        DateTime lastInsertedPositionEventTime = DateTime.MinValue.AddSeconds(1);
        /// <summary>
        /// Upload cursor: the key of the last row the server accepted. Rows with later keys are
        /// unsent.
        /// </summary>
        DateTime lastSentPositionEventDate = DateTime.MinValue;
        /// <summary>
        /// Per-profile counters shown by GetVisualStatistic; ChangeProfile resets both to zero.
        /// </summary>
        int TotalSentEventsQuantityPerProfile = 0;
        long TotalSendBytes = 0;

        object lock_insertedPositionEvents = new object();
        /// <summary>
        /// Number of rows counted after the cursor on profile change plus rows saved since; guarded
        /// by lock_insertedPositionEvents.
        /// </summary>
        long totalInsertedPositionEvents = 0;

        /// <summary>
        /// Reference point for the distance filter in LocationChanged; it moves only when a fix
        /// passes that filter and is not rejected for low speed.
        /// </summary>
        PositionEvent lastAcceptedPosition;
        Location CurrentLocation;
        object lock_currentLocation = new object();

        /// <summary>
        /// The newest fix with accuracy, set before any filtering; read by SaveEvent,
        /// StartGpsAcquisition, the false-start check and GetVisualStatistic.
        /// </summary>
        public PositionEvent IndependentLocation = null;
        /// <summary>
        /// Name of the best fine-accuracy provider, or the exception text when starting GPS fails;
        /// used only for display.
        /// </summary>
        string _locProvider = "";
        LocationManager _locationManager;

        /// <summary>
        /// Devices whose MAC addresses RaiseMotionCheckAlarm matches against the connected headset
        /// devices; persisted as a protobuf list under the "c" key EnabledBluetoothDevices.
        /// </summary>
        public List<BluetoothDevice> EnabledBluetoothDevices = new List<BluetoothDevice>();
        public string EnabledBluetoothMAC = "";
        /// <summary>
        /// Set by LocationChanged for LogBook fixes with speed that moved less than the minimum
        /// distance; written by the next slow fix past that distance or by StopGpsAcquisition, and
        /// cleared when an accepted fix is saved.
        /// </summary>
        PositionEvent LastHighSpeedPosition_LogBook = null; // to save the last position if it was already fixed and wasn't changed. Ex stop in the city

        MediaPlayer _player;
        bool? playGpsOn = null;

        /// <summary>
        /// True while a connected headset device matches an enabled device; SetLogMode and
        /// CheckGpsAcquisition keep or stop GPS on it.
        /// </summary>
        public bool BluetoothIsON = false;


        // use WearTracking alarm logic
        public bool UseWTA { get; set; }
        /// <summary>
        /// Newest row of "wta"+ProfileId, loaded by ChangeProfile; when UseWTA is set, its IsOn
        /// gates LogBook saving in SaveLogBookPosition.
        /// </summary>
        public WtaEvent LatestWtaEvent { get; set; } = new WtaEvent();
        /// <summary>
        /// Upload cursor for the WTA table, persisted under "LastSentWtaStamp"+ProfileId.
        /// </summary>
        DateTime lastSentWtaEventDate = DateTime.MinValue;

        public bool Accelerometer_UseSmartGPS1minuteOffLogic = true;

        /// <summary>
        /// Set when the server or the request builder reports wrong credentials; cleared by a
        /// successful request, a new password or a profile change.
        /// </summary>
        private bool WRONG_CREDENTIALS = false;
        public bool WrongCredentials { get { return WRONG_CREDENTIALS; } }

        /// <summary>
        /// Static, so one setting governs every instance; OnCreate and Init do nothing until it is
        /// true.
        /// </summary>
        public static bool InitIsAllowed = false;
        /// <summary>
        /// Static guard against running Init twice; OnDestroy clears it so a recreated service
        /// initializes again.
        /// </summary>
        private static bool IsInited = false;

        public bool IsStarted = false;

        /// <summary>
        /// Does nothing without a loaded profile. The same serialized bytes go to "u" under the
        /// ProfileId and to the "c" key DefaultUserProfile, so the profile ChangeProfile(null)
        /// loads carries the new password too.
        /// </summary>
        public void SetNewPasswordForTheProfile(string password)
        {
            try
            {
                if (UserProfile == null)
                    return;

                UserProfile.Password = password;

                // set in database
                using (Transaction tran = _M.Main.SERVICE.DBengineConfiguration.GetTransaction())
                {
                    // DBreeze needs every table a transaction will modify listed here before the
                    // first write when more than one table is changed.
                    tran.SynchronizeTables("u", "c");
                    byte[] res = ProtobufSerializer.SerializeProtobuf(UserProfile);
                    tran.Insert<uint, byte[]>("u", UserProfile.ProfileId, res);

                    // if it's default profile - save it separately
                    tran.Insert<string, byte[]>("c", "DefaultUserProfile", res);
                    tran.Commit();
                }

                // The existing client gets the new password in place, so the next authorised
                // request uses it without rebuilding the client.
                if (httpClient != null)
                    httpClient.Password = password;

                WRONG_CREDENTIALS = false;

            }
            catch (Exception ex) { }
        }

        public void ToggleLogMode() // free log or logbook
        {
            try
            {
                // Switches to the other of the two modes through SetLogMode, which may refuse the
                // change depending on LogStartMode.
                switch (LogMode)
                {
                    case eLogMode.LogBook:
                        SetLogMode(eLogMode.FreeLog);
                        break;

                    case eLogMode.FreeLog:
                        SetLogMode(eLogMode.LogBook); 
                        break;

                }
            }
            catch (Exception ex) { }
        }
        public eLogMode GetLogMode()
        {
             return LogMode;
        }
        
        /// <summary>
        /// Switching to LogBook sets LogMode before the guards, so the mode changes even when a
        /// connected headset or power keeps GPS running; otherwise GPS stops. In the FreeLog branch
        /// the same guards return before LogMode changes, so FreeLog is not entered while the
        /// headset is matched or power is connected.
        /// </summary>
        private void SetLogMode(eLogMode logMode)
        {
            try
            {
                switch (logMode)
                {
                    case eLogMode.LogBook:
                        LogMode = eLogMode.LogBook;
                        switch (LogStartMode)
                        {
                            case eLogStartMode.BluetoothDevices:
                                if (BluetoothIsON)
                                    return; // if bluetooth is on, then GPS cannot be turned off.

                                break;
                            case eLogStartMode.PowerCharger:
                                if (_M.Main.IsDeviceConnectedToPower())
                                    return; // if power is on, then GPS cannot be turned off.

                                break;
                        }
                        StopGpsAcquisition();
                        break;
                    case eLogMode.FreeLog:
                        switch (LogStartMode)
                        {
                            case eLogStartMode.BluetoothDevices:
                                if (BluetoothIsON)
                                    return; // if bluetooth is on, then GPS cannot be turned off.

                                break;
                            case eLogStartMode.PowerCharger:
                                if (_M.Main.IsDeviceConnectedToPower())
                                    return; // if power is on, then GPS cannot be turned off.

                                break;
                        }

                        LogMode = eLogMode.FreeLog; 
                        StartGpsAcquisition();
                        break;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Builds a fresh snapshot for display on each read. Any exception, such as MotionDetector
        /// still being null before Init, yields an empty VisualStatistic instead.
        /// </summary>
        public VisualStatistic GetVisualStatistic
        {
            get
            {
                try
                {
                    VisualStatistic vs = new VisualStatistic();
                    vs.LastInsertedEventDateTime = lastInsertedPositionEventTime;
                    vs.LastSentEventsDateTime = lastSentPositionEventDate;

                    vs.TotalSentEvents = TotalSentEventsQuantityPerProfile;
                    // Integer division rounds down, e.g. 1500 bytes shows as 1 KB.
                    vs.TotalSentEventsKB = TotalSendBytes / 1024;
                    vs.TotalInsertedEvents = totalInsertedPositionEvents;

                    lock (lock_currentLocation)
                    {
                        // The protobuf round trip hands out a copy, so the caller cannot change
                        // the fix the service keeps using.
                        if (IndependentLocation != null)
                            vs.CurrentLocation = ProtobufSerializer.DeserializeProtobuf<PositionEvent>(ProtobufSerializer.SerializeProtobuf(IndependentLocation));
                    }
                    vs.SendStatistic = SendStatistic;
                    vs.MotionVolume = MotionDetector.MaxVolume;
                    vs.OffByFix = offByFix;

                    vs.LAST_SEND_TRY = STAT_LAST_SEND_TRY;

                    // An empty message means no send has run yet for this service instance.
                    if (STAT_SEND_SRV_MSG == "")
                        vs.SEND_SRV_MSG = _M.Main.GetRString(Resource.String.nothingtosend);
                    else
                        vs.SEND_SRV_MSG = STAT_SEND_SRV_MSG;

                    vs.LocationProvider = _locProvider;
                    return vs;
                }
                catch (Exception ex)
                {
                    return new VisualStatistic();
                }
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            // Binding returns a binder that wraps this instance, so bound callers work on the same
            // shared state as the timer and callbacks.
            return new RensaRel.Android.Services.ServiceBinder<GpsCollectorService>(this);
        }
        public void UnsubscribeGpsAlarm()
        {
            alarmService.CancelAlarm(this);
        }

        /// <summary>
        /// Without InitIsAllowed the setup is left to a later Init call, for example from
        /// OnStartCommand.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
           
            if (InitIsAllowed)
                Init();
        }

        /// <summary>
        /// The engines come first because GlobalConfiguration_Load and ChangeProfile read from
        /// them, and the location manager must exist before ChangeProfile can start GPS. IsInited
        /// is set before these steps, so a later call returns at once even if a step threw.
        /// </summary>
        public void Init()
        {
            try
            {
                if (IsInited)
                    return;

                if (!InitIsAllowed)
                    return;

                IsInited = true;
                InitDBreeze();
                GlobalConfiguration = GlobalConfiguration_Load();

                _locationManager = (LocationManager)GetSystemService(Context.LocationService);

                alarmService = new GpsAlarmService();
                alarmService.SetAlarm(this);

                // The motion detector is built once together with the sensor manager and receives
                // accelerometer events through OnSensorChanged.
                if (_sensorManager == null)
                {
                    _sensorManager = (SensorManager)GetSystemService(Context.SensorService);
                    this.MotionDetector = new MotionDetector(this);
                }

                _connectivitymanager = (ConnectivityManager)GetSystemService(Context.ConnectivityService);

                // The proxy arrives later in OnServiceConnected; until then the Bluetooth branch
                // of RaiseMotionCheckAlarm has no headset proxy to query.
                BluetoothAdapter.DefaultAdapter.GetProfileProxy(this, this, ProfileType.Headset);

                // Passing null loads the stored default profile, if there is one.
                if (UserProfile == null)
                    ChangeProfile(null);

                Log.Debug("GpsCollectorService", "***GpsCollectorService OnCreate");
            }
            catch (Exception ex)
            {
                Log.Debug("GpsCollectorService", "***GpsCollectorService OnCreate " + ex.ToString());
            }
        }

        public void OnAccuracyChanged(Android.Hardware.Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {

        }

        public void OnSensorChanged(SensorEvent e)
        {
            // Only accelerometer events reach the motion detector; other sensor types are ignored.
            if (e.Sensor.Type == SensorType.Accelerometer)
            {
                MotionDetector.OnSensorChanged(e);
                return;
            }
        }

        public void OnServiceConnected([GeneratedEnum] ProfileType bluetoothProfile, IBluetoothProfile bluetoothProxy)
        {
            if (bluetoothProfile == ProfileType.Headset)
            {
                _bluetoothHeadSetProxy = bluetoothProxy;
            }
        }

        public void OnServiceDisconnected([GeneratedEnum] ProfileType profile)
        {
        }

        /// <summary>
        /// Maps bonded device names to their addresses. A second device with the same name, or one
        /// with no name, makes Add throw; the catch then returns the entries added up to that
        /// point.
        /// </summary>
        public Dictionary<string, string> GetBluetoothDevices()
        {
            Dictionary<string, string> dc = new Dictionary<string, string>();
            try
            {
                if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                    return dc;

                ICollection<Android.Bluetooth.BluetoothDevice> devices = BluetoothAdapter.DefaultAdapter.BondedDevices;

                foreach(Android.Bluetooth.BluetoothDevice d in devices)
                {
                    dc.Add(d.Name, d.Address);
                }
            }
            catch(Exception ex)
            {
                // permission issue or bluetooth is off
            }

            return dc;
        }

        // change the profile to a default one
        public void RemoveCurrentProfile()
        {
            // The ProfileId is read first because ChangeProfile(null) clears UserProfile. With
            // DefaultUserProfile removed, ChangeProfile finds no profile and returns after
            // disposing the timer and HTTP client, so sending stops until another profile is set.
            // The event table is deleted last.
            try
            {
                if (UserProfile == null)
                    return;

                uint profileId = UserProfile.ProfileId;

                using (Transaction tr = this.DBengineConfiguration.GetTransaction())
                {
                    tr.SynchronizeTables("u", "c");
                    tr.RemoveKey<string>("c", "DefaultUserProfile");
                    tr.RemoveKey<string>("c", "LastSentPositionDate" + profileId);
                    tr.RemoveKey<uint>("u", profileId);
                    tr.Commit();
                }

                ChangeProfile(null);

                DBengine.Scheme.DeleteTable("p" + profileId);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Clears all per-profile state, loads the given or default profile, counts unsent rows,
        /// loads the WTA settings and newest WTA row, then recreates the timer and client, stores
        /// the current fix as the profile's first row, starts an upload and starts GPS.
        /// </summary>
        public void ChangeProfile(UserProfile up)
        {
            try
            {
                // UserProfile is null throughout the switch, so SaveLocationDB and
                // SendEventsToServer return early instead of using the old profile's table.
                UserProfile = null;

                if (tmr != null)
                {
                    tmr.Stop();
                    tmr.Dispose();
                    tmr = null;
                }

                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }

                lastSentPositionEventDate = DateTime.MinValue;
                TotalSendBytes = 0;

                LastStoredPositionEvent = null;
                TotalSentEventsQuantityPerProfile = 0;
                WRONG_CREDENTIALS = false;

                LastHighSpeedPosition_LogBook = null;

                if (up == null)
                {
                    // try to load the first one

                    using (Transaction tran = this.DBengineConfiguration.GetTransaction())
                    {
                        tran.ValuesLazyLoadingIsOn = false;

                        var res = tran.Select<string, byte[]>("c", "DefaultUserProfile");
                        if (res.Exists)
                        {
                            UserProfile = ProtobufSerializer.DeserializeProtobuf<UserProfile>(res.Value);

                            {
                                var d = tran.Select<string, DateTime>("c", "LastSentPositionDate" + UserProfile.ProfileId);
                                if (d.Exists)
                                    lastSentPositionEventDate = d.Value;
                            }
                        }
                        else
                        {
                            // No stored default: UserProfile stays null and no timer or client is
                            // recreated.
                            return;
                        }
                    }
                }
                else
                {
                    // load lastsent position
                    using (Transaction tran = this.DBengineConfiguration.GetTransaction())
                    {
                        tran.ValuesLazyLoadingIsOn = false;

                        var d = tran.Select<string, DateTime>("c", "LastSentPositionDate" + up.ProfileId);
                        if (d.Exists)
                            lastSentPositionEventDate = d.Value;
                    }

                    UserProfile = up;
                }

                // calculate how many events for this profile currently exist
                ulong totalEventsInDb = 0;
                using (Transaction tran = this.DBengine.GetTransaction())
                {
                    // The false argument leaves the cursor key itself out, so this counts only
                    // unsent rows.
                    foreach(var el in tran.SelectForwardStartFrom<DateTime, byte[]>("p" + UserProfile.ProfileId, lastSentPositionEventDate, false))
                    {
                        totalEventsInDb++;
                    }

                    // Unsent rows need lastInsertedPositionEventTime above the cursor, or
                    // SendPositionEvents would report nothing to send; e.g. a cursor of 10:00:00
                    // gives 10:00:01.
                    if (totalEventsInDb > 0)
                        lastInsertedPositionEventTime = lastSentPositionEventDate.AddSeconds(1); // to prevent sending of the 1st event to server repeatedly

                    lock (lock_insertedPositionEvents)
                    {
                        this.totalInsertedPositionEvents = (long)totalEventsInDb;
                    }

                    if (totalEventsInDb == 0) // recreate DB. It's much faster than DeleteAllKeys. If DB is more than 10Mb.
                    {
                        if (this.DBengine.Scheme.GetTablePathFromTableName("p" + UserProfile.ProfileId) != String.Empty)
                        {
                            // Only a table file larger than 10,000,000 bytes is emptied; the true
                            // argument has DBreeze recreate the file.
                            if (new System.IO.FileInfo(this.DBengine.Scheme.GetTablePathFromTableName("p" + UserProfile.ProfileId)).Length > 10000000)
                            {
                                tran.RemoveAllKeys("p" + UserProfile.ProfileId, true);
                            }
                        }
                    }
                }

                // wearTracking events
                using (Transaction tran = this.DBengineConfiguration.GetTransaction())
                {
                    // Stored as int, with 1 meaning on; without the key UseWTA keeps its current
                    // value.
                    var res = tran.Select<string, int>("c", "UseWtaLogic" + UserProfile.ProfileId);
                    if (res.Exists)
                        this.UseWTA = res.Value == 1;

                    var res1 = tran.Select<string, DateTime>("c", "LastSentWtaStamp" + UserProfile.ProfileId);
                    if (res1.Exists)
                    {
                        lastSentWtaEventDate = res1.Value;
                    }

                }

                using (Transaction tran = this.DBengine.GetTransaction())
                {
                    // SelectBackward starts at the newest key, so the first row is the latest WTA
                    // event; with no rows LatestWtaEvent keeps its previous value.
                    foreach(var el in tran.SelectBackward<DateTime, byte[]>("wta" + UserProfile.ProfileId))
                    {
                        LatestWtaEvent = ProtobufSerializer.DeserializeProtobuf<WtaEvent>(el.Value);
                        break;
                    }
                }


                // tmr was nulled at the top, so each profile change gets a new 10-second timer.
                if (tmr == null)
                {
                    tmr = new Timer();
                    tmr.Elapsed += Tmr_Elapsed;
                    tmr.Interval = 10000;
                    tmr.Start();
                }

                if (httpClient == null && UserProfile != null)
                    httpClient = new YadroHttpClient(UserProfile.YadroServerHttpString, UserProfile.Login, UserProfile.Password);


                if (UserProfile != null)
                {
                    
                    // An empty event type stores the latest fix as a plain position row; without
                    // any fix nothing is written.
                    SaveEvent(string.Empty, null);

                    // Clearing the flag lets the new profile's upload start even if one for the
                    // old profile is still running; that one sees the changed profile and leaves
                    // the flag alone.
                    lock (lock_inSend)
                        inSend = false;
                    // Not awaited: it runs up to its first await and the rest continues on its
                    // own.
                    this.SendEventsToServer();

                    // Does nothing when GPS is already on.
                    StartGpsAcquisition();
                }
            }
            catch (Exception ex)
            {
                Log.Debug("GpsCollectorService.ChangeProfile", ex.ToString());
            }
        }

        #region NOTIFICATION
        /// <summary>
        /// CHANNEL_ID and CHANNEL_NAME stay empty until OnStartCommand sets them, and Notify
        /// registers the channel with whatever values they hold on its first call.
        /// </summary>
        Notification ongoingNotification;
        PendingIntent pendingIntent;
        NotificationManager notificationManager = null;
        NotificationChannel notificationChannel;
        string CHANNEL_ID = "";
        string CHANNEL_NAME = "";
        object lockNM = new object();

        /// <summary>
        /// Picks the text by priority: private route, then free trip in FreeLog mode, then the
        /// general status. Notify reuses the foreground notification's ID, so this replaces its
        /// content.
        /// </summary>
        public void SetOnGoingNotification()
        {
            if (pendingIntent == null)
                pendingIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), 0);

            string text = _M.Main.GetRString(Resource.String.status);

            if (PrivateRouteIsOn)
                text = _M.Main.GetRString(Resource.String.freizeit_pr_tr);
            else
                if (_M.Main.SERVICE.GetLogMode() == GpsCollectorService.eLogMode.FreeLog)
                text = _M.Main.GetRString(Resource.String.freetrip);

            Notification.Builder builder = null;

            try
            {
                // The channel constructor is missing on Android versions before 8.0; the catch
                // falls back to the plain constructor, and without any builder no notification is
                // posted.
                builder = new Notification.Builder(this, CHANNEL_ID);
            }
            catch (Exception ex)
            {
                try
                {
                    builder = new Notification.Builder(this);
                }
                catch (Exception ex2)
                {
                    return;
                }
            }

            builder
            .SetOngoing(true)
            .SetContentIntent(pendingIntent)
            .SetContentTitle(CHANNEL_NAME)
            .SetSmallIcon(Resource.Drawable.sniper)
                .SetContentText(text);
            Notify(builder);

        }

        /// <summary>
        /// The double-checked lock creates the manager and channel only once across threads; the
        /// channel is registered only on Android 8.0 or later. Posting under ID 64 replaces any
        /// earlier notification with that ID, including the foreground one.
        /// </summary>
        public Notification Notify(Notification.Builder notificationBuilder)
        {
            if (notificationManager == null)
            {
                lock (lockNM)
                {
                    if (notificationManager == null)
                    {
                        notificationManager = NotificationManager.FromContext(global::Android.App.Application.Context);
                        notificationChannel = new NotificationChannel(CHANNEL_ID, CHANNEL_NAME, NotificationImportance.Low);
                        if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
                            notificationManager.CreateNotificationChannel(notificationChannel);
                    }
                }
            }

            Notification notification = notificationBuilder.Build();
            notificationManager.Notify(64, notification);
            return notification;
        }

        #endregion

        /// <summary>
        /// Init runs first and does nothing when already done or not allowed. Every path returns
        /// Sticky, so Android recreates the service after killing it.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Log.Debug("GpsCollectorService", "***GpsCollectorService OnStartCommand");

            try
            {
                Init();

                CHANNEL_NAME = _M.Main.GetRString(Resource.String.gps);
                CHANNEL_ID = "gccLogger_01";
                Notification.Builder builder = null;

                try
                {
                    builder = new Notification.Builder(this, CHANNEL_ID);
                }
                catch (Exception ex)
                {
                    try
                    {
                        builder = new Notification.Builder(this);
                    }
                    catch (Exception ex2)
                    {
                        return StartCommandResult.Sticky;
                    }
                }

                pendingIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), 0);

                builder.SetOngoing(true)
                   .SetContentIntent(pendingIntent)
                   .SetContentTitle(CHANNEL_NAME)
                   .SetSmallIcon(Resource.Drawable.sniper)
                   .SetWhen((long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds)
                   .SetContentText(_M.Main.GetRString(Resource.String.status));

                this.ongoingNotification = Notify(builder);
                // StartForeground uses the same ID as Notify, so later SetOnGoingNotification
                // calls update this foreground notification.
                this.StartForeground(64, ongoingNotification);


                IsStarted = true;
            }
            catch (Exception ex)
            {
                Log.Debug("GpsCollectorService", "***GpsCollectorService OnStartCommand " + ex.ToString());
            }

            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Runs only while DBengine is null. Opens both engines under the app's personal folder,
        /// moves old configuration tables out of the event engine, and converts older settings keys
        /// to their current form.
        /// </summary>
        private void InitDBreeze()
        {
            if (DBengine == null)
            {
                string storagePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);


                DBengineConfiguration = new DBreezeEngine(System.IO.Path.Combine(storagePath, "dbV1"));
                DBengine = new DBreezeEngine(System.IO.Path.Combine(storagePath, "V1"));

                // if 'c' or 'u' tables are in the main engine - then migrate configuration tables to a separate engine
                if (DBengine.Scheme.IfUserTableExists("u") || DBengine.Scheme.IfUserTableExists("c"))
                {
                    using (var tranOld = DBengine.GetTransaction())
                    using (var tranNew = DBengineConfiguration.GetTransaction())
                    {
                        tranOld.ValuesLazyLoadingIsOn = false;

                        // moving c 
                        foreach (var el1 in tranOld.SelectForward<byte[], byte[]>("c"))
                        {
                            tranNew.Insert<byte[], byte[]>("c", el1.Key, el1.Value);
                        }

                        // moving u
                        foreach (var el1 in tranOld.SelectForward<byte[], byte[]>("u"))
                        {
                            tranNew.Insert<byte[], byte[]>("u", el1.Key, el1.Value);
                        }

                        tranNew.Commit();
                    }

                    DBengine.Scheme.DeleteTable("c"); // from the old base engine the configuration tables will be removed
                    DBengine.Scheme.DeleteTable("u");

                }

                using (Transaction tran = this.DBengineConfiguration.GetTransaction())
                {
                    tran.SynchronizeTables("c");

                    tran.ValuesLazyLoadingIsOn = false;

                    // check the previous version of pairing
                    var prevPairingVersion = tran.Select<string, bool>("c", "BluetoothPairingInUse");
                    if (prevPairingVersion.Exists)
                    {
                        if (prevPairingVersion.Value == true)
                        {
                            tran.Insert<string, int>("c", "LogStartMode", (int)eLogStartMode.BluetoothDevices);
                            this.LogStartMode = eLogStartMode.BluetoothDevices;
                        }
                        tran.RemoveKey<string>("c", "BluetoothPairingInUse");
                    }
                    else
                    {
                        // Only a value above zero is applied; otherwise LogStartMode keeps
                        // MotionSensor.
                        var storedStartMode = tran.Select<string, int>("c", "LogStartMode");
                        if (storedStartMode.Value > 0)
                            this.LogStartMode = (eLogStartMode)storedStartMode.Value;
                    }

                    var storedBluetoothDevices = tran.Select<string, byte[]>("c", "EnabledBluetoothDevices");
                    BluetoothDevice bd = null;
                    if (storedBluetoothDevices.Exists)
                    {
                        this.EnabledBluetoothDevices = ProtobufSerializer.DeserializeProtobuf<List<BluetoothDevice>>(storedBluetoothDevices.Value);
                    }
                    else // upgrading from old one
                    {
                        // The old single pairing address becomes a one-element device list with a
                        // placeholder name, is saved under the new key, and the old key is
                        // removed.
                        var prevPairingAddress = tran.Select<string, string>("c", "BluetoothPairingAddress");
                        if (prevPairingAddress.Exists)
                        {
                            bd = new BluetoothDevice();
                            bd.IsUsed = true;
                            bd.MAC = prevPairingAddress.Value;
                            bd.Name = "???????UNKNOWN???????";
                            this.EnabledBluetoothDevices.Add(bd);

                            tran.Insert<string, byte[]>("c", "EnabledBluetoothDevices", ProtobufSerializer.SerializeProtobuf(this.EnabledBluetoothDevices));
                            tran.RemoveKey<string>("c", "BluetoothPairingAddress");
                        }

                    }

                    
                    var smartGpsOffSetting = tran.Select<string, bool>("c", "UseSmartGpsOffLogic1Minute");
                    if (smartGpsOffSetting.Exists)
                    {
                        this.Accelerometer_UseSmartGPS1minuteOffLogic = false;
                    }


                    // A single commit covers all conversions made in this transaction.
                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// Returns a default GlobalConfiguration when nothing is stored or reading fails; the
        /// caller assigns the result.
        /// </summary>
        public GlobalConfiguration GlobalConfiguration_Load()
        {
            GlobalConfiguration gc = new GlobalConfiguration();

            try
            {
                using (Transaction tran = this.DBengineConfiguration.GetTransaction())
                {
                    tran.ValuesLazyLoadingIsOn = false;

                    var res = tran.Select<string, byte[]>("c", "GlobalConfiguration");
                    if (res.Exists)
                    {
                        gc = ProtobufSerializer.DeserializeProtobuf<GlobalConfiguration>(res.Value);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Debug("GpsCollectorService", "***LoadGlobalConfiguration" + ex.ToString());
            }

            return gc;
        }



        /// <summary>
        /// The in-memory configuration changes only after the commit succeeds; on failure the
        /// argument is still returned but the field keeps its old value.
        /// </summary>
        public GlobalConfiguration GlobalConfiguration_Save(GlobalConfiguration gc)
        {
            try
            {
                using (Transaction tran = this.DBengineConfiguration.GetTransaction())
                {
                    tran.Insert<string, byte[]>("c", "GlobalConfiguration", ProtobufSerializer.SerializeProtobuf(gc));
                    tran.Commit();
                }

                GlobalConfiguration = gc;
            }
            catch (Exception ex)
            {
                Log.Debug("GpsCollectorService", "***SaveGlobalConfiguration" + ex.ToString());
            }

            return gc;
        }

        /// <summary>
        /// Releases the timer, location updates, sensor listener, both engines, the HTTP client and
        /// the connectivity manager; clearing the static IsInited lets the next instance initialize
        /// again.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            Log.Debug("GpsCollectorService", "***GpsCollectorService OnDestroy");

            try
            {
                if (tmr != null)
                {
                    tmr.Stop();
                    tmr.Dispose();
                }

                if (pendingIntent != null)
                    pendingIntent.Dispose();

                if (_locationManager != null)
                {
                    _locationManager.RemoveUpdates(this);
                    _locationManager.Dispose();
                    _locationManager = null;
                }

                _sensorManager.UnregisterListener(this);
                _sensorManager.Dispose();
                _sensorManager = null;

                if (this.DBengine != null)
                    this.DBengine.Dispose();

                if (this.DBengineConfiguration != null)
                    this.DBengineConfiguration.Dispose();

                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }

                if (_connectivitymanager != null)
                {
                    _connectivitymanager.Dispose();
                    _connectivitymanager = null;
                }

                IsStarted = false;
                IsInited = false;
            }
            catch (Exception ex)
            {
                Log.Debug("GpsCollectorService", "***GpsCollectorService OnDestroy ");
            }
        }

        /// <summary>
        /// Counts GPS stops caused by the false-start check; shown in the visual statistic.
        /// </summary>
        int offByFix = 0;
        /// <summary>
        /// Reset on each GPS start, so the false-start check runs at most once per start.
        /// </summary>
        bool falseStartChecked = false;
        /// <summary>
        /// Runs after each upload attempt on the timer. FreeLog keeps GPS on; in Bluetooth and
        /// power modes GPS stops once the trigger is gone; in MotionSensor mode GPS stops after 3
        /// minutes without a stored row, or earlier when the false-start check finds the device has
        /// not moved.
        /// </summary>
        private void CheckGpsAcquisition()
        {
            try
            {
                if (!GpsIsOn)
                    return;

                if (LogMode == eLogMode.FreeLog)
                    return; // if user moves along the town, then GPS should be alway ON

                switch(LogStartMode)
                {
                    case eLogStartMode.BluetoothDevices:
                        if (!BluetoothIsON)
                            StopGpsAcquisition(); // because if device is disconnected from OBD2, then NO #LogBook is needed
                        break;
                    case eLogStartMode.PowerCharger:
                        if (!_M.Main.IsDeviceConnectedToPower())
                            StopGpsAcquisition();
                        break;
                    case eLogStartMode.MotionSensor:
                        // stop GPS in 3 minutes once moving stops
                        DateTime n = DateTime.Now;
                        // lastStoredLocationTime is reset on GPS start, so a start with no stored
                        // rows stops 3 minutes after starting.
                        if (n.Subtract(this.lastStoredLocationTime).TotalMinutes >= 3)
                        {
                            StopGpsAcquisition();
                            return;
                        }

                        // Example: GPS starts at 12:00:00 and the last row was stored at 12:00:05.
                        // A tick at 12:01:00 is 60 s after start, inside the 50 to 120 s window,
                        // and 55 s after that row, so the check runs.
                        if (!falseStartChecked)
                        {
                            if (n.Subtract(this.FixedTimeOfGpsStart).TotalSeconds >= 50)
                            {
                                // 50 + 70 = 120 s, so the window lasts 70 s, about seven timer
                                // ticks.
                                if (n.Subtract(this.FixedTimeOfGpsStart).TotalSeconds < 50 + 70)
                                {
                                    if (n.Subtract(lastStoredLocationTime).TotalSeconds >= 50)
                                    {
                                        // The flag is set before the null check, so a missing
                                        // location still uses up the single check for this start.
                                        falseStartChecked = true;
                                        
                                        if (IndependentLocation == null || LastStoredPositionEvent == null)
                                            return;

                                        float[] distance = new float[1];
                                        Location.DistanceBetween(IndependentLocation.Lat, IndependentLocation.Lon,
                                                                LastStoredPositionEvent.Lat, LastStoredPositionEvent.Lon,
                                                                distance);

                                        // Under 10 m between the newest fix and the last stored
                                        // row counts as no real movement.
                                        if (distance[0] < 10)
                                        {
                                            offByFix++;
                                            StopGpsAcquisition();
                                        }

                                        return;
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                
            }
        }



        /// <summary>
        /// GpsAlarmService.wl is released whether or not motion was found.
        /// </summary>
        public void MotionDetectionIsFinished(bool motionIsDetected)
        {
            if (motionIsDetected)
                StartGpsAcquisition();

            GpsAlarmService.wl.Release();
        }

        /// <summary>
        /// Applies the current LogStartMode to decide whether GPS starts. Every branch releases
        /// GpsAlarmService.wl before returning, except when motion detection starts; then
        /// MotionDetectionIsFinished releases it.
        /// </summary>
        public void RaiseMotionCheckAlarm()
        {
            try
            {
                switch (LogStartMode)
                {
                    case eLogStartMode.BluetoothDevices:

                        // check if bluetooth headset is connected                  

                        foreach (Android.Bluetooth.BluetoothDevice connectedDevice in _bluetoothHeadSetProxy.ConnectedDevices)
                        {
                            foreach (BluetoothDevice enabledDevice in EnabledBluetoothDevices)
                            {
                                // Addresses are compared case-insensitively; the first connected
                                // device that matches an enabled one switches to LogBook and
                                // starts GPS.
                                if (connectedDevice.Address.Equals(enabledDevice.MAC, StringComparison.OrdinalIgnoreCase))
                                {
                                    BluetoothIsON = true;
                                    EnabledBluetoothMAC = enabledDevice.MAC;
                                    LogMode = eLogMode.LogBook;
                                    StartGpsAcquisition();
                                    GpsAlarmService.wl.Release();
                                    return;
                                }
                            }
                        }

                        // if not true then
                        BluetoothIsON = false;
                        // No match found: the headset trigger is cleared before deciding whether
                        // GPS must stop.
                        EnabledBluetoothMAC = string.Empty;

                        if (LogMode == eLogMode.FreeLog)
                        {
                            GpsAlarmService.wl.Release(); // free log mode is ON
                            return;
                        }

                        if (IndependentLocation != null) // this means the Gps is on and it has to be switched off
                        {
                            StopGpsAcquisition();
                        }

                        GpsAlarmService.wl.Release();
                        return;

                    case eLogStartMode.PowerCharger:

                        BluetoothIsON = false;

                        // Connected power forces LogBook mode and starts GPS; without power
                        // nothing changes here, and the timer's CheckGpsAcquisition stops GPS.
                        if (_M.Main.IsDeviceConnectedToPower())
                        {
                            LogMode = eLogMode.LogBook;
                            StartGpsAcquisition();
                        }

                        GpsAlarmService.wl.Release();
                        return;

                    case eLogStartMode.MotionSensor:

                        BluetoothIsON = false;

                        if (LogMode == eLogMode.FreeLog)
                        {
                            GpsAlarmService.wl.Release(); // free log mode is ON
                            return;
                        }

                        // No profile, GPS already on, or a stop less than 5 s ago ends the check
                        // without sampling motion.
                        if (UserProfile == null || GpsIsOn || (DateTime.Now.Subtract(FixedTimeOfGpsStop).TotalSeconds) < 5) // if less than 5 seconds - wait that it starts...
                        {
                            GpsAlarmService.wl.Release();
                            return;
                        }

                        MotionDetector.StartDetectMotion();
                        return;

                    case eLogStartMode.EachXminutes:
                        BluetoothIsON = false;

                        // Within 3 minutes of the last start GPS stops; otherwise it starts and
                        // the time is stamped. Example: started at 10:00 UTC, an alarm at 10:02
                        // stops it, and an alarm at 10:04 starts it again.
                        if (UserProfile == null || (DateTime.UtcNow.Subtract(LastEachXminLog).TotalMinutes < 3))
                        {
                            StopGpsAcquisition();
                        }
                        else
                        {
                            StartGpsAcquisition();
                            LastEachXminLog = DateTime.UtcNow;
                        }

                        GpsAlarmService.wl.Release();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Every path releases the lock as its last step, so a throw comes before it.
                GpsAlarmService.wl.Release();
            }
        }

        
        /// <summary>
        /// Returns at once while GPS is on. Saves the latest fix as the movement start, asks for
        /// updates and resets the timing fields the stop checks use.
        /// </summary>
        public void StartGpsAcquisition()
        {
            if (GpsIsOn)
                return;

            try
            {

                // save the last position before start - to fix movement started
                if (IndependentLocation != null)
                {
                    // IndependentLocation itself, not a copy, gets the new udt. Backdating by 5 s
                    // places the start row before the first new fix.
                    IndependentLocation.udt = DateTime.UtcNow.Subtract(new TimeSpan(0, 0, 5)); // move it 5 seconds earlier
                    this.SaveLogBookPosition(IndependentLocation);
                }


                Criteria locationCrit = new Criteria();
                locationCrit.Accuracy = Accuracy.Fine;
                locationCrit.PowerRequirement = Power.NoRequirement;
                // The best provider is looked up only for display; updates are requested from the
                // GPS provider explicitly.
                _locProvider = _locationManager.GetBestProvider(locationCrit, true);

                // At most one update per 1000 ms and per 5 m of movement, delivered on the main
                // looper.
                _locationManager.RequestLocationUpdates(LocationManager.GpsProvider,
                    1000, 5f, this, Looper.MainLooper);

                // Resetting this makes the 3-minute no-data stop count from the start.
                lastStoredLocationTime = DateTime.Now;

                FixedTimeOfGpsStart = DateTime.Now;
                falseStartChecked = false;

                GpsIsOn = true;

                playGpsOn = true;

                _player = MediaPlayer.Create(this, Resource.Raw.gps_on);
                if (GlobalConfiguration.PlayGpsOnSound)
                    _player.Start();
                playGpsOn = null;
            }
            catch (Exception ex)
            {
                // The exception text goes into _locProvider so the visual statistic shows why
                // starting failed.
                _locProvider = ex.ToString();
            }

        }

        /// <summary>
        /// Plain flag that gates StartGpsAcquisition and StopGpsAcquisition; it is set only after
        /// the location request succeeds.
        /// </summary>
        private bool GpsIsOn = false;
        /// <summary>
        /// Removes updates first, then writes a held LogBook point as the end of the movement, and
        /// stamps the stop time for the 5-second guard in RaiseMotionCheckAlarm.
        /// </summary>
        public void StopGpsAcquisition()
        {
            if (!GpsIsOn)
                return;

            try
            {
                _locationManager.RemoveUpdates(this);

                // save last position
                if (LogMode == eLogMode.LogBook && LastHighSpeedPosition_LogBook != null)
                {
                    this.SaveLogBookPosition(LastHighSpeedPosition_LogBook);
                    LastHighSpeedPosition_LogBook = null;
                }

                GpsIsOn = false;

                playGpsOn = false;
                FixedTimeOfGpsStop = DateTime.Now;

                _player = MediaPlayer.Create(this, Resource.Raw.gps_off);
                if (GlobalConfiguration.PlayGpsOnSound)
                    _player.Start();
                playGpsOn = null;
            }
            catch (Exception ex) { }
        }


        private void PlayGpsSound()
        {
            try
            {
                if (playGpsOn == null)
                    return;

                if (playGpsOn == true)
                {
                    _player = MediaPlayer.Create(this, Resource.Raw.gps_on2);
                }
                else
                {
                    _player = MediaPlayer.Create(this, Resource.Raw.gps_off2);
                }

                playGpsOn = null;

                if (GlobalConfiguration.PlayGpsOnSound)
                    _player.Start();
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Guard for Tmr_Elapsed; System.Timers.Timer raises Elapsed on pool threads even while an
        /// earlier handler still runs.
        /// </summary>
        object lock_tmr = new object();
        bool tmr_inside = false;
        /// <summary>
        /// Events are sent to server each 10 seconds
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tmr_Elapsed(object sender, ElapsedEventArgs e)
        {
            // An overlapping tick returns at once instead of waiting.
            lock (lock_tmr)
            {
                if (tmr_inside)
                {
                    return;
                }

                tmr_inside = true;
            }

            try
            {
                // The returned Task is not awaited, so the guard covers only its part up to the
                // first await; inSend in SendEventsToServer keeps uploads from overlapping.
                SendEventsToServer();

                CheckGpsAcquisition();
            }
            catch (Exception ex)
            {
                Log.Debug("GpsCollectorService.tmr_Elapsed", "Error: " + ex.ToString());
            }

            lock (lock_tmr)
                tmr_inside = false;
        }
        
        /// <summary>
        /// True only when an active network exists and is connected.
        /// </summary>
        public bool IsOnline()
        {
            NetworkInfo networkInfo = _connectivitymanager?.ActiveNetworkInfo;
            if ((networkInfo != null) && networkInfo.IsConnected)
            {
                return true;
            }

            return false;
        }

        bool inSend = false;
        object lock_inSend = new object();
        /// <summary>
        /// Called from the 10-second timer and from ChangeProfile. The inSend flag makes
        /// overlapping calls return at once, so at most one upload runs at a time. Every return
        /// path after the flag is set must clear it again, unless the profile changed meanwhile:
        /// ChangeProfile cleared it then for the new profile's upload.
        /// </summary>
        private async Task SendEventsToServer()
        {
            // The profile is captured so the end of the method can tell whether ChangeProfile ran
            // during the upload.
            UserProfile profile = UserProfile;
            try
            {
                if (UserProfile == null)
                    return;

                lock (lock_inSend)
                {
                    if (inSend)
                        return;

                    inSend = true;
                }

                this.STAT_LAST_SEND_TRY = DateTime.Now;

                if (!IsOnline())
                {
                    STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.nonetwork);
                    SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "] Network unavailable";
                    lock (lock_inSend)
                        inSend = false;

                    return;
                }


                // WTA rows go only after the position upload succeeded or had nothing to send.
                if (await SendPositionEvents())
                {
                    await SendWTAEvents();
                }
            }
            catch (Exception ex)
            {
                // Any exception replaces the HTTP client with a new one built from the current
                // profile.
                httpClient = new YadroHttpClient(UserProfile.YadroServerHttpString, UserProfile.Login, UserProfile.Password);
                STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.sending_error) + " [8]";
                SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "] [ERROR]";
                Log.Debug("GpsCollectorService.SendEventsToServer", "Error: " + ex.ToString());
            }

            if (profile == UserProfile)
                lock (lock_inSend)
                    inSend = false;
        }

        // returns false - if it has server error
        private async Task<bool> SendPositionEvents()
        {
            // The profile is captured to detect a profile change while awaiting the server.
            UserProfile profile = UserProfile;
            lock (lock_lastInsertedEventTime)
            {
                // With the cursor at or past the newest stored key there is nothing to read.
                if (lastSentPositionEventDate >= lastInsertedPositionEventTime)
                {
                    STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.nothingtosend);
                    SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "] Nothing to send";
                    return true; // nothing to send, stop
                }
            }

            
            List<byte[]> pEvents = new List<byte[]>();
            DateTime lastDt = DateTime.MinValue;
            byte[] cEvent = null;
            int totalSize = 0;

            // at most 100 rows and 1,900,000 bytes per batch

            using (Transaction tran = this.DBengine.GetTransaction())
            {
                // Reads at most 100 rows after the cursor and stops before the batch passes
                // 1,900,000 bytes. Example: rows of 800,000, 900,000 and 400,000 bytes give a
                // batch of the first two (1,700,000), since the third would reach 2,100,000;
                // lastDt is then the second row's key.
                foreach (var el in tran.SelectForwardStartFrom<DateTime, byte[]>("p" + UserProfile.ProfileId, lastSentPositionEventDate, false).Take(100))
                {
                    cEvent = el.Value;
                    if (cEvent.LongLength <= 1900000)
                    {
                        if (totalSize + cEvent.Length > 1900000)
                        {
                            break;
                        }
                        else
                        {
                            totalSize = totalSize + cEvent.Length;

                            pEvents.Add(cEvent);
                            lastDt = el.Key;
                        }
                    }
                    else
                    {
                        // event is too long to be sent at one time, not supported 
                        // Should never happen
                    }
                }
            }
            if (pEvents.Count() > 0)
            {
                STAT_SEND_SRV_MSG = String.Format(this.Resources.GetString(Resource.String.sendingevents), pEvents.Count(), totalSize) ;
                SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "] sending " + pEvents.Count.ToString() + " [" + totalSize.ToString() + " B]";

                // A null HttpRequest means no authorised request could be built; Error tells wrong
                // credentials from other failures.
                var req = await httpClient.GetAuthorisedRequest(System.Net.Http.HttpMethod.Post, "/modules.http.GM_PersonalDevice/gccloggerpositions");
                if (req.HttpRequest == null)
                {
                    if (req.Error == "CREDENTIALS_WRONG")
                    {
                        WRONG_CREDENTIALS = true;
                        STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.wusernamepa);
                    }
                    else
                    {
                        STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.nonetwork);
                    }
                    return false;
                }

                WRONG_CREDENTIALS = false;

                // The rows are already serialized PositionEvents, so the body is a protobuf list
                // of their unchanged bytes.
                req.HttpRequest.Content = new System.Net.Http.ByteArrayContent(ProtobufSerializer.SerializeProtobuf(pEvents));
                var resp = await httpClient.SendAsync(req.HttpRequest);
                req.HttpRequest.Dispose();

                if (resp == null)
                {
                    STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.sending_error) + " [1]";
                    SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "] send error [1]";
                    return false;
                }

                if (resp.Content == null)
                {
                    resp.Dispose();

                    STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.sending_error) + " [2]";
                    SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "] send error [2]";
                    return false;
                }


                string res = await resp.Content.ReadAsStringAsync();
                resp.Dispose();

                // After a profile change during the send the cursor belongs to the new profile.
                if (profile != UserProfile)
                    return false;

                // Only OK moves the cursor. It is committed to the configuration engine before the
                // field changes, so a restart resumes from the same row.
                if (res == "OK")
                {
                    using (var tran = this.DBengineConfiguration.GetTransaction())
                    {
                        tran.Insert<string, DateTime>("c", "LastSentPositionDate" + UserProfile.ProfileId, lastDt);
                        tran.Commit();
                    }
                    lastSentPositionEventDate = lastDt;
                    this.TotalSentEventsQuantityPerProfile = this.TotalSentEventsQuantityPerProfile + pEvents.Count();
                    this.TotalSendBytes = this.TotalSendBytes + totalSize;

                    STAT_SEND_SRV_MSG = String.Format(this.Resources.GetString(Resource.String.sentevents), pEvents.Count(), totalSize);
                    SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "] sent " + pEvents.Count.ToString() + " [" + totalSize.ToString() + " B]";
                }
                else
                {
                    // The cursor stays put, so the same batch is sent again on a later tick.
                    HandleBadAnswersFromServer(res);
                    return false;
                }
            }

            // should be sent anyway
            return true;
        }

        /// <summary>
        /// Sends up to 400 WTA rows after lastSentWtaEventDate. An answer other than OK leaves the
        /// cursor, so the same rows are read again on the next send; false comes only from request
        /// or response failures or a profile change.
        /// </summary>
        private async Task<bool> SendWTAEvents()
        {
            UserProfile profile = UserProfile;
            List<byte[]> wtaEvents = new List<byte[]>();
            DateTime lastDt = DateTime.MinValue;

            using (Transaction tran = this.DBengine.GetTransaction())
            {
                foreach (var el in tran.SelectForwardStartFrom<DateTime, byte[]>("wta" + UserProfile.ProfileId, lastSentWtaEventDate, false).Take(400))
                {
                        wtaEvents.Add(el.Value);
                        lastDt = el.Key;
                }
            }

            // No pending rows counts as success.
            if (wtaEvents.Count() < 1)
                return true;

            var req = await httpClient.GetAuthorisedRequest(System.Net.Http.HttpMethod.Post, "/modules.http.GM_WTA/gccloggerwta");
            if (req.HttpRequest == null)
            {
                if (req.Error == "CREDENTIALS_WRONG")
                    WRONG_CREDENTIALS = true;

                return false;
            }

            WRONG_CREDENTIALS = false;

            req.HttpRequest.Content = new System.Net.Http.ByteArrayContent(ProtobufSerializer.SerializeProtobuf(wtaEvents));
            var resp = await httpClient.SendAsync(req.HttpRequest);
            req.HttpRequest.Dispose();

            if (resp == null || resp.Content == null)
                return false;
      

            string res = await resp.Content.ReadAsStringAsync();
            resp.Dispose();
      
            if (profile != UserProfile)
                return false;

            if (res == "OK")
            {
          

                using (var tran = this.DBengineConfiguration.GetTransaction())
                {
                    tran.Insert<string, DateTime>("c", "LastSentWtaStamp" + UserProfile.ProfileId, lastDt);
                    tran.Commit();
                }
                lastSentWtaEventDate = lastDt;
            }
            
            // should be sent anyway
            return true;
        }

        // process answers from the server
        private void HandleBadAnswersFromServer(string res)
        {
            if (res == "AUTH IS WRONG")
            {
                STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.sending_error) + " [7]";
                SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") +"] [ERR: 0] Authentication data is wrong.";
                httpClient.ForceAuthorisation();
            }
            else
            if (res == "SERVER_ERROR_1")
            {
                STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.sending_error) + " [3]";
                SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") +"] [ERR: 1]";
                httpClient.ForceAuthorisation();
            }
            else
            if (res == "SERVER_ERROR_2")
            {
                STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.sending_error) + " [4]";
                SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "] [ERR: 2]";
                httpClient.ForceAuthorisation();
            }
            else
            if (res == "SERVER_ERROR_GA_CREATE_FAILED")
            {
                STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.sending_error) + " [5]";
                SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "] [ERR: 3] Will be resent.";
                httpClient.ForceAuthorisation();
            }
            else
            {
                STAT_SEND_SRV_MSG = this.Resources.GetString(Resource.String.sending_error) + " [6]";
                SendStatistic = "[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") +"] [ERROR] Unknown answer: " + res;
            }


        }

        /// <summary>
        /// eventType and 'evt' are set from other thread
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="evt"></param>
        public bool SaveEvent(string eventType, byte[] evt)
        {

            // A copy of the latest fix, so the timestamp and event fields set here don't stay on
            // IndependentLocation (a later GPS start saves that one again).
            PositionEvent pe = IndependentLocation == null ? null : ProtobufSerializer.DeserializeProtobuf<PositionEvent>(ProtobufSerializer.SerializeProtobuf(IndependentLocation));

            // Without any fix nothing is saved and false is returned.
            if (pe == null)
                return false;

            // The row is keyed by the save time, not by the fix time.
            pe.udt = DateTime.UtcNow;

            // An empty event type stores a plain position, as ChangeProfile does on every profile
            // change.
            if (eventType!=string.Empty)
            {
                pe.EventType = eventType;
                pe.Event = evt;
            }

            return SaveLocationDB(pe);
        }

        
        /// <summary>
        /// With UseWTA on in LogBook mode, positions are stored only while the latest WTA event is
        /// on; FreeLog and SaveEvent rows are not gated.
        /// </summary>
        private void SaveLogBookPosition(PositionEvent pe)
        {
            // check if WTA is on and should byte send to epos
            if (UseWTA && LogMode == eLogMode.LogBook && LatestWtaEvent.IsOn == false)
                return;

            SaveLocationDB(pe);
        }

        /// <summary>
        /// Writes one row into "p"+ProfileId under a unique ascending UTC key and returns whether
        /// it was stored; false without a profile or on error.
        /// </summary>
        private bool SaveLocationDB(PositionEvent pe)
        {
            if (UserProfile == null)
                return false;


            try
            {

                lock (lock_lastInsertedEventTime)
                {
                    // Two saves in the same tick would share a DateTime key and the second Insert
                    // would overwrite the first; an earlier timestamp would land behind the upload
                    // cursor. Shifting to 1 ms past the previous key keeps both rows, e.g.
                    // 12:00:00.000 twice becomes 12:00:00.000 and 12:00:00.001.
                    if (lastInsertedPositionEventTime >= pe.udt)
                        pe.udt = lastInsertedPositionEventTime.AddMilliseconds(1);

                    this.lastInsertedPositionEventTime = pe.udt;

                    // The false-start check compares the current fix against this row.
                    LastStoredPositionEvent = pe;

                    lastStoredLocationTime = DateTime.Now;
                }

                int added = 0;
                using (Transaction tran = this.DBengine.GetTransaction())
                {
                    // The business type comes from the mode at save time, so a LogMode switch tags
                    // later rows differently. In Bluetooth start mode the matched MAC goes into
                    // BluetoothDeviceName.
                    switch (LogMode)
                    {
                        case eLogMode.LogBook:
                            pe.TroBusinessType = PositionEvent.eTroBusinessType.FAHRTENBUCH;
                            if (LogStartMode == eLogStartMode.BluetoothDevices)
                            {
                                if (EnabledBluetoothDevices.Count()>0)
                                    pe.BluetoothDeviceName = EnabledBluetoothMAC;
                            }
                            break;
                        case eLogMode.FreeLog:
                            pe.TroBusinessType = PositionEvent.eTroBusinessType.FREIZEIT;
                            break;
                    }

                    tran.Insert<DateTime, byte[]>("p" + UserProfile.ProfileId, pe.udt, ProtobufSerializer.SerializeProtobuf(pe));
                    added++;
                    tran.Commit();
                }

                lock (lock_insertedPositionEvents)
                {
                    this.totalInsertedPositionEvents = this.totalInsertedPositionEvents + added;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Debug("GpsCollectorService.SaveLocationDB", "Error: " + ex.ToString());
                return false;
            }
        }
        
        /// <summary>
        /// Builds a PositionEvent from each fix with accuracy and makes it the current location.
        /// The fix is stored only when it moved at least the profile's minimum distance from the
        /// last accepted point and passes the speed rules; shorter moves only update the held
        /// LogBook point.
        /// </summary>
        private void LocationChanged(Location location)
        {
            if (UserProfile == null)
                return;

            try

            {
                if (_locationManager == null || location == null || !location.HasAccuracy)
                    return;


                PositionEvent pe = null;

                lock (lock_currentLocation)
                {
                    this.CurrentLocation = location;

                    pe = new PositionEvent()
                    {
                        Lat = location.Latitude,
                        Lon = location.Longitude,
                        Provider = LocationManager.GpsProvider,
                        Bearing = location.HasBearing ? location.Bearing : (float?)null,
                        Speed = location.HasSpeed ? location.Speed * 1.9438444f : (float?)null, // m/s into knots (1.9438444)
                        Altitude = location.HasAltitude ? location.Altitude : (double?)null,
                        Accuracy = location.HasAccuracy ? location.Accuracy : (float?)null,
                        udt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(location.Time),
                        PrivatePosition = PrivateRouteIsOn
                    };

                    // Set for every accepted-accuracy fix before filtering, so SaveEvent and the
                    // display use the newest fix even when it is not stored.
                    this.IndependentLocation = pe;

                    // The first fix becomes the reference and is stored unless LogEventsOnly is
                    // set.
                    if (lastAcceptedPosition == null)
                    {
                        lastAcceptedPosition = pe;
                    }
                    else
                    {
                        // check if movement was more than m
                        float[] distance = new float[1];

                        Location.DistanceBetween(lastAcceptedPosition.Lat, lastAcceptedPosition.Lon,
                                                 pe.Lat, pe.Lon,
                                                 distance);

                        // The with-bearing interval applies unless both fixes have a bearing and
                        // turned no more than LogBearing degrees. Example: LogBearing 15 with
                        // bearings 80° and 100° gives 20°, so the with-bearing interval stays.
                        int minDistance = UserProfile.LogIntervalWithBearing;
                        int deg = 0;

                        if (lastAcceptedPosition.Bearing != null && pe.Bearing != null)
                        {
                            // The smaller angle between both bearings, so 350° and 10° are 20°
                            // apart and 90° and 270° are 180° apart.
                            float bear1 = (float)lastAcceptedPosition.Bearing;
                            float bear2 = (float)pe.Bearing;

                            deg = System.Convert.ToInt32(Math.Abs(bear2 - bear1));
                            if (deg > 180) deg = 360 - deg;

                            if (deg <= UserProfile.LogBearing)
                            {
                                minDistance = UserProfile.LogIntervalStraight;
                            }
                            
                            else
                                minDistance = UserProfile.LogIntervalWithBearing;

                        }

                        if (distance[0] >= minDistance)
                        {
                            // Below 1 knot, or with no speed, the point is not stored and
                            // lastAcceptedPosition is not moved. The last held moving point, if any, is
                            // flushed instead, so a stop is recorded once at its last moving
                            // position.
                            if (LogMode == eLogMode.LogBook && (pe.Speed == null || pe.Speed < 1))
                            {
                                if (LastHighSpeedPosition_LogBook != null)
                                {
                                    SaveLogBookPosition(LastHighSpeedPosition_LogBook);
                                    LastHighSpeedPosition_LogBook = null;
                                }

                                return; // analysis should be based on distance calculations
                            }

                            // In FreeLog a slow or speedless fix is not stored and the reference
                            // does not move.
                            if (this.LogMode == eLogMode.FreeLog && (pe.Speed == null || pe.Speed < 1)) // switching off unclear if free log mode
                            {
                                return; // save the next event
                            }

                            // The reference moves only to fixes that will be stored next.
                            lastAcceptedPosition = pe;

                        }
                        else
                        {
                            // Only a fix that reports speed is held for a later write.
                            if (LogMode == eLogMode.LogBook && pe.Speed != null)
                            {
                                LastHighSpeedPosition_LogBook = pe;
                            }


                            return;
                        }
                    }
                }

                // With LogEventsOnly set, accepted fixes only advance lastAcceptedPosition. Rows are
                // then written only through SaveEvent.
                if (!UserProfile.LogEventsOnly) // to save it by DISTANCE not the Event
                {
                    // The held point is dropped because the accepted fix is newer and is stored
                    // now.
                    LastHighSpeedPosition_LogBook = null;
                    this.SaveLogBookPosition(pe);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("GpsCollectorService", "***GpsCollectorService OnLocationChanged " + ex.ToString());
            }
        }

        public void OnLocationChanged(Location location)
        {
            // The listener callback only forwards; all checks live in LocationChanged.
            LocationChanged(location);
        }

        public void OnProviderDisabled(string provider)
        {
        }
        public void OnProviderEnabled(string provider)
        {

        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }
    }
}
