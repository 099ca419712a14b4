/*
 * Drives the app on a simulated device against a test server through scripted commands, and checks
 * the screen, dialog and toast lines it prints and the lines the server logs. The first three
 * tests run whole flows. They check that profile details and stored choices survive a restart with
 * the same data directory, that a password replaced through recovery can be entered in settings,
 * and that a removed profile does not come back. The last test fills two DBreeze engines by hand,
 * calls RemoveCurrentProfile directly and checks that every key tied to the profile id is gone.
 */
using System.Text.RegularExpressions;
using DBreeze;
using GM_PersonalDevice.App;
using RensaRel.Serialization;
using Xunit;

namespace GpsFenriRia.Tests
{
    // Settings, password reset and profile removal, run on the device as the
    // start command does.
    public class SettingsTests
    {
        [Fact]
        public void SettingsShowProfileAndKeepChoicesOverRestart()
        {
            // The company and product passed here come back on the settings screen, with the
            // company id grouped in fours as ABCD-1234-EFGH, and as the server's answer to the
            // billing request.
            using var server = Server.Start("--company ABCD1234EFGH --product t_s_fb_abo2");
            string data;
            using (var device = Device.Start(server))
            {
                // The data directory is read before the first device is disposed, so the second
                // start reuses it and finds the stored choices.
                data = device.Data;
                device.RegisterNewCustomer("set@example.com", company: "ABCD1234EFGH");
                device.Do("pair 00:11:22:33:44:55 Headset");
                device.Do("tap btSettings");
                string screen = device.Show();
                Assert.Contains("tvProfileEmail \"set@example.com\"", screen);
                Assert.Contains($"tvProfileGccIp \"{server.Url}\"", screen);
                Assert.Contains("tvProfileLicensePla \"B-XY 123\"", screen);
                Assert.Contains("tvProfileCompanyId \"Firma-ID: ABCD-1234-EFGH\"", screen);
                Assert.Contains("textView_Version \"1.47\"", screen);
                // The MAC paired with colons is shown with dashes, and stays unchecked until it is
                // chosen in the list.
                Assert.Contains("[ ] MAC: 00-11-22-33-44-55", screen);
                // The active product is asked for when the screen activates.
                server.WaitFor("^FBApp_GetActiveBilling -> t_s_fb_abo2$");

                device.Do("tap rbUsePowerPlugEvent");
                device.Do("tap rbUseBluetoothPairing");
                device.Do("item lvBluetoothList 0");
                device.Do("tap cbUseWTA");
                device.Do("tap btSupportEmail");
                // The support mail carries the app version and the login in its subject.
                Assert.Matches("SENDTO mailto:support@.*SUBJECT=GPS logbook 1\\.47 support request: set@example\\.com", device.WaitFor("^ACTIVITY: "));
                device.Do("tap btHelp");
                Assert.EndsWith("/enGcmLogAppHlp.pdf", device.WaitFor("^ACTIVITY: "));
                device.Do("quit");
            }

            using var again = Device.Start(server, data, lang: "de_DE.UTF-8");
            // Waiting for the notification makes sure startup has finished before the device is
            // paired again.
            again.WaitFor("^NOTIFICATION 64: ");
            again.Do("pair 00:11:22:33:44:55 Headset");
            // The WTA toggle on the workflow screen shows that the checkbox choice was kept over
            // the restart.
            Assert.Contains("ToggleButton togbWta", again.Show());
            again.Do("tap btSettings");
            string restored = again.Show();
            Assert.Contains("rbUseBluetoothPairing \"Bluetooth device\" [checked]", restored);
            Assert.Contains("[x] MAC: 00-11-22-33-44-55", restored);
            Assert.Contains("cbUseWTA \"Work time acquisition\" [checked]", restored);
            again.Do("bluetooth off");
            again.Do("back");
            again.Do("tap btSettings");
            // With Bluetooth off, the list holds one placeholder row instead of the paired device.
            Assert.Contains("[ ] No Bluetooth device found", again.Show());
            // The no-device row stands for no device: tapping it keeps the stored choice.
            again.Do("item lvBluetoothList 0");
            again.Do("bluetooth on");
            again.Do("back");
            again.Do("tap btSettings");
            // Once Bluetooth is back, the device chosen before the placeholder tap is still the
            // checked one.
            Assert.Contains("[x] MAC: 00-11-22-33-44-55", again.Show());
            again.Do("tap btHelp");
            // Under the de_DE locale the help link takes the de prefix, while the labels asserted
            // above stay English.
            Assert.EndsWith("/deGcmLogAppHlp.pdf", again.WaitFor("^ACTIVITY: "));
        }

        [Fact]
        public void NewPasswordAfterRecoveryLetsUploadsThroughAgain()
        {
            using var server = Server.Start();
            using var device = Device.Start(server);
            device.RegisterNewCustomer("reset@example.com");
            device.Do("gps 52.5 13.4 10 0");
            // The first fix uploads under the original password, so a valid login exists before
            // the recovery.
            server.WaitFor("^gccloggerpositions login=reset@example.com rows=1: .* -> OK$", 25);

            // Forgotten password on another phone: the server gives the account a new password.
            using (var other = Device.Start(server))
            {
                other.Do("grant");
                other.Do("tap btExistingCustomer");
                other.Do("type etEmail reset@example.com");
                other.Do("tap tvForgottenPassword");
                other.WaitFor("^DIALOG: ");
            }
            // Takes the first non-whitespace run after "new password=" in the server line, which
            // is the only place the test learns the new password.
            string password = Regex.Match(server.WaitFor("PasswordRecovery login=reset@example.com new password="), "new password=(\\S+)").Groups[1].Value;

            device.Do("gps 52.51 13.4 10 0");
            // The next upload authorises again with the old stored password and is refused with
            // 401.
            server.WaitFor("^authorise login=reset@example.com -> 401", 35);
            device.Do("wait 2");
            Assert.Contains("tvNetworkInfoValue \"Wrong user name or password\"", device.Show());

            device.Do("tap btSettings");
            device.Do("tap btResetPassword");
            // Four characters is one short of the five the toast asks for, so nothing is saved.
            device.Do("type et_PasswordReset abcd");
            device.Do("tap btConnectMain");
            device.WaitFor("^TOAST: The password needs at least 5 characters");
            // Back from the reset prompt returns to settings, not to the workflow.
            device.Do("back");
            Assert.Contains("SCREEN ActivityLayout_Settings_WorkFlow", device.Show());
            device.Do("tap btResetPassword");
            device.Do("type et_PasswordReset " + password);
            device.Do("tap btConnectMain");
            // An accepted password leaves settings for the workflow screen.
            Assert.Contains("SCREEN Layout_WorkFlow", device.Show());

            server.WaitFor("^authorise login=reset@example.com -> 200", 25);
            // The fix taken before the reset was kept while the login failed, and it goes out now,
            // alone in one upload.
            server.WaitFor("^gccloggerpositions login=reset@example.com rows=1: .*52\\.510000.* -> OK$", 10);
        }

        [Fact]
        public void RemovedProfileStaysRemoved()
        {
            using var server = Server.Start();
            string data;
            using (var device = Device.Start(server))
            {
                data = device.Data;
                device.RegisterNewCustomer("remove@example.com");
                device.Do("gps 52.5 13.4 10 0");
                device.Do("tap btSettings");
                device.Do("tap btRemoveCurrentProfile");
                // The dialog offers No and OK, and the negative answer must leave the profile in
                // place and stay on settings.
                Assert.StartsWith("DIALOG: The profile and its positions", device.WaitFor("^DIALOG: .*\\[No\\] \\[OK\\]$"));
                device.Do("dialog negative");
                Assert.Contains("SCREEN ActivityLayout_Settings_WorkFlow", device.Show());
                device.Do("tap btRemoveCurrentProfile");
                device.Do("dialog positive");
                Assert.Contains("SCREEN Layout_Registration", device.Show());

                // No profile is loaded any more: nothing is stored or uploaded.
                int uploads = Regex.Matches(server.Output, "gccloggerpositions").Count;
                device.Do("gps 52.51 13.4 10 0");
                device.Do("wait 12");
                // Twelve seconds with a new fix add no upload line to the count taken before.
                Assert.Equal(uploads, Regex.Matches(server.Output, "gccloggerpositions").Count);
                device.Do("quit");
                // The process must end before the same data directory is started again.
                Assert.True(device.WaitForExit());
            }

            using var again = Device.Start(server, data);
            again.WaitFor("^NOTIFICATION 64: ");
            // Registration on restart shows that the removal was stored, not only held in memory.
            Assert.Contains("SCREEN Layout_Registration", again.Show());
        }

        [Fact]
        public void RemoveCurrentProfileLeavesNoProfileKeysOrPositions()
        {
            string dir = Directory.CreateTempSubdirectory("remove-").FullName;
            var service = new GpsCollectorService();
            // Each engine is assigned to the service and disposed by the using at the end; dbV1
            // holds positions and V1 holds configuration, the same names the start test looks for.
            using var positions = service.DBengine = new DBreezeEngine(Path.Combine(dir, "dbV1"));
            using var configuration = service.DBengineConfiguration = new DBreezeEngine(Path.Combine(dir, "V1"));
            var profile = new UserProfile { ProfileId = 3, Login = "x@example.com" };
            byte[] stored = ProtobufSerializer.SerializeProtobuf(profile);
            // Profile 3 gets every record keyed by its id: its row in u, the default profile entry
            // and LastSentPositionDate3 in c, plus table p3 in the positions engine.
            using (var tr = configuration.GetTransaction())
            {
                // DBreeze requires tables written together in one transaction to be synchronized
                // first.
                tr.SynchronizeTables("u", "c");
                tr.Insert<uint, byte[]>("u", 3, stored);
                tr.Insert<string, byte[]>("c", "DefaultUserProfile", stored);
                tr.Insert<string, DateTime>("c", "LastSentPositionDate3", DateTime.UtcNow);
                tr.Commit();
            }
            using (var tr = positions.GetTransaction())
            {
                tr.Insert<DateTime, byte[]>("p3", DateTime.UtcNow, new byte[] { 1 });
                tr.Commit();
            }
            // RemoveCurrentProfile works on the loaded profile, so it is set here as if the
            // service had read it.
            service.UserProfile = profile;

            service.RemoveCurrentProfile();

            Assert.Null(service.UserProfile);
            using (var tr = configuration.GetTransaction())
            {
                Assert.Equal(0ul, tr.Count("u"));
                Assert.False(tr.Select<string, byte[]>("c", "DefaultUserProfile").Exists);
                Assert.False(tr.Select<string, DateTime>("c", "LastSentPositionDate3").Exists);
            }
            // The positions table must be dropped, not only emptied.
            Assert.False(positions.Scheme.IfUserTableExists("p3"));
        }
    }
}
