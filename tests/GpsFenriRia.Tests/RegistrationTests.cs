/*
 * Tests registration in two ways. RegistrationTests drives device processes against the server
 * program as a user would, through the choice screen, a new customer, an existing customer and a
 * forgotten password, checking the device's lines, the server's log and a restart on the same data
 * folder. RegistrationRuleTests runs the app on the StandIn device inside this process with Init
 * turned off, so each form check, the order of checks, the focused field and the dialog for each
 * server answer can be read straight from the activity and the service. InApp holds one such app
 * per test and reads its output from a mark set by each Do.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Android.Widget;
using GM_PersonalDevice.App;
using StandIn.Device;
using Xunit;

namespace GpsFenriRia.Tests
{
    // Registration choice, new customer, existing customer, forgotten password,
    // through the device as the start command runs it.
    public class RegistrationTests
    {
        /// <summary>Registers an account through a device of its own (the setup of the sign-in and forgotten-password tests).</summary>
        static void Register(Server server, string email, string plate)
        {
            // A device of its own, with a fresh data folder, so the account exists only on the
            // server for the test that follows.
            using var device = Device.Start(server);
            device.RegisterNewCustomer(email, plate);
            // Returns only once the server has logged the registration as OK.
            server.WaitFor($"^registration New login={Regex.Escape(email)} .*-> OK");
        }

        static (string, string)[] NewForm(string email, string plate) => new[]
        {
            ("etUserName", "Max"), ("etUserSurname", "Muster"), ("etEmail", email),
            ("etUserPassword1", "secret"), ("etUserPassword2", "secret"), ("etCarLicensePlate", plate),
        };

        [Fact]
        public void ChoiceOpensBothFormsAndBackReturnsToIt()
        {
            // No server is needed: the screens change without any request.
            using var device = Device.Start(null);
            device.Do("grant");
            Assert.Contains("SCREEN Layout_Registration", device.Show());
            device.Do("tap btNewCustomer");
            Assert.Contains("SCREEN activity_customer_newuser", device.Show());
            device.Do("back");
            Assert.Contains("SCREEN Layout_Registration", device.Show());
            device.Do("tap btExistingCustomer");
            string screen = device.Show();
            Assert.Contains("SCREEN activity_customer_existinguser", screen);
            Assert.Contains("tvForgottenPassword", screen);
            device.Do("back");
            Assert.Contains("SCREEN Layout_Registration", device.Show());
        }

        [Fact]
        public void NewCustomerRegistersKeepsTheFormAndStartsWithTheProfile()
        {
            // The server knows this company code, so the registration below is accepted with it.
            using var server = Server.Start("--company ABCD1234EFGH");
            string data;
            using (var device = Device.Start(server))
            {
                data = device.Data;
                device.Do("grant");
                device.Do("tap btNewCustomer");
                foreach (var (id, text) in NewForm("max@example.com", "B-XY 123"))
                    device.Do($"type {id} {text}");
                // The code is typed in lower case and without dashes.
                device.Do("type etCompanyBindingID abcd1234efgh");
                device.Do("type etCarInitialOdometrValue 1500");
                // Leaving the form and opening it again must keep everything typed.
                device.Do("back");
                device.Do("tap btNewCustomer");
                string form = device.Show();
                // The form shows the code in groups of four with dashes.
                Assert.Contains("etCompanyBindingID \"abcd-1234-efgh\"", form);
                Assert.Contains("etUserPassword2 \"secret\"", form);
                Assert.Contains("etCarLicensePlate \"B-XY 123\"", form);
                Assert.Contains("etCarInitialOdometrValue \"1500\"", form);

                device.Do("tap btCreateUser");
                device.WaitFor("^TOAST: Registration started");
                // The server receives the code without dashes.
                server.WaitFor("^registration New login=max@example.com plate=B-XY 123 company=abcd1234efgh -> OK");
                device.WaitFor("^DIALOG: Registration started");
                Assert.Contains("SCREEN Layout_WorkFlow", device.Show());
                // The newline in front makes GPS: on match only at the start of a line.
                Assert.Contains("\nGPS: on", device.Output);
                device.Do("quit");
            }
            // A restart on the same data folder opens the workflow from the stored profile,
            // without the registration screens.
            using var again = Device.Start(server, data);
            again.WaitFor("^NOTIFICATION 64: ");
            Assert.Contains("SCREEN Layout_WorkFlow", again.Show());
        }

        [Fact]
        public void ExistingCustomerSignsInAndKeepsTheProfile()
        {
            using var server = Server.Start();
            // The account is made by another device, so this device has no profile and must sign
            // in.
            Register(server, "eva@example.com", "B-EV 5");
            string data;
            using (var device = Device.Start(server))
            {
                data = device.Data;
                device.Do("grant");
                device.Do("tap btExistingCustomer");
                device.Do("type etEmail eva@example.com");
                device.Do("type etUserPassword1 secret");
                device.Do("tap btConnect");
                device.WaitFor("^TOAST: Signing in");
                // The server's log line carries the plate registered earlier in its answer.
                server.WaitFor("^registration Existing login=eva@example.com -> OK plate=B-EV 5");
                device.WaitFor("^GPS: on");
                Assert.Contains("SCREEN Layout_WorkFlow", device.Show());
                device.Do("quit");
            }
            using var again = Device.Start(server, data);
            again.WaitFor("^NOTIFICATION 64: ");
            Assert.Contains("SCREEN Layout_WorkFlow", again.Show());
        }

        [Fact]
        public void ForgottenPasswordGivesANewPasswordThatSignsIn()
        {
            using var server = Server.Start();
            Register(server, "ida@example.com", "B-ID 6");
            using var device = Device.Start(server);
            device.Do("grant");
            device.Do("tap btExistingCustomer");
            device.Do("type etEmail ida@example.com");
            device.Do("tap tvForgottenPassword");
            // The server logs the generated password, and the test takes it from that line.
            string line = server.WaitFor("^gccfbloggerapp PasswordRecovery login=ida@example.com new password=\\S+ -> OK");
            device.WaitFor("^DIALOG: Your request is in process");
            // Group 1 is the password up to the first whitespace.
            string password = Regex.Match(line, "new password=(\\S+)").Groups[1].Value;

            device.Do("type etUserPassword1 " + password);
            device.Do("tap btConnect");
            // Signing in with the recovered password is accepted by the server.
            server.WaitFor("^registration Existing login=ida@example.com -> OK");
            device.WaitFor("^GPS: on");
            Assert.Contains("SCREEN Layout_WorkFlow", device.Show());
        }
    }

    // Rule tests: the form checks and the server's answers, with the app in this process on the
    // stand-in device; no permission is granted, so the service's Init (databases, timers) never runs.
    [Collection("AppStatics")]
    public class RegistrationRuleTests
    {
        sealed class InApp : IDisposable
        {
            readonly StringWriter output = new StringWriter();
            readonly AndroidDevice device;
            /// <summary>
            /// Read before the device is created, whose start changes them; Dispose puts them back.
            /// </summary>
            readonly string home = Environment.GetEnvironmentVariable("HOME"), docs = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
            /// <summary>
            /// Length of the output when the last Do began; Printed and Await see only text after
            /// it.
            /// </summary>
            int mark;

            public InApp(string server)
            {
                Environment.SetEnvironmentVariable("GCC_SERVER", server);
                // With Init disallowed, the service opens no databases and starts no timers, which
                // is why an OK from the server later ends in the write error.
                GpsCollectorService.InitIsAllowed = false;
                // Each app gets a new temporary data folder.
                device = new AndroidDevice(typeof(MyApplication).Assembly, Directory.CreateTempSubdirectory("app-").FullName, output);
                device.Start(false);
                // What Init would set for IsOnline; Init itself (databases, timers) is left out.
                Set("_connectivitymanager", Main.SERVICE.GetSystemService(Android.Content.Context.ConnectivityService));
            }

            public static void Set(string field, object value)
                => typeof(GpsCollectorService).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Main.SERVICE, value);

            public static MyApplication Main => _M.Main;

            /// <summary>Runs the commands; returns what they printed (echoes left out).</summary>
            public string Do(params string[] commands)
            {
                // The device may print from other threads, so the writer is read under its lock.
                lock (output) mark = output.GetStringBuilder().Length;
                foreach (string c in commands)
                    device.Execute(c);
                // Echo lines start with "> " and are dropped, leaving what the commands printed.
                return string.Join("\n", Printed().Where(l => !l.StartsWith("> ")));
            }

            /// <summary>Waits up to 10 s for a line starting with the text, printed since the last Do.</summary>
            public string Await(string start)
            {
                // Polls 100 times, 100 ms apart, since server answers arrive after Do has
                // returned.
                for (int i = 0; i < 100; i++, Thread.Sleep(100))
                    if (Printed().FirstOrDefault(l => l.StartsWith(start)) is string line)
                        return line;
                throw new TimeoutException(start + " not in:\n" + string.Join("\n", Printed()));
            }

            string[] Printed()
            {
                // Empty lines are dropped.
                lock (output) return output.ToString().Substring(mark).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            }

            public void Dispose()
            {
                device.Execute("quit");
                // Clears the static that Main reads, so later tests don't see this app.
                _M.Main = null;
                Environment.SetEnvironmentVariable("GCC_SERVER", null);
                Environment.SetEnvironmentVariable("HOME", home);
                Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", docs);
            }
        }

        /// <summary>
        /// Expected texts come from the running app's own resources, so they match whatever
        /// language it uses.
        /// </summary>
        static string S(int id) => InApp.Main.GetRString(id);

        static EditText Field(int id) => InApp.Main.Activity.FindViewById<EditText>(id);

        [Fact]
        public void NewCustomerChecksRunInScreenOrderEachWithItsToastAndFocus()
        {
            using var app = new InApp("http://127.0.0.1:9");
            // A type command with no text leaves the field empty; an empty odometer passes the
            // checks, as the end of the test shows.
            app.Do("tap btNewCustomer", "type etCarInitialOdometrValue");
            // Each step: what is typed, then the toast and the focused field the tap gives.
            var steps = new (string[] type, int toast, int focus)[]
            {
                (new string[0], Resource.String.New_Customer_Is_Empty_Name, Resource.Id.etUserName),
                (new[] { "etUserName Max" }, Resource.String.New_Customer_Is_Empty_Surname, Resource.Id.etUserSurname),
                (new[] { "etUserSurname Muster", "etCompanyBindingID abcd1234efg" }, Resource.String.New_Customer_Wrong_Length_CompanyBindingID, Resource.Id.etCompanyBindingID),
                (new[] { "etCompanyBindingID abcd1234efghi" }, Resource.String.New_Customer_Wrong_Length_CompanyBindingID, Resource.Id.etCompanyBindingID),
                (new[] { "etCompanyBindingID abcd1234efgh" }, Resource.String.New_Customer_Not_Valid_Email, Resource.Id.etEmail),
                (new[] { "etEmail max@example" }, Resource.String.New_Customer_Not_Valid_Email, Resource.Id.etEmail),
                (new[] { "etEmail max@example.com" }, Resource.String.New_Customer_Not_Valid_Password, Resource.Id.etUserPassword1),
                (new[] { "etUserPassword1 abcd" }, Resource.String.New_Customer_Not_Valid_Password, Resource.Id.etUserPassword1),
                (new[] { "etUserPassword1 abcde", "etUserPassword2 abcdf" }, Resource.String.New_Customer_UnEqual_Passwords, Resource.Id.etUserPassword1),
                (new[] { "etUserPassword2 abcde" }, Resource.String.New_Customer_Not_Valid_License_Plate, Resource.Id.etCarLicensePlate),
                (new[] { "etCarLicensePlate B-XY 1", "etCarInitialOdometrValue 2000001" }, Resource.String.New_Customer_Not_Valid_Initial_Odometr, Resource.Id.etCarInitialOdometrValue),
                (new[] { "etCarInitialOdometrValue 12a" }, Resource.String.New_Customer_Not_Valid_Initial_Odometr, Resource.Id.etCarInitialOdometrValue),
            };
            // Fields keep their text between steps, so each step fixes the last failure and meets
            // the next check in screen order: codes of 11 and 13 characters fail, 12 pass; a
            // 4-character password fails, 5 pass; 2000001 and 12a fail for the odometer.
            foreach (var (type, toast, focus) in steps)
            {
                string printed = app.Do(type.Select(t => "type " + t).Append("tap btCreateUser").ToArray());
                // A tap prints one toast, that of the first failing check.
                Assert.Equal("TOAST: " + S(toast), printed.Trim());
                Assert.Same(Field(focus), InApp.Main.Activity.CurrentFocus);
            }
            // The valid code, typed without dashes, is shown in groups of four.
            Assert.Contains("etCompanyBindingID \"abcd-1234-efgh\"", app.Do("show"));

            // A valid form goes on to the connection check; the code is kept without its dashes.
            Assert.Equal("TOAST: " + S(Resource.String.New_Customer_Not_Exist_Online_Connection),
                app.Do("type etCarInitialOdometrValue 2000000", "online off", "tap btCreateUser").Trim());
            // Later taps update this same registration object, so it is read again after them.
            var form = InApp.Main.UserRegistration;
            Assert.Equal(("abcd1234efgh", "abcde", 2000000), (form.CompanyBindingID, form.Password, form.CarInitialOdometrValue));
            app.Do("type etCarInitialOdometrValue", "tap btCreateUser");
            // An empty odometer is taken as 0.
            Assert.Equal(0, form.CarInitialOdometrValue);
            // A code cleared again is not sent.
            app.Do("type etCompanyBindingID", "tap btCreateUser");
            Assert.Equal("", form.CompanyBindingID);
        }

        [Fact]
        public void ExistingCustomerChecksAndTheWrongCredentialsShortcut()
        {
            using var app = new InApp("http://127.0.0.1:9");
            // Offline from the start, so input that passes every check ends at the connection
            // toast.
            app.Do("tap btExistingCustomer", "online off");
            string email = "TOAST: " + S(Resource.String.New_Customer_Not_Valid_Email),
                password = "TOAST: " + S(Resource.String.New_Customer_Not_Valid_Password),
                offline = "TOAST: " + S(Resource.String.New_Customer_Not_Exist_Online_Connection);
            Assert.Equal(email, app.Do("tap btConnect").Trim());
            Assert.Equal(email, app.Do("type etEmail max@", "tap btConnect").Trim());
            // The forgotten-password link needs a valid email as well.
            Assert.Equal(email, app.Do("tap tvForgottenPassword").Trim());
            Assert.Equal(password, app.Do("type etEmail max@example.com", "tap btConnect").Trim());
            // On a bad password, focus goes to the password field.
            Assert.Same(Field(Resource.Id.etUserPassword1), InApp.Main.Activity.CurrentFocus);
            Assert.Equal(password, app.Do("type etUserPassword1 abcd", "tap btConnect").Trim());
            // "1" is the one short password let through; 5 characters pass too.
            Assert.Equal(offline, app.Do("type etUserPassword1 1", "tap btConnect").Trim());
            Assert.Equal(offline, app.Do("type etUserPassword1 abcde", "tap btConnect").Trim());
            Assert.Equal(offline, app.Do("tap tvForgottenPassword").Trim());

            // A loaded profile alone changes nothing; flagged wrong credentials take the typed
            // password onto it and open the workflow without the server.
            var profile = new UserProfile { ProfileId = 1, Login = "max@example.com", Password = "old" };
            InApp.Main.SERVICE.UserProfile = profile;
            // With only a profile loaded, the offline check still stops the sign-in.
            Assert.Equal(offline, app.Do("tap btConnect").Trim());
            InApp.Set("WRONG_CREDENTIALS", true);
            // With the flag set, the typed password replaces the profile's and the workflow opens
            // without any request.
            Assert.StartsWith("TOAST: Check_Wrong_Credenials_Case", app.Do("type etUserPassword1 newpass", "tap btConnect").Trim());
            Assert.Equal("newpass", profile.Password);
            Assert.Contains("SCREEN Layout_WorkFlow", app.Do("show"));
        }

        [Fact]
        public void ServerAnswersGiveTheirDialogs()
        {
            using (var off = new InApp("http://127.0.0.1:9"))
            {
                // Nothing answers at this address, so new customer, sign-in and password recovery
                // all end in the server-error dialog.
                string error = "DIALOG: " + S(Resource.String.Error_ServerError);
                off.Do(new[] { "tap btNewCustomer" }.Concat(NewForm("a@example.com", "P-1")).Append("tap btCreateUser").ToArray());
                Assert.StartsWith(error, off.Await("DIALOG: "));
                off.Do("back", "tap btExistingCustomer", "type etUserPassword1 secret", "tap btConnect");
                Assert.StartsWith(error, off.Await("DIALOG: "));
                off.Do("tap tvForgottenPassword");
                Assert.StartsWith(error, off.Await("DIALOG: "));
            }

            using var server = Server.Start("--company ABCD1234EFGH");
            using var app = new InApp(server.Url);
            string Dialog(params string[] commands)
            {
                app.Do(commands);
                // Substring(8) drops "DIALOG: " and the button text is removed, leaving the
                // message.
                return app.Await("DIALOG: ").Substring(8).Replace(" [OK]", "");
            }
            // The server's OK with no database to store the profile in: the write error, no profile switched.
            Assert.Equal(S(Resource.String.New_Customer_Error_Write_Profile), Dialog(new[] { "tap btNewCustomer" }.Concat(NewForm("a@example.com", "P-1")).Append("tap btCreateUser").ToArray()));
            server.WaitFor("^registration New login=a@example.com .*-> OK");
            // The OK answer loads no profile when it cannot be stored.
            Assert.Null(InApp.Main.SERVICE.UserProfile);
            Assert.Equal(S(Resource.String.New_Customer_Error_Email), Dialog("type etCarLicensePlate P-2", "tap btCreateUser"));
            // A new email with the already registered plate P-1 gives the plate error.
            Assert.Equal(S(Resource.String.New_Customer_Error_LicensePlate), Dialog("type etEmail b@example.com", "type etCarLicensePlate P-1", "tap btCreateUser"));
            // A company code the server doesn't know gives the not-active error; the log below
            // shows it sent as typed, in upper case.
            Assert.Equal(S(Resource.String.New_Customer_Error_CompanyBindingID_Not_Active), Dialog("type etCarLicensePlate P-2", "type etCompanyBindingID ZZZZ9999ZZZZ", "tap btCreateUser"));
            server.WaitFor("^registration New login=b@example.com plate=P-2 company=ZZZZ9999ZZZZ -> ERROR-SuppliedFirmenIdentificatorIsWrong");

            // The account from the first registration exists, so only the password is wrong.
            Assert.Equal(S(Resource.String.Exist_Customer_Error_Wrong_Password), Dialog("back", "tap btExistingCustomer", "type etEmail a@example.com", "type etUserPassword1 wrong", "tap btConnect"));
            Assert.Equal(S(Resource.String.Exist_Customer_Error_Email), Dialog("type etEmail c@example.com", "tap btConnect"));
            // Recovery for the same unknown email gives the same dialog.
            Assert.Equal(S(Resource.String.Exist_Customer_Error_Email), Dialog("tap tvForgottenPassword"));
            server.WaitFor("^gccfbloggerapp PasswordRecovery login=c@example.com -> ERROR-WrongLogin");
        }

        /// <summary>
        /// The same fields as the other class's NewForm, written as type commands.
        /// </summary>
        static string[] NewForm(string email, string plate) => new[]
        {
            "type etUserName Max", "type etUserSurname Muster", "type etEmail " + email,
            "type etUserPassword1 secret", "type etUserPassword2 secret", "type etCarLicensePlate " + plate,
        };
    }
}
