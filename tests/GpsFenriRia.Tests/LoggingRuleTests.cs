/*
 * Tests the position logging and upload rules on a GpsCollectorService created directly in the
 * test process, with a DBreeze database in a temporary folder. Set, Get and Call reach its
 * non-public fields and methods by reflection, Fix feeds built fixes through OnLocationChanged,
 * and Rows reads the stored rows back from table p1 in key order. Uploads go either to an address
 * where nothing answers or to a local HttpListener whose answers the test holds back. The
 * AppStatics collection keeps these tests from running at the same time as the other tests in it.
 */
using System.Reflection;
using Android.Locations;
using DBreeze;
using GM_PersonalDevice;
using GM_PersonalDevice.App;
using WSN.Xamarin.Common;
using Xunit;

namespace GpsFenriRia.Tests
{
    // The logging and upload rules on a GpsCollectorService built in the test process: the location
    // filter, the row-key shift, the upload batch and the server's error answers.
    [Collection("AppStatics")]
    public class LoggingRuleTests : IDisposable
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own service, folder
        /// and database.
        /// </summary>
        readonly GpsCollectorService service = new GpsCollectorService();
        readonly string folder = Directory.CreateTempSubdirectory("rules-").FullName;

        public LoggingRuleTests()
        {
            service.DBengine = new DBreezeEngine(folder);
            // ProfileId 1 is why rows land in table p1; the two intervals and the bearing give the
            // distances named in the first test.
            service.UserProfile = new UserProfile { ProfileId = 1, LogIntervalStraight = 300, LogIntervalWithBearing = 5, LogBearing = 10 };
            Set("_locationManager", Activator.CreateInstance(typeof(LocationManager), true));
            // Nothing answers at this address, so uploads fail as network errors.
            Set("httpClient", new YadroHttpClient("http://127.0.0.1:9", "max@example.com", "secret"));
        }

        public void Dispose()
        {
            service.DBengine.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// All three helpers look up non-public instance members of GpsCollectorService by name.
        /// </summary>
        void Set(string field, object value) => typeof(GpsCollectorService).GetField(field, Private).SetValue(service, value);
        T Get<T>(string field) => (T)typeof(GpsCollectorService).GetField(field, Private).GetValue(service);
        object Call(string method, params object[] args) => typeof(GpsCollectorService).GetMethod(method, Private).Invoke(service, args);

        /// <summary>A fix at lat 52.5 and the given longitude; speed in m/s, null for none.</summary>
        void Fix(double lon, float? speed, float bearing)
        {
            // The Location is made through its non-public constructor and filled through its
            // property setters.
            var l = (Location)Activator.CreateInstance(typeof(Location), true);
            // Latitude stays 52.5 so that steps in longitude give fixed distances; HasSpeed
            // follows whether a speed was given.
            foreach (var (name, value) in new (string, object)[] { ("Latitude", 52.5), ("Longitude", lon), ("HasAccuracy", true), ("Accuracy", 5f),
                ("HasBearing", true), ("Bearing", bearing), ("HasSpeed", speed != null), ("Speed", speed ?? 0f),
                ("Time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) })
                typeof(Location).GetProperty(name).SetValue(l, value);
            service.OnLocationChanged(l);
            // The pause gives consecutive fixes different millisecond times.
            Thread.Sleep(2);
        }

        List<PositionEvent> Rows()
        {
            using var tran = service.DBengine.GetTransaction();
            // Keys are DateTime, so a forward select returns rows oldest first; values are
            // protobuf-encoded PositionEvent rows.
            return tran.SelectForward<DateTime, byte[]>("p1").Select(r => RensaRel.Serialization.ProtobufSerializer.DeserializeProtobuf<PositionEvent>(r.Value)).ToList();
        }

        /// <summary>
        /// Invariant culture keeps the decimal point on any machine; F marks a row logged as
        /// FREIZEIT.
        /// </summary>
        static string Lons(IEnumerable<PositionEvent> rows) => string.Join(" ", rows.Select(r => r.Lon.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture) + (r.TroBusinessType == PositionEvent.eTroBusinessType.FREIZEIT ? "F" : "")));

        [Fact]
        public void LocationFilterKeepsFarTurnedMovingFixesAndFlushesHeldOne()
        {
            // At lat 52.5, 0.001° of longitude is 68 m; straight on (<= 10°) needs 300 m, a turn 5 m.
            Fix(13.4000, 10, 90);   // first fix: stored
            Fix(13.4040, 10, 95);   // 271 m, 5°: held
            Fix(13.4050, 10, 90);   // 338 m: stored
            Fix(13.4051, 10, 270);  // 7 m, turned back (180°): stored
            Fix(13.4052, 10, 10);   // 7 m, 100°: stored
            Fix(13.4053, 10, 350);  // 7 m, 20° across north: stored
            Fix(13.4054, 10, 355);  // 7 m, 5°: held
            Fix(13.4150, 0.3f, 355);// 657 m but slower than 1 knot: not stored, the held fix is
            Fix(13.4160, null, 355);// no speed: not stored
            // 13.4040 is missing because the farther fix at 13.4050 was stored after it was held,
            // while 13.4054, held until the slow fix came, was written then.
            Assert.Equal("13.4000 13.4050 13.4051 13.4052 13.4053 13.4054", Lons(Rows()));

            // Free log: fixes far enough apart with speed are stored as FREIZEIT, nothing is held.
            service.LogMode = GpsCollectorService.eLogMode.FreeLog;
            Fix(13.4080, 10, 355);  // 183 m from the last stored one: not stored
            Fix(13.4110, 10, 355);  // 386 m: stored
            Fix(13.4160, 0.3f, 355);// 338 m but slower than 1 knot: not stored
            // The six rows of the first part are skipped; distances here count from 13.4054, the
            // last stored row.
            Assert.Equal("13.4110F", Lons(Rows().Skip(6)));

            // Logbook with work time on but switched off: rows are dropped.
            service.LogMode = GpsCollectorService.eLogMode.LogBook;
            service.UseWTA = true;
            Fix(13.4200, 10, 355);
            // Still seven rows: six from the logbook part and one from free log.
            Assert.Equal(7, Rows().Count);
        }

        [Fact]
        public void SaveLocationDBKeepsKeysRising()
        {
            var t = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            foreach (DateTime udt in new[] { t, t, t.AddSeconds(-5), t.AddSeconds(1) })
                Assert.True((bool)Call("SaveLocationDB", new PositionEvent { Lat = 52.5, Lon = 13.4, udt = udt }));
            using var tran = service.DBengine.GetTransaction();
            // A duplicate or earlier time is moved 1 ms past the last key: t, t, t-5s become t,
            // t+1ms, t+2ms, and t+1s is already larger, so it is kept.
            Assert.Equal(new[] { t, t.AddMilliseconds(1), t.AddMilliseconds(2), t.AddSeconds(1) },
                tran.SelectForward<DateTime, byte[]>("p1").Select(r => r.Key).ToArray());
        }

        [Fact]
        public void SendPositionEventsTakesAtMost100RowsAnd1900000Bytes()
        {
            // The server can't be reached, so each call builds its first batch again.
            string Batch()
            {
                // Task.Run unwraps the returned Task<bool>, so Wait lasts until the whole attempt
                // ends; the batch text follows the first "] " in SendStatistic.
                Task.Run(() => (Task<bool>)Call("SendPositionEvents")).Wait();
                return Get<string>("SendStatistic").Split("] ")[1];
            }
            var t = DateTime.UtcNow;
            // Each row is one second after the last, so keys rise; the event bytes set the row's
            // size.
            void Save(int eventBytes) { t = t.AddSeconds(1); Call("SaveLocationDB", new PositionEvent { udt = t, Event = new byte[eventBytes] }); }

            for (int i = 0; i < 150; i++)
                Save(10);
            // 150 rows exist, but one batch takes 100.
            Assert.Matches("^sending 100 \\[", Batch());
            Assert.Equal("Network unavailable", Get<string>("STAT_SEND_SRV_MSG"));
            // A failed send leaves the last-sent date unchanged, so the same rows are picked
            // again.
            Assert.Equal(DateTime.MinValue, Get<DateTime>("lastSentPositionEventDate"));

            // Marking every row so far as sent leaves only the next four rows.
            Set("lastSentPositionEventDate", t);
            Save(2000000);          // larger than a batch can be: skipped
            Save(800000);
            Save(800000);
            Save(400000);
            // The 2,000,000-byte row never fits and is passed over; 800,000 + 800,000 gives
            // 1,600,000 bytes plus under a hundred of encoding, and adding 400,000 would pass
            // 1,900,000, so the batch holds two rows.
            Assert.Matches("^sending 2 \\[16000\\d\\d B\\]$", Batch());
        }

        [Fact]
        public void UploadAnsweredAfterAProfileChangeLeavesTheNewProfileAlone()
        {
            // A server that signs in at once and answers "OK" to the rows once released.
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Binding port 0 and stopping at once gives a free port for the HttpListener.
            port.Start();
            string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            using var http = new System.Net.HttpListener();
            http.Prefixes.Add(url + "/");
            http.Start();
            var release = new TaskCompletionSource();
            // Sign-in requests get a token at once; every other request waits for release and then
            // gets OK.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var c = await http.GetContextAsync();
                    if (!c.Request.Url.AbsolutePath.EndsWith("/authorise"))
                        await release.Task;
                    c.Response.Close(System.Text.Encoding.UTF8.GetBytes(c.Request.Url.AbsolutePath.EndsWith("/authorise") ? "token" : "OK"), false);
                }
            });
            // Creating the device below changes HOME and XDG_DOCUMENTS_DIR, so both are saved here
            // and put back right after.
            string home = Environment.GetEnvironmentVariable("HOME"), docs = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
            var phone = new StandIn.Device.AndroidDevice(typeof(GpsCollectorService).Assembly, Path.Combine(folder, "phone"), new StringWriter());
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", docs);
            using var configuration = new DBreezeEngine(Path.Combine(folder, "c"));
            // The final assertion reads the per-profile last-sent date from table c of this
            // database.
            service.DBengineConfiguration = configuration;
            // The service checks the network through this field.
            Set("_connectivitymanager", Activator.CreateInstance(typeof(Android.Net.ConnectivityManager), true));
            Set("httpClient", new YadroHttpClient(url, "max@example.com", "secret"));
            Call("SaveLocationDB", new PositionEvent { Lat = 52.5, Lon = 13.4, udt = DateTime.UtcNow });

            // The first profile's upload waits for its answer while the second profile's begins.
            var upload = Task.Run(() => (Task)Call("SendEventsToServer"));
            // Polls up to 5 seconds, 100 times 50 ms, until the upload has built its batch and
            // waits on the held answer.
            for (int i = 0; i < 100 && Get<string>("SendStatistic")?.Contains("sending") != true; i++)
                Thread.Sleep(50);
            // While that answer is pending, the profile becomes 2 and a second upload is marked as
            // running.
            service.UserProfile = new UserProfile { ProfileId = 2 };
            Set("inSend", true);
            release.SetResult();
            // Lasts until the first upload has handled its late OK.
            upload.Wait();
            phone.Execute("quit");

            // The late answer leaves the second upload's flag set and records no last-sent date,
            // neither on the service nor under LastSentPositionDate2.
            Assert.True(Get<bool>("inSend"));
            Assert.Equal(DateTime.MinValue, Get<DateTime>("lastSentPositionEventDate"));
            using var tran = configuration.GetTransaction();
            Assert.False(tran.Select<string, DateTime>("c", "LastSentPositionDate2").Exists);
        }

        [Fact]
        public void HandleBadAnswersFromServerShowsErrorAndSignsInAgain()
        {
            var httpClient = Get<YadroHttpClient>("httpClient");
            FieldInfo token = typeof(YadroHttpClient).GetField("token", Private);
            foreach (var (answer, shown, statistic, again) in new[] {
                ("AUTH IS WRONG", "[7]", "[ERR: 0] Authentication data is wrong.", true), ("SERVER_ERROR_1", "[3]", "[ERR: 1]", true),
                ("SERVER_ERROR_2", "[4]", "[ERR: 2]", true), ("SERVER_ERROR_GA_CREATE_FAILED", "[5]", "[ERR: 3] Will be resent.", true),
                ("Bad Gateway", "[6]", "[ERROR] Unknown answer: Bad Gateway", false) })
            {
                // Each case starts with a token, so a null token afterwards shows that the answer
                // forces a new sign-in.
                token.SetValue(httpClient, "t");
                Call("HandleBadAnswersFromServer", answer);
                Assert.Equal("Sending error " + shown, Get<string>("STAT_SEND_SRV_MSG"));
                // Only the end of SendStatistic is compared, since a bracketed part comes before
                // it.
                Assert.EndsWith("] " + statistic, Get<string>("SendStatistic"));
                // Every server error clears the token; an unknown answer such as Bad Gateway keeps
                // it.
                Assert.Equal(again, token.GetValue(httpClient) == null);
            }
        }
    }
}
