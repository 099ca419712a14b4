/*
 * Registers a new customer on a simulated device against a test server, then drives the workflow
 * screen and checks both the screen and the rows the server prints. Registered gives each test its
 * starting point, and Sent polls the server output because rows may arrive over several uploads.
 * Rows are told apart by their longitude, written to six decimals, and by their mode: FAHRTENBUCH
 * for logbook and FREIZEIT for free log. One test posts a password recovery capsule straight to
 * the server to make the stored login fail.
 */
using System.Text.RegularExpressions;
using GccObjects.Net.CommonObjects.Technical;
using RensaRel.Serialization;
using Xunit;

namespace GpsFenriRia.Tests
{
    // The workflow, geo area, route description, logging and upload, each
    // run on the device with a profile registered as a new customer.
    public class WorkflowTests
    {
        /// <summary>A device with a new customer registered at the server, on the workflow screen.</summary>
        static Device Registered(Server server, string data = null)
        {
            // The caller owns the returned device and must dispose it.
            var device = Device.Start(server, data);
            device.RegisterNewCustomer();
            Assert.Contains("SCREEN Layout_WorkFlow", device.Show());
            return device;
        }

        static int Count(string text, string pattern) => Regex.Matches(text, pattern).Count;

        /// <summary>Waits until the server has printed what matches, in one upload or in several.</summary>
        static void Sent(Server server, string pattern)
        {
            // Polls up to 60 times every 500 ms, about 30 seconds, and the final assertion then
            // fails with the whole output if the pattern never matched.
            for (int i = 0; i < 60 && !Regex.IsMatch(server.Output, pattern); i++)
                Thread.Sleep(500);
            Assert.Matches(pattern, server.Output);
        }

        [Fact]
        public void WorkflowSwitchesModesOpensScreensAndAsksOnBack()
        {
            using var server = Server.Start();
            using var device = Registered(server);
            device.Do("tap btSettings");
            device.Do("tap cbUseWTA");
            device.Do("back");
            Assert.Contains("ToggleButton togbWta", device.Show());
            // Work time is switched on here, which later produces the WTA upload.
            device.Do("tap togbWta");

            device.Do("tap btPrivateRoute");
            device.WaitFor("^NOTIFICATION 64: .*Private route is on$");
            device.Do("gps 52.5 13.40 10 90");
            // The fix above arrives while the private route is on, so its row carries
            // private=True.
            device.Do("tap btPrivateRoute");
            device.WaitFor("^NOTIFICATION 64: .*Logbook is running$");
            device.Do("wait 1");
            string screen = device.Show();
            Assert.Contains("tvGPSlat \"52.500000\"", screen);
            Assert.Contains("tvGPSlon \"13.400000\"", screen);
            // The third gps argument is a speed in metres per second: 10 × 3.6 = 36 km/h.
            Assert.Contains("tvGPSspeed \"36 km/h\"", screen);
            Assert.Contains("tvPrivateRouteIsOn \"Private route off\"", screen);

            device.Do("tap btLogMode");
            device.WaitFor("^NOTIFICATION 64: .*Free log is on$");
            Assert.Contains("tvLogMode \"Free log\"", device.Show());
            device.Do("tap btLogMode");
            device.WaitFor("^NOTIFICATION 64: .*Logbook is running$");
            Assert.Contains("tvLogMode \"Logbook\"", device.Show());
            // Three taps from logbook end in free log, the mode the later background fix is logged
            // in.
            device.Do("tap btLogMode");

            foreach (var (button, layout) in new[] { ("btCreateGeoArea", "ActivityLayout_CreateGeoArea"),
                ("btSetRouteDescription", "ActivityLayout_CreateRouteDescription"), ("btSettings", "ActivityLayout_Settings_WorkFlow") })
            {
                device.Do("tap " + button);
                Assert.Contains("SCREEN " + layout, device.Show());
                device.Do("back");
                Assert.Contains("SCREEN Layout_WorkFlow", device.Show());
            }

            // In the background logging goes on.
            device.Do("back");
            // The negative button is Log in background: the app goes to the home screen and keeps
            // taking fixes.
            device.WaitFor("^DIALOG: .*\\[Log in background\\] \\[Exit\\]");
            device.Do("dialog negative");
            device.WaitFor("^ACTIVITY: android.intent.action.MAIN");
            device.Do("gps 52.5 13.41 10 90");
            // (?s) lets .* cross lines, so the two rows may come in separate uploads but must
            // appear in this order.
            Sent(server, "(?s)13\\.400000 FAHRTENBUCH private=True.*13\\.410000 FREIZEIT private=False");
            Sent(server, "gccloggerwta .*on\\] -> OK");

            device.Do("back");
            // The positive button is Exit, which switches GPS off before the process ends.
            device.Do("dialog positive");
            device.WaitFor("^GPS: off$");
            device.WaitFor("^EXIT$");
        }

        [Fact]
        public void GeoAreaChecksNameAndAddressAndIsUploaded()
        {
            using var server = Server.Start();
            using var device = Registered(server);
            // Sets the address the app gets for the coming fix, which fills the address field
            // beneath the typed name.
            device.Do("address Hauptstrasse;5;DE;10115;Berlin");
            device.Do("gps 52.5 13.4 10 90");
            device.Do("tap btCreateGeoArea");
            device.Do("wait 1");
            device.Do("tap btSaveGeoArea");
            device.WaitFor("^TOAST: Please enter the name.");
            device.Do("type etGA_CreateGeoArea_Name Depot");
            Assert.Contains("etGA_CreateGeoArea_Address \"Depot\\nHauptstrasse 5\\nDE 10115 - Berlin\"", device.Show());
            // Typing nothing clears the field, so saving must ask for the address.
            device.Do("type etGA_CreateGeoArea_Address");
            device.Do("tap btSaveGeoArea");
            device.WaitFor("^TOAST: Please enter the address.");

            device.Do("type etGA_CreateGeoArea_Address Hof 1");
            device.Do("tap rbGA_CreateGeoArea_PrivatGa");
            device.Do("tap btSaveGeoArea");
            device.WaitFor("^TOAST: Geo area saved.");
            Assert.Contains("SCREEN Layout_WorkFlow", device.Show());
            // The zone is a rectangle around the fix 52.5, 13.4, written longitude first: 13.4 ±
            // 0.0027 and 52.5 ± 0.0015, with the north-west corner first and the south-east corner
            // second.
            server.WaitFor("Event.CreateGeoArea name=\"Depot\" address=\"Hof 1\" type=64 zone=Rectangle\\(13\\.397300,52\\.501500\\)-\\(13\\.402700,52\\.498500\\)", 30);
        }

        [Fact]
        public void RouteDescriptionNeedsTextAndFixAndIsUploadedOnce()
        {
            using var server = Server.Start();
            using var device = Registered(server);
            device.Do("tap btSetRouteDescription");
            device.Do("type et_SetDescription_Description Trip to customer");
            device.Do("tap get_set_llma_save");
            // Without a fix the description cannot be saved, and the typed text stays in the
            // field.
            device.WaitFor("^TOAST: The route description could not be saved");
            Assert.Contains("\"Trip to customer\"", device.Show());
            device.Do("gps 52.5 13.4 10 90");
            // Text made only of spaces counts as no text.
            device.Do("type et_SetDescription_Description   ");
            device.Do("tap get_set_llma_save");
            device.WaitFor("^TOAST: Please enter the route description.");
            device.Do("type et_SetDescription_Description Trip to customer");
            device.Do("tap get_set_llma_save");
            device.WaitFor("^TOAST: Route description saved.");

            // GPS off and on again (logbook, free log) stores the last fix, not the event again.
            foreach (string c in new[] { "tap btLogMode", "tap btLogMode", "tap btLogMode" })
                device.Do(c);
            // The FREIZEIT row shows that GPS came back in free log before the event is counted.
            Sent(server, "FREIZEIT");
            Assert.Equal(1, Count(server.Output, "RouteDescription text=\"Trip to customer\""));
        }

        [Fact]
        public void LoggingStoresLogbookAndFreeLogRowsAndFlushesHeldFix()
        {
            using var server = Server.Start();
            using var device = Registered(server);
            device.Do("tap btSettings");
            device.Do("tap cbUseWTA");
            device.Do("back");
            device.Do("gps 52.5 13.400 10 90");      // work time off: logbook row dropped
            device.Do("tap togbWta");
            device.Do("gps 52.5 13.405 10 90");      // 338 m straight on: stored
            device.Do("gps 52.5 13.406 10 90");      // 68 m: held
            device.Do("tap btLogMode");
            device.Do("tap btLogMode");              // back to logbook: GPS off, held fix stored
            device.WaitFor("^GPS: off$");
            device.Do("tap btLogMode");              // free log: GPS on again
            device.Do("gps 52.5 13.411 10 90");
            // One knot is about 0.514 m/s, so 0.3 is below it.
            device.Do("gps 52.5 13.416 0.3 90");     // slower than 1 knot: not stored

            // Expected order: the 338 m fix, then the held fix flushed when logbook GPS went off,
            // then the same last fix stored again when free log started, then the free-log fix.
            Sent(server, "(?s)13\\.405000 FAHRTENBUCH.*13\\.406000 FAHRTENBUCH.*13\\.406000 FREIZEIT.*13\\.411000 FREIZEIT");
            Assert.DoesNotContain("13.400000", server.Output);
            Assert.DoesNotContain("13.416000", server.Output);
        }

        [Fact]
        public void UploadSendsRowsOnceAndShowsWrongCredentials()
        {
            using var server = Server.Start();
            string data;
            using (var device = Registered(server))
            {
                data = device.Data;
                device.Do("gps 52.5 13.400 10 90");
                server.WaitFor("gccloggerpositions login=max@example.com rows=1: .*13\\.400000.* -> OK", 20);
                device.Do("wait 1");
                // The status line counts the events sent in the last upload.
                Assert.Contains("tvNetworkInfoValue \"Sent 1 events", device.Show());
                device.Do("quit");
            }

            using var again = Device.Start(server, data);
            // The stored profile lets the restart switch GPS on without registering again.
            again.WaitFor("^GPS: on$");
            again.Do("gps 52.5 13.410 10 90");
            Assert.Matches("rows=1: \\[[^]]*13\\.410000", server.WaitFor("gccloggerpositions", 20));
            // 13.400000 occurs once in all of the server output, so rows sent before the restart
            // are not sent again.
            Assert.Equal(1, Count(server.Output, "13\\.400000"));

            // The password is recovered elsewhere: the token is dropped, then the login refused.
            var capsule = new HttpCapsule { Type = "App_BelraRioFb_UserRegistration_PasswordRecovery", Body = System.Text.Encoding.UTF8.GetBytes("max@example.com") };
            using (var http = new HttpClient())
                http.PostAsync(server.Url + "/modules.post.GM_MobileCustomerCluster/gccfbloggerapp", new ByteArrayContent(ProtobufSerializer.SerializeProtobuf(capsule))).Wait();
            again.Do("gps 52.5 13.415 10 90");
            server.WaitFor("gccloggerpositions token=unknown -> AUTH IS WRONG", 20);
            // After the stored login is refused, the app logs in again with the old password,
            // which is now refused with 401.
            server.WaitFor("authorise login=max@example.com -> 401", 20);
            again.Do("wait 1");
            Assert.Contains("tvNetworkInfoValue \"Wrong user name or password\"", again.Show());
        }
    }
}
